/*
 * Connects the terminal favorites to ClickableTerminal and keeps a reference to the game's
 * terminal. Install subscribes to config changes and then patches Terminal.Start unless
 * PatchTerminal is off. A patch failure is only logged. OnTerminalStart stores the terminal, logs
 * the bridge status once and registers the favorites. The Terminal property reuses the stored
 * terminal or, when there is none, searches the scene no more often than the throttle allows.
 */
using System;
using HarmonyLib;
using Lc.Common;
using UnityEngine;

namespace LethalControls.Favorites;

/// <summary>Wires the terminal config to ClickableTerminal and keeps track of the terminal.</summary>
internal static class FavoritesFeature
{
    /// <summary>
    /// Gives the terminal patches their own Harmony id, apart from the plugin's base GUID.
    /// </summary>
    internal const string HarmonyIdSuffix = ".terminal";

    private static bool _statusLogged;
    private static Terminal? _terminal;
    private static float _nextLookup;

    internal static void Install(TerminalConfig cfg)
    {
        cfg.Changed += () => ReflectionGuard.Run("Controls.Terminal.Changed", () =>
        {
            // Re-registers only after a terminal has been seen and while both settings are on.
            if (_terminal != null && cfg.Enabled.Value && cfg.RegisterInClickableTerminal.Value)
                ClickableTerminalBridge.Register(cfg.Current.All);
        });
        // With the patch off, OnTerminalStart is never reached through TerminalPatches. The
        // Terminal getter can still find the terminal by searching.
        if (!cfg.PatchTerminal.Value)
        {
            Log.Info("terminal: PatchTerminal = false; favorites are not added to ClickableTerminal (the radial still works).");
            return;
        }
        try
        {
            new Harmony(MyPluginInfo.PLUGIN_GUID + HarmonyIdSuffix)
                .CreateClassProcessor(typeof(TerminalPatches)).Patch();
        }
        catch (Exception e)
        {
            Log.Error("terminal: could not patch Terminal.Start (no ClickableTerminal entries; the radial still works): " + e);
        }
    }

    internal static void OnTerminalStart(Terminal terminal)
    {
        _terminal = terminal;
        TerminalConfig cfg = Plugin.Cfg.Terminal;
        if (!_statusLogged)
        {
            _statusLogged = true;
            ClickableTerminalBridge.LogStatus();
        }
        if (cfg.Enabled.Value && cfg.RegisterInClickableTerminal.Value)
            ClickableTerminalBridge.Register(cfg.Current.All);
    }

    // The current terminal; looked up again at most every 2 seconds while there is none.
    internal static Terminal? Terminal
    {
        get
        {
            // A destroyed Unity object compares equal to null here, so a terminal from an unloaded
            // scene triggers a new lookup.
            if (_terminal != null) return _terminal;
            if (Time.unscaledTime < _nextLookup) return null;
            // Example: with no terminal at 10.0 s, the next search waits until 12.0 s, and calls
            // before that return null.
            _nextLookup = Time.unscaledTime + 2f;
            _terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
            return _terminal;
        }
    }
}
