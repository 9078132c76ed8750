using System;
using System.Collections.Generic;

namespace LethalControls.Core;

/// <summary>Naming conventions for binding paths (Unity InputSystem + InputUtils sentinels).</summary>
public static class BindingPaths
{
    /// <summary>InputUtils' "no keyboard/mouse binding" marker.</summary>
    public const string KbmUnbound = "<InputUtils-Kbm-Not-Bound>";
    /// <summary>InputUtils' "no gamepad binding" marker.</summary>
    public const string PadUnbound = "<InputUtils-Gamepad-Not-Bound>";

    /// <summary>Well-known binding-group names.</summary>
    public const string KbmGroup = "KeyboardAndMouse";

    public const string PadGroup = "Gamepad";

    public static bool IsUnbound(string? path)
        => string.IsNullOrEmpty(path) || path == KbmUnbound || path == PadUnbound;

    /// <summary>Device family of a binding path, or null for empty/unparseable paths.</summary>
    public static DeviceKind? DeviceOfPath(string? path)
    {
        // Sentinels are checked before layout parsing because "<InputUtils-...>" would otherwise
        // parse as a layout name.
        if (string.IsNullOrEmpty(path)) return null;
        if (path == KbmUnbound) return DeviceKind.Kbm;
        if (path == PadUnbound) return DeviceKind.Pad;
        var layout = LayoutOf(path);
        if (layout.Length == 0) return null;
        return IsKbmLayout(layout) ? DeviceKind.Kbm : DeviceKind.Pad;
    }

    /// <summary>Device family of a ';'-joined binding-groups string (first known name wins).</summary>
    public static DeviceKind? DeviceOfGroup(string? groups)
    {
        if (string.IsNullOrEmpty(groups)) return null;
        // The split keeps empty segments, which simply match nothing.
        foreach (var g in groups.Split(';'))
        {
            if (string.Equals(g, KbmGroup, StringComparison.Ordinal)) return DeviceKind.Kbm;
            if (string.Equals(g, PadGroup, StringComparison.Ordinal)) return DeviceKind.Pad;
        }
        return null;
    }

    /// <summary>
    /// The device a bind belongs to: groups field -> origPath -> effective path ->
    /// the opposite of the other binds' device when they all share one -> gamepad.
    /// </summary>
    public static DeviceKind InferDevice(string? groups, string? origPath, string? effectivePath,
        IEnumerable<DeviceKind>? siblingDevices = null)
    {
        var dev = DeviceOfGroup(groups) ?? DeviceOfPath(origPath) ?? DeviceOfPath(effectivePath);
        if (dev != null) return dev.Value;
        // An undecided bind takes the opposite of its siblings when they all share one device;
        // mixed or empty siblings fall through to gamepad.
        if (siblingDevices != null)
        {
            var kbm = false;
            var pad = false;
            foreach (var d in siblingDevices)
            {
                if (d == DeviceKind.Kbm) kbm = true; else pad = true;
            }
            if (kbm && !pad) return DeviceKind.Pad;
            if (pad && !kbm) return DeviceKind.Kbm;
        }
        return DeviceKind.Pad;
    }

    /// <summary>The unbound sentinel of a device.</summary>
    public static string UnboundSentinel(DeviceKind device)
        => device == DeviceKind.Pad ? PadUnbound : KbmUnbound;

    /// <summary>"&lt;Gamepad&gt;/buttonSouth" -> "Gamepad" (empty if not a &lt;layout&gt;/control path).</summary>
    public static string LayoutOf(string path)
    {
        if (path.Length < 2 || path[0] != '<') return "";
        var end = path.IndexOf('>');
        // end > 1 rejects "<>", giving "" rather than an empty layout.
        return end > 1 ? path.Substring(1, end - 1) : "";
    }

    /// <summary>"&lt;Gamepad&gt;/buttonSouth" -> "buttonSouth" (control text after the layout).</summary>
    public static string ControlOf(string? path)
    {
        if (string.IsNullOrEmpty(path)) return "";
        var end = path!.IndexOf('>');
        return (end >= 0 ? path.Substring(end + 1) : path).TrimStart('/');
    }

