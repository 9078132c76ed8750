/*
 * Loads the vanilla input action map from a JSON resource embedded in the assembly. Parse walks
 * the "actions" array and each action's "bindings" array into VanillaAction and VanillaBinding
 * records, using empty strings for missing fields, and indexes the actions by name. Embedded reads
 * and parses the resource on first use and then returns the cached result. VanillaAction.Concrete
 * drops composite headers and pairs each remaining binding with a device inferred from its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LethalControls.Core
{
    public sealed class VanillaAction
    {
        public VanillaAction(string name, IReadOnlyList<VanillaBinding> bindings)
        {
            Name = name;
            Bindings = bindings;
        }

        public string Name { get; }
        /// <summary>Every recorded binding, composite wrappers and sub-rows included.</summary>
        public IReadOnlyList<VanillaBinding> Bindings { get; }

        /// <summary>The non-composite rows, each paired with the device inferred from its path.</summary>
        public IEnumerable<(VanillaBinding Binding, DeviceKind Device)> Concrete()
        {
            // ToList lets the filtered rows be walked twice, once to collect known devices and
            // once to yield. Only headers are dropped, since rows with an empty Composite count as
            // concrete.
            var concrete = Bindings.Where(b => !b.IsComposite).ToList();
            // The devices that DeviceOfPath recognizes across all concrete rows, with unrecognized
            // paths removed, are handed to InferDevice as context for every row.
            var known = concrete.Select(b => BindingPaths.DeviceOfPath(b.Path))
                                .Where(d => d != null)
                                .Select(d => d.Value)
                                .ToList();
            // This runs lazily, and each new enumeration of Concrete repeats the whole filtering
            // and inference.
            foreach (var b in concrete)
                yield return (b, BindingPaths.InferDevice("", b.Path, b.Path, known));
        }
    }

    /// <summary>
    /// The vanilla action map, parsed from the embedded vanilla_actions.json.
    /// </summary>
    public sealed class VanillaData
    {
        public const string ResourceName = "LethalControls.Core.Data.vanilla_actions.json";

        private readonly Dictionary<string, VanillaAction> _byName;

        public VanillaData(string mapName, IReadOnlyList<VanillaAction> actions)
        {
            MapName = mapName;
            Actions = actions;
            // Names are compared ordinally, so lookups are case-sensitive, and ToDictionary throws
            // ArgumentException if two actions share a name, including two unnamed ones.
            _byName = actions.ToDictionary(a => a.Name, StringComparer.Ordinal);
        }

        public string MapName { get; }
        public IReadOnlyList<VanillaAction> Actions { get; }
        /// <summary>
        /// An unknown name gives null rather than throwing.
        /// </summary>
        public VanillaAction Find(string name) =>
            _byName.TryGetValue(name, out var a) ? a : null;

        public static VanillaData Parse(string json)
        {
            var root = JsonReader.Parse(json);
            var actions = new List<VanillaAction>();
            // A missing "actions" key or a non-array value yields no actions instead of failing.
            foreach (var a in root.Get("actions")?.Items ?? Array.Empty<JsonValue>())
            {
                var bindings = new List<VanillaBinding>();
                // The counter restarts at 0 for each action and counts headers and parts alike.
                // For example, a header followed by four parts gets ids 0 to 4, so Id equals the
                // row's index in Bindings.
                int bindingId = 0;
                foreach (var b in a.Get("bindings")?.Items ?? Array.Empty<JsonValue>())
                    bindings.Add(new VanillaBinding(bindingId++,
                        b.Get("part")?.AsString ?? "",
                        b.Get("path")?.AsString ?? "",
                        b.Get("composite")?.AsString ?? ""));
                actions.Add(new VanillaAction(a.Get("name")?.AsString ?? "", bindings));
            }
            return new VanillaData(root.Get("map")?.AsString ?? "", actions);
        }

        /// <summary>
        /// This stays null until Embedded is first read.
        /// </summary>
        static VanillaData _embedded;

        /// <summary>The embedded vanilla_actions.json, parsed once.</summary>
        public static VanillaData Embedded
        {
            get
            {
                if (_embedded != null) return _embedded;
                var asm = typeof(VanillaData).GetTypeInfo().Assembly;
                // A missing resource throws an InvalidOperationException naming the resource and
                // assembly. If reading or Parse throws, nothing is cached, so the next read tries
                // again.
                using var s = asm.GetManifestResourceStream(ResourceName)
                              ?? throw new InvalidOperationException(
                                     $"embedded resource {ResourceName} missing from {asm.GetName().Name}");
                using var r = new StreamReader(s);
                return _embedded = Parse(r.ReadToEnd());
            }
        }
    }
}

namespace LethalControls.Core
{
    /// <summary>One recorded binding of a vanilla action: a plain path, a composite header (Composite holds its
    /// type, e.g. "2DVector") or a named part of the composite above it.</summary>
    public sealed class VanillaBinding
    {
        public VanillaBinding(int id, string part, string path, string composite)
        {
            Id = id;
            Part = part;
            Path = path;
            Composite = composite;
        }

        /// <summary>Index in the action's binding list, composite headers included.</summary>
        public int Id { get; }
        public string Part { get; }
        public string Path { get; }
        public string Composite { get; }
        /// <summary>
        /// Only a non-empty Composite marks a header. Parse stores "" when the field is absent, so
        /// such rows are treated as concrete.
        /// </summary>
        public bool IsComposite => Composite.Length > 0;
    }
}
