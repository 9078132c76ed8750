using System;
using System.Collections.Generic;

namespace LethalControls.Core;

/// <summary>One staged change to the override list; Reset removes the matching override.</summary>
public sealed class OverrideChange
{
    public OverrideChange(string action, string origPath, string groups, string? path, bool reset)
    {
        Action = action;
        OrigPath = origPath;
        Groups = groups;
        Path = path;
        Reset = reset;
    }

    public string Action { get; }
    public string OrigPath { get; }
    public string Groups { get; }
    public string? Path { get; }
    public bool Reset { get; }

    /// <summary>
    /// Path is null on reset changes; ToEntry is still called for those, but only the match key is
    /// used.
    /// </summary>
    internal OverrideEntry ToEntry() => new(Action, OrigPath, Path!, Groups);
}

public static class OverrideMerger
{
    /// <summary>
    /// The resulting override list: existing entries with each change applied by match key.
    /// Replace first drops every existing entry of the cleared device sets.
    /// </summary>
    public static List<OverrideEntry> Apply(IReadOnlyList<OverrideEntry> existing,
        IEnumerable<OverrideChange> changes, ImportMode mode, DeviceSet clearDevices)
    {
        // In Replace mode, existing overrides of the cleared devices are dropped before any change
        // is applied, so the resulting list contains only what the import supplies for those
        // devices.
        var result = new List<OverrideEntry>();
        foreach (var e in existing)
        {
            if (mode == ImportMode.Replace && clearDevices.Contains(e.Device)) continue;
            result.Add(e);
        }

        foreach (var ch in changes)
        {
            var entry = ch.ToEntry();
            var key = entry.MatchKey;
            // Lookup is by MatchKey alone, so gamepad entries that share an action and group
            // collapse to one slot.
            var idx = result.FindIndex(x => string.Equals(x.MatchKey, key, StringComparison.Ordinal));
            // Keep only the first entry with this match key so the result stays unique per key.
            for (var i = result.Count - 1; i > idx && idx >= 0; i--)
                if (string.Equals(result[i].MatchKey, key, StringComparison.Ordinal))
                    result.RemoveAt(i);
            // Resetting a key that has no existing entry does nothing.
            if (ch.Reset)
            {
                if (idx >= 0) result.RemoveAt(idx);
            }
            else if (idx >= 0)
                result[idx] = entry;
            else
                result.Add(entry);
        }
        return result;
    }
}
