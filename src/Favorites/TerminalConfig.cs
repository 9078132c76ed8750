/*
 * Binds the eight "Terminal" config entries and caches their parsed favorites. Any change in this
 * section clears the cache and raises Changed, which FavoritesFeature.Install handles to
 * re-register the favorites with ClickableTerminal. Current parses the favorites and transmit
 * presets on first read after a change. It caps buy quantities using the GeneralImprovements
 * drop-ship limit when one is found. It logs the warnings only when they differ from the last set
 * logged, and logs the counts on every rebuild.
 */
using System;
using BepInEx.Configuration;
using LethalControls.Core.Favorites;
using Lc.Common;

namespace LethalControls.Favorites;

/// <summary>The "Terminal" config section: favorite commands, transmit presets, and the radial. Rebuilt on each change.</summary>
internal sealed class TerminalConfig
{
    internal const string Section = "Terminal";

    /// <summary>
    /// Null means the next read of Current parses again.
    /// </summary>
    private FavoritesSet? _current;
    /// <summary>
    /// The last warnings logged, joined with newlines; it starts empty, so a first parse with no
    /// warnings logs nothing.
    /// </summary>
    private string _lastWarnings = "";

    internal TerminalConfig(ConfigFile cfg)
    {
        Enabled = cfg.Bind(Section, "Enabled", true,
            "Terminal favorites on or off; applies live (the radial and new ClickableTerminal entries).");
        PatchTerminal = cfg.Bind(Section, "PatchTerminal", true,
            "Install the Terminal.Start postfix that adds the favorites to ClickableTerminal's MODS page. Restart to apply. The radial works without it.");
        Favorites = cfg.Bind(Section, "Favorites", FavoritesConfig.DefaultFavorites,
            "Terminal commands, separated by |, exactly as you would type them (e.g. view monitor|scan|switch|buy shovel 2). At most 5 words each. A buy favorite only opens the game's CONFIRM screen: you still confirm yourself.");
        TransmitPresets = cfg.Bind(Section, "TransmitPresets", FavoritesConfig.DefaultTransmitPresets,
            "Signal translator messages, separated by |. Letters, digits and spaces, at most 9 characters each (the game only sends that many).");
        RegisterInClickableTerminal = cfg.Bind(Section, "RegisterInClickableTerminal", true,
            "When ClickableTerminal is installed, add every favorite and transmit preset to its MODS page.");
        Radial = cfg.Bind(Section, "Radial", true,
            "Controller radial at the terminal: hold the radial button, pick a slot with the right stick or the d-pad, release to run. Up to 8 entries: the favorites first, then the transmit presets.");
        // Limited to the range 0 to 2 seconds.
        RadialHoldSeconds = cfg.Bind(Section, "RadialHoldSeconds", 0.3f,
            new ConfigDescription("How long to hold the radial button before the radial opens.",
                new AcceptableValueRange<float>(0f, 2f)));
        RadialButton = cfg.Bind(Section, "RadialButton", RadialButtonChoice.North,
            "Pad button that opens the radial at the terminal. North = Y / Triangle (ClickableTerminal does not use it). Pick a stick press if Y does something at the terminal in your modpack.");
        // Runs under the guard; changes in other sections are ignored.
        cfg.SettingChanged += (_, e) => ReflectionGuard.Run("Controls.Terminal.Config", () =>
        {
            if (e.ChangedSetting.Definition.Section != Section) return;
            // The cache is cleared before Changed fires, so handlers that read Current get the new
            // values.
            _current = null;
            Changed?.Invoke();
        });
    }

    internal ConfigEntry<bool> Enabled { get; }
    internal ConfigEntry<bool> PatchTerminal { get; }
    internal ConfigEntry<string> Favorites { get; }
    internal ConfigEntry<string> TransmitPresets { get; }
    internal ConfigEntry<bool> RegisterInClickableTerminal { get; }
    internal ConfigEntry<bool> Radial { get; }
    internal ConfigEntry<float> RadialHoldSeconds { get; }
    internal ConfigEntry<RadialButtonChoice> RadialButton { get; }

    internal event Action? Changed;

    // Favorites and transmit presets parsed together (buy quantity capped by the drop-ship limit);
    // warnings are logged when they change.
    internal FavoritesSet Current
    {
        get
        {
            if (_current is not null) return _current;
            // DropShipLimit is null when GeneralImprovements is absent or unreadable;
            // QuantityPolicy.Cap turns that into the cap used below.
            int buyCap = QuantityPolicy.Cap(GeneralImprovementsBridge.DropShipLimit());
            FavoritesSet set = FavoritesConfig.Parse(Favorites.Value, TransmitPresets.Value, buyCap);
            string warnings = string.Join("\n", set.Warnings);
            // Repeating the same warnings on a later rebuild logs them only once; a change in any
            // warning logs the whole new list.
            if (warnings != _lastWarnings)
            {
                foreach (string warning in set.Warnings) Log.Warn($"terminal: {warning}");
                _lastWarnings = warnings;
            }
            Log.Info($"terminal: {set.Commands.Count} favorite(s), " +
                     $"{set.Transmits.Count} transmit preset(s), " +
                     $"radial {set.Radial.Count} slot(s), buy limit {buyCap}");
            // Caches and returns the new set.
            return _current = set;
        }
    }
}
