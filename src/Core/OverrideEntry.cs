namespace LethalControls.Core;

/// <summary>
/// One entry of InputUtils' binding-overrides.json: action, origPath (the default binding path
/// this override targets), path (the effective path) and groups (binding groups, e.g.
/// "KeyboardAndMouse" or "Gamepad").
/// </summary>
public sealed class OverrideEntry
{
    /// <summary>
    /// Fields are stored as given, and the parser passes null for JSON null or missing fields, so
    /// any of them can be null.
    /// </summary>
    public OverrideEntry(string action, string origPath, string path, string groups)
    {
        Action = action;
        OrigPath = origPath;
        Path = path;
        Groups = groups;
    }

    /// <summary>Wrapper action id, "lethalcompany/jump".</summary>
    public string Action { get; }

    /// <summary>
    /// For gamepad entries this is often not a real path, which is why MatchKey prefers groups.
    /// </summary>
    public string OrigPath { get; }

    public string Path { get; }

    public string Groups { get; }

    /// <summary>
    /// Identity of the override: action plus groups when groups is non-empty, else action plus
    /// the original path.
    /// </summary>
    public string MatchKey => string.IsNullOrEmpty(Groups)
        ? Action + "\x01" + "path" + "\x01" + OrigPath
        : Action + "\x01" + "group" + "\x01" + Groups;

    /// <summary>
    /// Groups come first, then the default path, then the effective path, and gamepad is assumed
    /// when none of them is conclusive.
    /// </summary>
    public DeviceKind Device => BindingPaths.InferDevice(Groups, OrigPath, Path);

    public override string ToString() => Action + " " + OrigPath + " -> " + Path + " [" + Groups + "]";
}
