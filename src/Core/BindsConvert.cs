using System.Collections.Generic;

namespace LethalControls.Core;

/// <summary>
/// Conversions between InputUtils binding-override entries and our file format.
/// </summary>
public static class BindsConvert
{
    /// <summary>
    /// Export form of an effective path: any unbound form becomes "".
    /// </summary>
    public static string ExportPath(string path) => BindingPaths.IsUnbound(path) ? "" : path;

    /// <summary>
    /// Import form of a file path: an unbound path becomes the device's unbound sentinel for
    /// InputUtils overrides, and "" for the vanilla baseline.
    /// </summary>
    public static string ImportPath(string path, bool vanilla, DeviceKind device) =>
        !BindingPaths.IsUnbound(path) ? path
        : !vanilla ? BindingPaths.UnboundSentinel(device)
        : "";

    /// <summary>Effective overrides -> export rows.</summary>
    public static List<BindEntry> FromOverrides(IEnumerable<OverrideEntry> overrides)
    {
        var list = new List<BindEntry>();
        foreach (var o in overrides)
        {
            // Entries without an action id cannot be matched to a row, so they are skipped.
            if (string.IsNullOrEmpty(o.Action)) continue;
            list.Add(new BindEntry(o.Action, part: "", orig: o.OrigPath ?? "", path: ExportPath(o.Path), group: o.Groups ?? ""));
        }
        return list;
    }

    /// <summary>Import rows -> override form. Orig is kept as the source wrote it.</summary>
    public static List<OverrideEntry> ToOverrides(IEnumerable<BindEntry> entries, bool vanilla)
    {
        var list = new List<OverrideEntry>();
        foreach (var e in entries)
        {
            // Device inference needs the file's original path, because an unbound Path cannot
            // indicate a device.
            var dev = BindingPaths.InferDevice(e.Group, e.Orig, e.Path);
            list.Add(new OverrideEntry(e.Action, e.Orig, ImportPath(e.Path, vanilla, dev), e.Group));
        }
        return list;
    }
}
