using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core
{
    /// <summary>
    /// Pairs one saved entry with the installed row it will land on. Fuzzy is true only for pass-2
    /// matches, where the saved default did not match. A null target is stored as "".
    /// </summary>
    public sealed class PlannedBind
    {
        public PlannedBind(BindRow row, string toPath, bool fuzzy)
        {
            Row = row;
            ToPath = toPath ?? "";
            Fuzzy = fuzzy;
        }

        public BindRow Row { get; }
        public string ToPath { get; }
        public bool Fuzzy { get; }
        /// <summary>
        /// True when the target is the row's own default, e.g. a reset, or an entry that restores
        /// the default path.
        /// </summary>
        public bool IsDefault { get { return ImportPlanner.SamePath(ToPath, Row.OrigPath); } }
        public override string ToString() { return Row.Key + " " + Row.Path + " -> " + ToPath + (Fuzzy ? " (fuzzy)" : ""); }
    }

    public sealed class MissingBind
    {
        public MissingBind(string setId, BindEntry entry, MissingReason reason)
        {
            SetId = setId;
            Entry = entry;
            Reason = reason;
        }

        public string SetId { get; }
        public BindEntry Entry { get; }
        public MissingReason Reason { get; }

        public string Describe()
        {
            string part = Entry.Part.Length > 0 ? " (" + Entry.Part + ")" : "";
            string why;
            switch (Reason)
            {
                case MissingReason.SetHasNoSuchAction: why = "action no longer exists"; break;
                case MissingReason.NoMatchingBinding: why = "no binding with that default"; break;
                // Only AmbiguousMatch reaches this branch.
                default: why = "several bindings could match"; break;
            }
            return Entry.Action + part + ": " + why;
        }
    }

    public sealed class SkippedSet
    {
        public SkippedSet(string setId, ModInfo mod, int entryCount)
        {
            SetId = setId;
            Mod = mod;
            EntryCount = entryCount;
        }

        public string SetId { get; }
        public ModInfo Mod { get; }
        public int EntryCount { get; }
        /// <summary>
        /// Falls back to the bare set id when the file had no mod info for the set, or its name is
        /// empty.
        /// </summary>
        public string DisplayName { get { return Mod != null && Mod.Name.Length > 0 ? Mod.Name + " (" + SetId + ")" : SetId; } }
    }

    public sealed class SetSummary
    {
        public SetSummary(string setId, string displayName)
        {
            SetId = setId;
            DisplayName = displayName;
        }

        public string SetId { get; }
        public string DisplayName { get; }
        public int Incoming { get; internal set; }
        public int ToChange { get; internal set; }
        public int Unchanged { get; internal set; }
        public int Missing { get; internal set; }
        public int Resets { get; internal set; }
        public int Unsupported { get; internal set; }
    }

    public sealed class ImportPlan
    {
        internal ImportPlan(ImportMode mode, DeviceSet include, IReadOnlyCollection<string> contexts = null)
        {
            Mode = mode;
            Include = include;
            Contexts = contexts ?? System.Array.Empty<string>();
        }

        public List<PlannedBind> Applies { get; } = new List<PlannedBind>();
        public List<PlannedBind> Unchanged { get; } = new List<PlannedBind>();
        public List<PlannedBind> Resets { get; } = new List<PlannedBind>();
        public List<PlannedBind> Unsupported { get; } = new List<PlannedBind>();
        public List<SkippedSet> SkippedSets { get; } = new List<SkippedSet>();
        public List<MissingBind> Missing { get; } = new List<MissingBind>();
        public List<SetSummary> Sets { get; } = new List<SetSummary>();

        public ImportMode Mode { get; }
        public DeviceSet Include { get; }
        public IReadOnlyCollection<string> Contexts { get; }

        /// <summary>Does this shortcut cover the control in the scope being restored? An
        /// applies-everywhere control always does.</summary>
        public bool InScope(BindRow row) { return Contexts.Count == 0 || row.Contexts.Any(c => Contexts.Contains(c.Context)); }

        /// <summary>The mode actually written when there is something to write. Replace is the
        /// first merge plus resets, and resets mean something only when restoring everything.</summary>
        public ImportMode FileMode { get { return Mode == ImportMode.Replace && Contexts.Count == 0 ? ImportMode.Replace : ImportMode.Merge; } }

        /// <summary>Every path row the plan touches: changes, resets and unchanged predictions.</summary>
        public IEnumerable<PlannedBind> Targets { get { return Applies.Concat(Unchanged).Concat(Resets); } }
        public IEnumerable<string> AffectedSetIds { get { return Sets.Select(s => s.SetId); } }
        /// <summary>
        /// Counts resets as changes; rows predicted unchanged are left out.
        /// </summary>
        public int ChangeCount { get { return Applies.Count + Resets.Count; } }
        /// <summary>
        /// True once any saved set matched an installed one, even if all its entries are unchanged
        /// or missing. A plan made only of skipped sets has no work.
        /// </summary>
        public bool HasWork { get { return Sets.Count > 0; } }
    }

    public static class ImportPlanner
    {
        public static ImportPlan Plan(IEnumerable<BindSet> installed, BindsDocument doc, ImportMode mode)
        {
            var plan = new ImportPlan(mode, doc.Include,
                // A shortcut from another era may carry an id this build no longer has; no
                // binding can live on it, so it is simply not in scope.
                doc.Contexts.Select(c => ContextIds.Resolve(c) ?? c).Distinct().ToList());
            // Set ids are case-sensitive. If two installed sets share an id, the later one wins.
            var bySet = new Dictionary<string, BindSet>(System.StringComparer.Ordinal);
            foreach (BindSet set in installed) bySet[set.Id] = set;

            foreach (string setId in doc.OrderedSetIds())
            {
                List<BindEntry> entries = doc.Sets[setId];
                if (!bySet.TryGetValue(setId, out BindSet set))
                {
                    // mod stays null when the file carries no mod info for this set, and
                    // DisplayName allows for that.
                    doc.Mods.TryGetValue(setId, out ModInfo mod);
                    plan.SkippedSets.Add(new SkippedSet(setId, mod, entries.Count));
                    continue;
                }

                // Incoming counts every entry in the file, including those that later end up
                // missing or unsupported.
                var summary = new SetSummary(setId, set.DisplayName) { Incoming = entries.Count };
                var matched = new HashSet<BindRow>();
                var pending = new List<BindEntry>();

                foreach (BindEntry entry in entries)
                {
                    // Pass 1: same action, same part, same default. Repeated entries release
                    // their matches in file order, so two Jump+Y bindings stay two binds.
                    BindRow row = set.Rows.FirstOrDefault(r =>
                        !matched.Contains(r) && r.Action == entry.Action && r.Part == entry.Part && r.OrigPath == entry.Orig && r.Group == entry.Group);
                    if (row != null)
                    {
                        matched.Add(row);
                        Add(plan, summary, new PlannedBind(row, entry.Path, false));
                        continue;
                    }
                    pending.Add(entry);
                }

                // Pass 2 gets the whole set tried first, so a remap never steals a binding
                // back from an entry that still had an exact match coming.
                foreach (BindEntry entry in pending)
                {
                    // This checks all rows, including ones already matched. An action whose rows
                    // are all taken is reported as NoMatchingBinding, not as gone.
                    if (!set.Rows.Any(r => r.Action == entry.Action))
                    {
                        Missing(plan, summary, setId, entry, MissingReason.SetHasNoSuchAction);
                        continue;
                    }
                    // The device filter applies only when the entry names a device. Without one,
                    // rows on both devices compete, which makes an ambiguous result more likely.
                    List<BindRow> candidates = set.Rows.Where(r =>
                        !matched.Contains(r) && r.Action == entry.Action && r.Part == entry.Part && (!entry.Device.HasValue || r.Device == entry.Device.Value)).ToList();
                    if (candidates.Count == 1)
                    {
                        matched.Add(candidates[0]);
                        Add(plan, summary, new PlannedBind(candidates[0], entry.Path, true));
                    }
                    else
                    {
                        // Zero candidates and several candidates are reported differently; neither
                        // is guessed at.
                        Missing(plan, summary, setId, entry, candidates.Count == 0 ? MissingReason.NoMatchingBinding : MissingReason.AmbiguousMatch);
                    }
                }

                // Only Replace resets rows the file does not mention; Merge leaves them as they
                // are.
                if (mode == ImportMode.Replace)
                {
                    foreach (BindRow row in set.Rows)
                    {
                        // A row this import writes must not also be reset, or the reset would undo
                        // it.
                        if (matched.Contains(row)) continue;
                        // Nothing to reset back to on this machine, and defaults inside a
                        // device the file doesn't cover are none of its business.
                        if (!row.IsChanged || !DeviceSets.Contains(plan.Include, row.Device) || !plan.InScope(row)) continue;
                        // The target is the row's own default, so IsDefault is always true for
                        // resets.
                        plan.Resets.Add(new PlannedBind(row, row.OrigPath, false));
                        summary.Resets++;
                    }
                }
                plan.Sets.Add(summary);
            }
            return plan;
        }

        /// <summary>Rows with no path of their own (disabled singles) or no shape of theirs
        /// (empty combinations) cannot carry an override.</summary>
        public static bool IsAddressable(BindRow row) { return row.OrigPath.Length > 0 || row.Group.Length > 0; }

        /// <summary>Paths name gestures, not spellings: modifiers order themselves and
        /// neither case matters.</summary>
        public static bool SamePath(string a, string b)
        {
            // Unbound only ever equals unbound, so two differently spelled unbound paths compare
            // equal without canonicalising.
            bool ua = BindingPaths.IsUnbound(a), ub = BindingPaths.IsUnbound(b);
            if (ua || ub) return ua && ub;
            // Exact text is tried first. The canonical, case-blind form catches the same gesture
            // spelled differently, e.g. modifiers in another order.
            return string.Equals(a, b, System.StringComparison.Ordinal) ||
                   string.Equals(BindingPaths.Canonical(a), BindingPaths.Canonical(b), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Changes to write (resets are omissions and never file format) in
        /// export form, one set at a time so the saver can mirror the export layout.</summary>
        public static List<OverrideChange> FileChanges(ImportPlan plan, string setId)
        {
            var list = new List<OverrideChange>();
            foreach (PlannedBind p in plan.Targets)
            {
                // Targets covers changes, resets and unchanged rows; Unsupported rows are never
                // written.
                if (p.Row.SetId != setId) continue;
                bool vanilla = p.Row.IsVanilla;
                string text = BindsConvert.ImportPath(p.ToPath, vanilla, p.Row.Device);
                list.Add(new OverrideChange(p.Row.Action, p.Row.OrigPath, p.Row.Group, text, p.IsDefault));
            }
            return list;
        }

        private static void Add(ImportPlan plan, SetSummary summary, PlannedBind p)
        {
            // A row with no path or shape can still take its own default. Only a non-default
            // target is unsupported.
            if (!IsAddressable(p.Row) && !p.IsDefault)
            {
                plan.Unsupported.Add(p);
                summary.Unsupported++;
                return;
            }
            // Compared with the row's current path, not its default, so a row already at the saved
            // value counts as unchanged.
            if (SamePath(p.Row.Path, p.ToPath))
            {
                plan.Unchanged.Add(p);
                summary.Unchanged++;
                return;
            }
            plan.Applies.Add(p);
            summary.ToChange++;
        }

        private static void Missing(ImportPlan plan, SetSummary summary, string setId, BindEntry e, MissingReason reason)
        {
            plan.Missing.Add(new MissingBind(setId, e, reason));
            summary.Missing++;
        }
    }
}
