using LethalControls.Core.Aim;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core
{
    public sealed class ExportOptions
    {
        /// <summary>The devices the file will carry.</summary>
        public DeviceSet Devices { get; set; } = DeviceSet.Both;

        /// <summary>Whether bindings still at their defaults are written too.</summary>
        public bool IncludeDefaults { get; set; }

        /// <summary>Set ids to include; null means every set collected.</summary>
        public ICollection<string> SetIds { get; set; }

        /// <summary>When set, only bindings that can happen in at least one of these contexts
        /// make it in, and sets left without any are dropped (null: everything).</summary>
        public ICollection<string> Contexts { get; set; }

        public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
        public string Game { get; set; } = "";
        public string InputUtils { get; set; } = "";
        public string Generator { get; set; } = "";

        /// <summary>The stick aiming to travel in the file; null leaves the section out.</summary>
        public AimProfile Aim { get; set; }
    }

    public static class ExportBuilder
    {
        public static BindsDocument Build(IEnumerable<BindSet> sets, ExportOptions options)
        {
            var doc = new BindsDocument
            {
                Created = BindsDocument.FormatTimestamp(options.CreatedUtc),
                Game = options.Game,
                InputUtils = options.InputUtils,
                Generator = options.Generator,
                Include = options.Devices == DeviceSet.None ? DeviceSet.Both : options.Devices,
                Aim = options.Aim == null ? null : AimSection.ToJson(options.Aim),
            };
            // An empty context collection behaves like null: no filtering.
            ICollection<string> contextFilter = options.Contexts != null && options.Contexts.Count > 0 ? options.Contexts : null;
            // Ordinal sorting keeps the written context list the same whatever order the caller's
            // collection has.
            if (contextFilter != null) doc.Contexts.AddRange(contextFilter.OrderBy(c => c, System.StringComparer.Ordinal));

            foreach (BindSet set in sets)
            {
                // SetIds null means every set; an empty collection therefore exports none.
                if (options.SetIds != null && !options.SetIds.Contains(set.Id)) continue;
                var entries = new List<BindEntry>();
                foreach (BindRow row in set.Rows)
                {
                    if (!DeviceSets.Contains(doc.Include, row.Device)) continue;
                    // Shortcut export keeps only bindings that can happen in the chosen scope.
                    if (contextFilter != null && !row.Contexts.Any(c => contextFilter.Contains(c.Context))) continue;
                    if (!options.IncludeDefaults && !row.IsChanged) continue;
                    entries.Add(new BindEntry(row.Action, row.Part, row.OrigPath, BindsConvert.ExportPath(row.Path), row.Group));
                }
                // Only sets emptied by the context filter are dropped. Without a filter, a set
                // with no entries (e.g. all at defaults) is still written, empty.
                if (contextFilter != null && entries.Count == 0) continue;
                // A repeated set id overwrites the earlier set's entries.
                doc.Sets[set.Id] = entries;
                if (set.Mod != null) doc.Mods[set.Id] = set.Mod;
            }
            return doc;
        }
    }
}
