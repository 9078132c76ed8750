using System;
using System.IO;
using System.Linq;

namespace LethalControls.Core;

/// <summary>Error in a keybind file.</summary>
public sealed class BindsFormatException(string message) : FormatException(message);

public sealed class BindEntry : IEquatable<BindEntry>
{
    /// <summary>
    /// Null fields become "", so the identity comparison below never has to handle null.
    /// </summary>
    public BindEntry(string action, string part, string orig, string path, string group)
    {
        Action = action ?? "";
        Part = part ?? "";
        Orig = orig ?? "";
        Path = path ?? "";
        Group = group ?? "";
    }

    /// <summary>Action id, "lethalcompany/jump".</summary>
    public string Action { get; }

    /// <summary>Part name of a group/composite sub-binding, "" for a whole-action bind.</summary>
    public string Part { get; }

    /// <summary>Default path the bind targets (may be an action path like "/Submit").</summary>
    public string Orig { get; }

    /// <summary>Binding path ("" = unbound).</summary>
    public string Path { get; }

    /// <summary>Binding groups ("" if none).</summary>
    public string Group { get; }

    /// <summary>Inferred device (from groups -> orig -> effective path); null if indeterminate.</summary>
    public DeviceKind? Device => BindingPaths.DeviceOfGroup(Group)
        ?? BindingPaths.DeviceOfPath(Orig) ?? BindingPaths.DeviceOfPath(Path);

    /// <summary>Same logical bind (everything but the path)?</summary>
    public bool SameIdentity(BindEntry other)
        => Action == other.Action && Part == other.Part && Orig == other.Orig && Group == other.Group;

    /// <summary>
    /// The == operator on strings is ordinal, matching BindKey's comparison.
    /// </summary>
    public bool Equals(BindEntry? other)
        => other != null && SameIdentity(other) && Path == other.Path;

    public override bool Equals(object? obj) => Equals(obj as BindEntry);

    /// <summary>
    /// The \x01 joins keep field boundaries distinct, so "ab"+"c" and "a"+"bc" hash differently.
    /// </summary>
    public override int GetHashCode() => (Action + "\x01" + Part + "\x01" + Orig + "\x01" + Group + "\x01" + Path).GetHashCode();

    public override string ToString()
        => Action + (Part.Length > 0 ? "/" + Part : "") + " " + Orig + " -> " + Path + " [" + Group + "]";
}
