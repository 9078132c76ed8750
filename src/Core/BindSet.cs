using System.Collections.Generic;

namespace LethalControls.Core;

/// <summary>One logical binding (device + action + optional part), current path included.</summary>
public sealed class BindRow
{
    public const string VanillaSetId = "vanilla";

    public BindRow(string setId, string action, string part, int index, string origPath,
        string path, string group, string label, DeviceKind device)
    {
        // SetId and action are required; the other fields are normalised to "" (label to the
        // action) so comparisons never see null.
        SetId = setId ?? throw new System.ArgumentNullException(nameof(setId));
        Action = action ?? throw new System.ArgumentNullException(nameof(action));
        Part = part ?? "";
        Index = index;
        OrigPath = origPath ?? "";
        Path = path ?? "";
        Group = group ?? "";
        Label = label ?? action;
        Device = device;
    }

    /// <summary>Binding-set id: "vanilla" or the mod GUID.</summary>
    public string SetId { get; }

    /// <summary>Action id, "lethalcompany/jump".</summary>
    public string Action { get; }

    /// <summary>Part name of a group/composite sub-binding, "" for a whole-action row.</summary>
    public string Part { get; }

    /// <summary>Row position inside the set.</summary>
    public int Index { get; }

    /// <summary>Default binding path of the row.</summary>
    public string OrigPath { get; }

    /// <summary>Current binding path ("" if unbound).</summary>
    public string Path { get; }

    /// <summary>Binding group ("KeyboardAndMouse" / "Gamepad").</summary>
    public string Group { get; }

    /// <summary>Human label for the editor UI.</summary>
    public string Label { get; }

    public DeviceKind Device { get; }

    /// <summary>Contexts affecting this action.</summary>
    public IReadOnlyList<ContextUse> Contexts { get; set; } = System.Array.Empty<ContextUse>();

    public bool IsVanilla => SetId == VanillaSetId;

    /// <summary>
    /// Switching between two different unbound forms, for example "" and a sentinel, does not count
    /// as a change.
    /// </summary>
    public bool IsChanged => !string.Equals(Path, OrigPath, System.StringComparison.Ordinal)
        && !(BindingPaths.IsUnbound(Path) && BindingPaths.IsUnbound(OrigPath));

    public bool IsBound => !BindingPaths.IsUnbound(Path);

    /// <summary>Stable identity of the bind, independent of its current path.</summary>
    public BindKey Key => new(SetId, Action, Part, OrigPath, Group);

    /// <summary>Display label with the part name appended (composite rows).</summary>
    public string DisplayLabel => Part.Length == 0 ? Label : Label + " (" + Part + ")";

    public BindRow WithPath(string path)
        => new(SetId, Action, Part, Index, OrigPath, path, Group, Label, Device) { Contexts = Contexts };

    public override string ToString()
        => SetId + "/" + Action + (Part.Length > 0 ? "/" + Part : "") + " " + OrigPath + " -> " + Path;
}

/// <summary>Identity of a binding independent of the binding path.</summary>
public readonly struct BindKey : System.IEquatable<BindKey>
{
    public BindKey(string setId, string action, string part, string origPath, string group)
    {
        SetId = setId ?? "";
        Action = action ?? "";
        Part = part ?? "";
        OrigPath = origPath ?? "";
        Group = group ?? "";
    }

    public string SetId { get; }
    public string Action { get; }
    public string Part { get; }
    public string OrigPath { get; }

    public string Group { get; }

    public bool Equals(BindKey other)
        => string.Equals(SetId, other.SetId, System.StringComparison.Ordinal)
            && string.Equals(Action, other.Action, System.StringComparison.Ordinal)
            && string.Equals(Part, other.Part, System.StringComparison.Ordinal)
            && string.Equals(OrigPath, other.OrigPath, System.StringComparison.Ordinal)
            && string.Equals(Group, other.Group, System.StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is BindKey k && Equals(k);

    /// <summary>
    /// The multiply-by-31 combination may overflow; that is fine because arithmetic is unchecked by
    /// default.
    /// </summary>
    public override int GetHashCode()
        => ((((System.StringComparer.Ordinal.GetHashCode(SetId) * 31
            + System.StringComparer.Ordinal.GetHashCode(Action)) * 31
            + System.StringComparer.Ordinal.GetHashCode(Part)) * 31
            + System.StringComparer.Ordinal.GetHashCode(OrigPath)) * 31
            + System.StringComparer.Ordinal.GetHashCode(Group));

    public override string ToString()
        => SetId + "/" + Action + (Part.Length > 0 ? "/" + Part : "") + " [" + OrigPath + "|" + Group + "]";
}

/// <summary>A named group of binds (Vanilla, or one per mod).</summary>
public sealed class BindSet
{
    public BindSet(string id, string displayName, IReadOnlyList<BindRow> rows, ModInfo? mod = null)
    {
        Id = id;
        DisplayName = displayName;
        Rows = rows;
        Mod = mod;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public IReadOnlyList<BindRow> Rows { get; }
    public ModInfo? Mod { get; }
    public bool IsVanilla => Id == BindRow.VanillaSetId;
}

/// <summary>The mod that owns a bind set.</summary>
public sealed class ModInfo
{
    public ModInfo(string guid, string name, string version)
    {
        Guid = guid ?? "";
        Name = name ?? "";
        Version = version ?? "";
    }

    public string Guid { get; }
    public string Name { get; }
    public string Version { get; }
}
