/*
 * Declares the plugin's BepInEx config entries in the Import, Export, Layout, Menu and Debug
 * sections, each with a default and a description for the user. The Aim and Terminal sub-configs
 * are built from the same file. Every entry is bound once in the constructor and exposed as a
 * read-only property holding the ConfigEntry itself, so callers read .Value when they need it and
 * get the current setting. ExportDeviceSet turns the export device choice into a DeviceSet flag
 * for callers that work with device sets.
 */
using BepInEx.Configuration;
using LethalControls.Aim;
using LethalControls.Core;
using LethalControls.Favorites;

namespace LethalControls;

internal sealed class PluginConfig
{
    internal PluginConfig(ConfigFile cfg)
    {
        // Stored values are looked up by section and key, so renaming either one leaves the saved
        // value behind and the default is used instead.
        DefaultScope = cfg.Bind("Import", "DefaultScope", ScopeChoice.Global,
            "Where imported binds are saved by default. Global = InputUtils' global controls (all profiles, the default InputUtils priority GlobalThenLocal makes them win). Local = this profile's BepInEx/config/controls.");
        DefaultMode = cfg.Bind("Import", "DefaultMode", ImportMode.Merge,
            "Merge = only change the binds in the file. Replace = also reset every other changed bind of the imported sets (for the devices and situations the file covers).");

        ExportIncludeDefaults = cfg.Bind("Export", "IncludeDefaults", false,
            "Also export binds that are still at their default (a full snapshot instead of only your changes).");
        ExportDeviceChoice = cfg.Bind("Export", "Devices", ExportDevices.Both, "Which devices an export covers by default.");

        Glyphs = cfg.Bind("Layout", "GlyphStyle", GlyphChoice.Auto,
            "Button icons on the layout page. Auto = InputUtils' best match for the connected pad (respects the CorrectControllerIcon choice). Text = no icons, text badges only.");
        AutoContext = cfg.Bind("Layout", "AutoContext", true,
            "When the layout page opens, tick the contexts that match what you are doing (driving, dead, build mode...).");
        AutoOpenInVehicle = cfg.Bind("Layout", "AutoOpenInVehicle", false,
            "Show the layout page (Cruiser context) the first time you take the wheel in each lobby. It waits until the vehicle is in Park, and the vehicle's controls are paused while the page is open.");

        InjectButtons = cfg.Bind("Menu", "InjectButtons", true,
            "Add 'Controller layout' and 'Import / Export' buttons to the InputUtils keybind menu.");

        DebugLogging = cfg.Bind("Debug", "VerboseLogging", false, "Log extra detail (binding enumeration, apply steps).");

        // Aim and Terminal bind their own entries into the same config file.
        Aim = new AimConfig(cfg);
        Terminal = new TerminalConfig(cfg);
    }

    internal AimConfig Aim { get; }

    internal TerminalConfig Terminal { get; }

    internal ConfigEntry<ScopeChoice> DefaultScope { get; }

    internal ConfigEntry<ImportMode> DefaultMode { get; }

    internal ConfigEntry<bool> ExportIncludeDefaults { get; }

    internal ConfigEntry<ExportDevices> ExportDeviceChoice { get; }

    internal ConfigEntry<GlyphChoice> Glyphs { get; }

    internal ConfigEntry<bool> AutoContext { get; }

    internal ConfigEntry<bool> AutoOpenInVehicle { get; }

    internal ConfigEntry<bool> InjectButtons { get; }

    internal ConfigEntry<bool> DebugLogging { get; }

    /// <summary>
    /// Any value other than Controller or KeyboardMouse, including Both, maps to DeviceSet.Both;
    /// for example, KeyboardMouse gives DeviceSet.Kbm.
    /// </summary>
    internal DeviceSet ExportDeviceSet => ExportDeviceChoice.Value switch
    {
        ExportDevices.Controller => DeviceSet.Pad,
        ExportDevices.KeyboardMouse => DeviceSet.Kbm,
        _ => DeviceSet.Both,
    };
}
