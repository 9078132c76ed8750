using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core
{
    /// <summary>Changes to the built-in context table; none are defined yet.</summary>
    public sealed class ContextOverrides
    {
        public static ContextOverrides Empty { get; } = new ContextOverrides();
    }

    /// <summary>
    /// Which contexts each binding acts in: the built-in table for the vanilla actions, a small table of known
    /// InputUtils maps, and a guessed on-foot use for every other mod map. Also the controls no asset holds
    /// (the terminal's Enter and Backspace) and the pairs the game itself puts on one control.
    /// </summary>
    public sealed class ContextTable
    {
        public const string FixedSetId = "fixed";

        /// <summary>Action → the contexts it acts in, with the label it takes there when that differs.</summary>
        private static readonly Dictionary<string, (string Context, string? Label)[]> VanillaUses = Build(
            (ContextIds.OnFoot, new[] { "Look", "Move", "Jump", "Sprint", "OpenMenu", "Interact", "Crouch", "Use", "ActivateItem", "Discard",
                "SwitchItem", "QEItemInteract", "EnableChat", "SubmitChat", "InspectItem", "PingScan", "VoiceButton", "Emote1", "Emote2", "BuildMode" }),
            (ContextIds.Emotes, new[] { "Emote1", "Emote2" }),
            (ContextIds.Cruiser, new[] { "Look", "Move=Drive / steer", "Interact", "OpenMenu", "VoiceButton" }),
            (ContextIds.Spectating, new[] { "ActivateItem=Spectate next", "OpenMenu", "EnableChat", "SubmitChat" }),
            (ContextIds.BuildMode, new[] { "Look", "Move", "BuildMode=Exit build mode", "ConfirmBuildMode=Place", "ReloadBatteries=Rotate",
                "InspectItem=Rotate", "Delete=Store", "OpenMenu" }),
            (ContextIds.Terminal, new[] { "OpenMenu=Leave terminal" }));

        /// <summary>Vanilla actions whose generated name would mislead.</summary>
        private static readonly Dictionary<string, string> Labels = new(StringComparer.Ordinal)
        {
            ["ActivateItem"] = "Use item", ["Discard"] = "Drop item", ["PingScan"] = "Scan", ["VoiceButton"] = "Push to talk",
            ["EnableChat"] = "Open chat", ["SubmitChat"] = "Send chat", ["QEItemInteract"] = "Item interact",
        };

        /// <summary>InputUtils maps whose contexts are known, by plugin GUID; this plug-in's own map acts everywhere.</summary>
        private static readonly Dictionary<string, IReadOnlyList<string>> KnownMods = new(StringComparer.Ordinal)
        {
            [MyPluginInfo.PLUGIN_GUID] = ContextIds.All,
            ["dev.valronex.ClickableTerminal"] = new[] { ContextIds.Terminal },
        };

        private readonly Dictionary<string, IReadOnlyList<string>> _mods;
        private readonly Dictionary<string, HashSet<string>> _defaults;

        private ContextTable(Dictionary<string, IReadOnlyList<string>> mods, Dictionary<string, HashSet<string>> defaults)
        {
            _mods = mods;
            _defaults = defaults;
            FixedRows = new[]
            {
                Fixed("TerminalSubmit", "<Keyboard>/enter", "Submit command"),
                Fixed("TerminalBackspace", "<Keyboard>/backspace", "Delete character"),
            };
        }

        /// <summary>Controls no asset holds: the terminal's own keys.</summary>
        public IReadOnlyList<BindRow> FixedRows { get; }

        public static ContextTable Create(VanillaData vanilla, IEnumerable<string> loadedPluginGuids, ContextOverrides overrides)
        {
            var loaded = new HashSet<string>(loadedPluginGuids, StringComparer.Ordinal);
            var mods = KnownMods.Where(k => loaded.Contains(k.Key)).ToDictionary(k => k.Key, k => k.Value, StringComparer.Ordinal);
            // The default controls of each vanilla action, to tell the game's own sharing from a rebind.
            var defaults = vanilla.Actions.ToDictionary(a => a.Name,
                a => new HashSet<string>(a.Concrete().Select(c => BindingPaths.Canonical(c.Binding.Path)).Where(p => p.Length > 0), StringComparer.OrdinalIgnoreCase),
                StringComparer.Ordinal);
            return new ContextTable(mods, defaults);
        }

        /// <summary>A readable name for a vanilla action.</summary>
        public static string VanillaLabel(string action) => Labels.TryGetValue(action, out var label) ? label : Humanize.Action(action);

        /// <summary>Sets the contexts of every row: vanilla from the table, known maps from theirs, any other map a guessed on-foot use.</summary>
        public void Annotate(IEnumerable<BindSet> sets)
        {
            foreach (var set in sets)
            {
                if (set.Id == FixedSetId) continue;
                IReadOnlyList<string>? known = set.IsVanilla ? null : _mods.TryGetValue(set.Mod?.Guid ?? set.Id, out var k) ? k : null;
                foreach (var row in set.Rows)
                {
                    if (set.IsVanilla)
                        row.Contexts = VanillaUses.TryGetValue(row.Action, out var uses)
                            ? uses.Select(u => new ContextUse(u.Context, u.Label ?? row.Label)).ToList()
                            : Array.Empty<ContextUse>();
                    else if (known != null)
                        row.Contexts = known.Select(c => new ContextUse(c, row.Label)).ToList();
                    else
                        row.Contexts = new[] { new ContextUse(ContextIds.OnFoot, row.Label, guessed: true) };
                }
            }
        }

        /// <summary>
        /// Two vanilla rows that the game itself puts on one control (Use/ActivateItem, Interact/QEItemInteract):
        /// both still on their defaults, and that control a default of both actions. A rebind onto it is no such pair.
        /// </summary>
        public bool Compatible(BindRow a, BindRow b, string context)
        {
            if (!a.IsVanilla || !b.IsVanilla || a.Action == b.Action || a.IsChanged || b.IsChanged) return false;
            var control = BindingPaths.Canonical(a.Path);
            return _defaults.TryGetValue(a.Action, out var da) && da.Contains(control)
                && _defaults.TryGetValue(b.Action, out var db) && db.Contains(control)
                && string.Equals(control, BindingPaths.Canonical(b.Path), StringComparison.OrdinalIgnoreCase);
        }

        private static BindRow Fixed(string action, string path, string label) =>
            new(FixedSetId, action, "", 0, path, path, BindingPaths.KbmGroup, label, DeviceKind.Kbm)
            {
                Contexts = new[] { new ContextUse(ContextIds.Terminal, label) },
            };

        private static Dictionary<string, (string, string?)[]> Build(params (string Context, string[] Actions)[] table) =>
            table.SelectMany(t => t.Actions.Select(a => (Action: a.Split('=')[0], Use: (t.Context, a.Contains("=") ? a.Substring(a.IndexOf('=') + 1) : null))))
                .GroupBy(x => x.Action)
                .ToDictionary(g => g.Key, g => g.Select(x => ((string, string?))x.Use).ToArray(), StringComparer.Ordinal);
    }
}
