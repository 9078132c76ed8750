using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core
{
    /// <summary>
    /// One leaf binding, grouped under the card of the control it is bound to. The same leaf shows
    /// once per selected context it is active in. Render with DisplayText.
    /// </summary>
    public sealed class LayoutItem
    {
        public LayoutItem(BindRow row, string context, string label, bool guessed = false)
        {
            Row = row;
            Context = context;
            Label = label;
            Guessed = guessed;
        }

        public BindRow Row { get; }
        /// <summary>The selected context ("Terminal", "Emotes", ...) this appearance belongs to.</summary>
        public string Context { get; }
        public string Label { get; }
        /// <summary>From a guessed ContextUse; can only downgrade the confidence of an overlap it is part of.</summary>
        public bool Guessed { get; }
        /// <summary>Overlaps another binding in the same context on an overlapping key, neither guessed (set by ConflictDetector).</summary>
        public bool Conflict { get; internal set; }
        /// <summary>Overlaps another binding in the same context on an overlapping key where at least one side is a guess;
        /// set by ConflictDetector and never blocks Apply.</summary>
        public bool Possible { get; internal set; }

        /// <summary>“jump”, or “SetName: jump” when the row comes from a mod set; a row with a part shows it in parentheses.</summary>
        public string DisplayText(Func<string, string>? setName = null)
        {
            // A row with part "up" and label "move" gives "move (up)".
            var s = Row.Part.Length > 0 ? Label + " (" + Row.Part + ")" : Label;
            // The set name prefix is only used for mod rows; vanilla and fixed rows, or a call
            // without setName, show the plain text.
            return Row.IsVanilla || Row.SetId == ContextTable.FixedSetId || setName == null ? s : setName(Row.SetId) + ": " + s;
        }
    }

    /// <summary>One picture slot: a physical input and the rows bound to it, across the selected contexts.</summary>
    public sealed class ControlGroup
    {
        public ControlGroup(string control, DeviceKind device)
        {
            Control = control;
            Device = device;
        }

        /// <summary>Canonical path of the input.</summary>
        public string Control { get; }
        public DeviceKind Device { get; }
        public List<LayoutItem> Items { get; } = new();
        /// <summary>At least one item on this input carries a definite conflict (blocks Apply).</summary>
        public bool HasConflict => Items.Any(i => i.Conflict);
        /// <summary>Possible-only: on this input but no definite conflict; review-marked, never blocks Apply.</summary>
        public bool HasPossibleOnly => !HasConflict && Items.Any(i => i.Possible);
        /// <summary>Contexts of this input's conflicting items, in discovery order.</summary>
        public IEnumerable<string> ConflictContexts => Items.Where(i => i.Conflict).Select(i => i.Context).Distinct();
    }

    public sealed class LayoutModel
    {
        public List<ControlGroup> Pad { get; } = new();
        public List<ControlGroup> Kbm { get; } = new();

        public int ConflictCount => Pad.Count(g => g.HasConflict) + Kbm.Count(g => g.HasConflict);
        /// <summary>Inputs carrying only possible (guess-flagged) overlaps; reported, not blocking.</summary>
        public int PossibleCount => Pad.Count(g => g.HasPossibleOnly) + Kbm.Count(g => g.HasPossibleOnly);

        /// <summary>The group for a canonical control path, or null; for highlighting just-pressed inputs.</summary>
        public ControlGroup? Find(string canonicalControl)
            => Pad.Concat(Kbm).FirstOrDefault(g => string.Equals(g.Control, canonicalControl, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Shared conflict logic: the Binds view (on-screen conflicts) and Apply must never
    /// disagree, so both use this one builder. Two bindings overlap when they are active in
    /// the same selected context on overlapping controls and the context table does not mark
    /// them compatible. Such an overlap is a Conflict when both sides are proven, and Possible
    /// (not blocking) when either side is a guess — so a missed context guess can never block a legitimate Apply.
    /// </summary>
    public static class ConflictDetector
    {
        /// <remarks>
        /// A mod set is hidden (never applied) when setVisible rejects it, so its rows take no
        /// part. Shared (vanilla/fixed) rows are always included.
        /// </remarks>
        public static LayoutModel Build(IEnumerable<BindRow> annotatedRows,
            ICollection<string> selectedContexts, ContextTable table,
            Func<string, bool>? setVisible = null)
        {
            var items = new List<(LayoutItem Item, string Canonical, string OverlapControl)>();
            // annotated rows plus the table's fixed rows
            foreach (var row in annotatedRows.Concat(table.FixedRows))
            {
                if (!row.IsBound) continue;
                // a hidden mod set's rows take no part
                if (setVisible != null && !row.IsVanilla && row.SetId != ContextTable.FixedSetId
                    && !setVisible(row.SetId)) continue;
                var canonical = BindingPaths.Canonical(row.Path);
                if (canonical.Length == 0) continue;
                foreach (var u in row.Contexts)
                {
                    if (!selectedContexts.Contains(u.Context)) continue;
                    // A use with a non-empty OverlapControl is tested for overlap on that path,
                    // but is still shown on the card of its own canonical path.
                    var overlap = u.OverlapControl is { Length: > 0 } oc ? oc : canonical;
                    items.Add((new LayoutItem(row, u.Context, u.Label, u.Guessed), canonical, overlap));
                }
            }

            // Pairs are compared only within one context; the same keys in two different contexts
            // never clash.
            foreach (var ctx in items.GroupBy(i => i.Item.Context))
            {
                var bucket = ctx.ToList();
                for (int i = 0; i < bucket.Count; i++)
                    for (int j = i + 1; j < bucket.Count; j++)
                    {
                        var a = bucket[i].Item; var b = bucket[j].Item;
                        if (!BindingPaths.Overlaps(bucket[i].OverlapControl, bucket[j].OverlapControl)) continue;
                        // a pair the table marks compatible in this context is no overlap
                        if (table.Compatible(a.Row, b.Row, ctx.Key)) continue;
                        // Flags only ever get set, never cleared, so an item that is guessed in
                        // one pair and proven in another can be both Possible and Conflict.
                        if (a.Guessed || b.Guessed) { a.Possible = true; b.Possible = true; }
                        else { a.Conflict = true; b.Conflict = true; }
                    }
            }

            var model = new LayoutModel();
            var contextOrder = ContextIds.All.Select((c, i) => (c, i)).ToDictionary(x => x.c, x => x.i);
            // Grouping ignores case, so paths that differ only in case share one card, taking the
            // device and path casing of the first item.
            foreach (var g in items.GroupBy(i => i.Canonical, StringComparer.OrdinalIgnoreCase))
            {
                var first = g.First();
                var grp = new ControlGroup(first.Canonical, first.Item.Row.Device);
                grp.Items.AddRange(g.Select(x => x.Item)
                    .OrderBy(x => contextOrder.TryGetValue(x.Context, out var o) ? o : 99)
                    .ThenBy(x => x.Row.IsVanilla ? 0 : 1) // vanilla rows first
                    .ThenBy(x => x.Label, StringComparer.OrdinalIgnoreCase));
                (grp.Device == DeviceKind.Pad ? model.Pad : model.Kbm).Add(grp);
            }
            // keyboard cards by display name, not raw path
            model.Kbm.Sort((a, b) => string.Compare(Humanize.Control(a.Control, GlyphStyle.Xbox), Humanize.Control(b.Control, GlyphStyle.Xbox), StringComparison.OrdinalIgnoreCase));
            // Gamepad cards sort by raw path, unlike keyboard cards, which sort by their display
            // name.
            model.Pad.Sort((a, b) => string.Compare(a.Control, b.Control, StringComparison.OrdinalIgnoreCase));
            return model;
        }
    }
}