    /// <summary>
    /// Canonical form used for cross-source matching: gamepad paths become "&lt;Gamepad&gt;/"
    /// plus the control with aliases resolved, keyboard/mouse paths "&lt;Keyboard&gt;/" or
    /// "&lt;Mouse&gt;/" plus the control as written; unbound paths become "".
    /// </summary>
    public static string Canonical(string? path)
    {
        if (IsUnbound(path)) return "";
        var dev = DeviceOfPath(path!);
        var control = ControlOf(path);
        // Paths with no recognisable layout are returned unchanged, so they only match themselves.
        if (dev == null) return path!;
        if (dev == DeviceKind.Pad)
            return "<Gamepad>/" + CanonicalPadControl(control);
        var layout = LayoutOf(path!);
        // Any layout whose name contains Mouse, plus Pointer, becomes "<Mouse>"; everything else,
        // including pens and touch layouts that IsKbmLayout accepts, falls to "<Keyboard>".
        var mouse = layout.IndexOf("Mouse", StringComparison.OrdinalIgnoreCase) >= 0
            || layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase);
        return (mouse ? "<Mouse>/" : "<Keyboard>/") + control;
    }

    /// <summary>
    /// True when two binding paths could affect the same physical input: equal paths
    /// (case-insensitive), a control and its child controls, or an x/y axis and its
    /// left/right or up/down halves.
    /// </summary>
    public static bool Overlaps(string a, string b)
    {
        // Empty paths never overlap, so unbound canonical forms never conflict.
        if (a.Length == 0 || b.Length == 0) return false;
        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;
        return IsParent(a, b) || IsParent(b, a)
            || AxisContains(a, b) || AxisContains(b, a);
    }

    /// <summary>"...tick" is a parent of "...tick/16" (segment boundary required).</summary>
    private static bool IsParent(string parent, string child)
        => child.Length > parent.Length + 1 && child[parent.Length] == '/'
            && child.StartsWith(parent, StringComparison.OrdinalIgnoreCase);

    /// <summary>An x axis contains the left/right halves of the same parent, a y axis the up/down halves.</summary>
    private static bool AxisContains(string axis, string half)
    {
        var axisSlash = axis.LastIndexOf('/');
        var halfSlash = half.LastIndexOf('/');
        // Both paths must share the same parent prefix up to the same last slash. For example,
        // "<Gamepad>/leftStick/x" contains "<Gamepad>/leftStick/left".
        if (axisSlash <= 0 || halfSlash <= 0 || axisSlash != halfSlash
            || string.Compare(axis, 0, half, 0, axisSlash, StringComparison.OrdinalIgnoreCase) != 0)
            return false;
        var axisLast = axis.Substring(axisSlash + 1);
        var halfLast = half.Substring(halfSlash + 1);
        if (axisLast.Equals("x", StringComparison.OrdinalIgnoreCase))
            return halfLast.Equals("left", StringComparison.OrdinalIgnoreCase)
                || halfLast.Equals("right", StringComparison.OrdinalIgnoreCase);
        if (axisLast.Equals("y", StringComparison.OrdinalIgnoreCase))
            return halfLast.Equals("up", StringComparison.OrdinalIgnoreCase)
                || halfLast.Equals("down", StringComparison.OrdinalIgnoreCase);
        return false;
    }

    /// <summary>
    /// Pointer matches exactly, while Keyboard and Mouse match anywhere in the layout name.
    /// </summary>
    private static bool IsKbmLayout(string layout)
        => layout.IndexOf("Keyboard", StringComparison.OrdinalIgnoreCase) >= 0
            || layout.IndexOf("Mouse", StringComparison.OrdinalIgnoreCase) >= 0
            || layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase);

    // Alternative gamepad control names (Xbox, PlayStation and generic) -> the canonical control.
    private static readonly Dictionary<string, string> PadAliases =
        new(System.StringComparer.OrdinalIgnoreCase)
        {
            ["a"] = "buttonSouth", ["cross"] = "buttonSouth",
            ["b"] = "buttonEast", ["circle"] = "buttonEast",
            ["x"] = "buttonWest", ["square"] = "buttonWest",
            ["y"] = "buttonNorth", ["triangle"] = "buttonNorth",
            ["leftBumper"] = "leftShoulder", ["L1"] = "leftShoulder",
            ["rightBumper"] = "rightShoulder", ["R1"] = "rightShoulder",
            ["L2"] = "leftTrigger", ["R2"] = "rightTrigger",
            ["L3"] = "leftStickPress", ["R3"] = "rightStickPress",
            ["leftStickButton"] = "leftStickPress", ["rightStickButton"] = "rightStickPress",
            ["options"] = "start", ["menu"] = "start",
            ["share"] = "select", ["create"] = "select", ["view"] = "select", ["back"] = "select",
        };

    private static string CanonicalPadControl(string control)
    {
        // Keys are case-insensitive, so "A" and "a" both map to buttonSouth.
        if (control.Length == 0) return control;
        var slash = control.IndexOf('/');
        var head = slash >= 0 ? control.Substring(0, slash) : control;
        var tail = slash >= 0 ? control.Substring(slash) : "";
        if (PadAliases.TryGetValue(head, out var canon)) head = canon;
        return head + tail;
    }
}
