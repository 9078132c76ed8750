/*
 * Connects terminal favorites to an optional terminal mod through reflection. Register adds each
 * favorite to that mod's command page, Check decides from the mod's window and page state whether
 * the radial may act and which submit path to use, and Submit runs a command through the mod. The
 * API, state and submit members form three groups. Each group is looked up lazily and only once,
 * behind its own resolved flag, so a failed lookup is never retried and leaves its members null.
 * Submit uses _submit, which only Check resolves, so Check must have reported viaClickableTerminal
 * as true before Submit is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using LethalControls.Core.Favorites;
using Lc.Common;

namespace LethalControls.Favorites;

/// <summary>
/// Optional bridge to ClickableTerminal: its AddCommand API puts every favorite on the
/// terminal's own MODS page, and its state rules drive when the radial must stay out of
/// the way (one of its windows open, or a page that can't take typed text). Everything
/// is reflection-guarded; without the mod the LethalControls radial works on its own.
/// </summary>
internal static class ClickableTerminalBridge
{
    /// <summary>
    /// Plugin GUID that Loaded looks up in BepInEx's loaded-plugin table.
    /// </summary>
    internal const string Guid = "dev.valronex.ClickableTerminal";
    /// <summary>
    /// Assembly name passed to every FindType lookup below.
    /// </summary>
    private const string Asm = "ClickableTerminal";
    /// <summary>
    /// Feature keys tag each reflection call by group, and Check also refuses to act when
    /// ReflectionGuard reports the state key as disabled.
    /// </summary>
    private const string ApiFeature = "Controls.Terminal.CT.Api";
    private const string StateFeature = "Controls.Terminal.CT.State";
    private const string SubmitFeature = "Controls.Terminal.CT.Submit";

    /// <summary>
    /// Pairs already added in this process. The set is never cleared here, so each pair is added at
    /// most once however often Register runs.
    /// </summary>
    private static readonly HashSet<string> Registered = new(StringComparer.Ordinal);

    /// <summary>
    /// Each resolved flag is set before its lookup runs, so a group that failed to resolve stays
    /// null instead of being searched for again.
    /// </summary>
    private static bool _apiResolved;
    private static MethodInfo _addCommand;

    private static bool _stateResolved;
    private static PropertyInfo _windowOpen;
    private static FieldInfo _ownPages;
    private static PropertyInfo _navCurrent;
    private static FieldInfo _viewPage;
    private static FieldInfo _pageSend;

    private static bool _submitResolved;
    private static MethodInfo _submit;

    internal static bool Loaded => Chainloader.PluginInfos.ContainsKey(Guid);

    /// <summary>
    /// All five state members are needed, and a single missing one makes Check refuse rather than
    /// guess.
    /// </summary>
    private static bool StateOk => _windowOpen != null && _ownPages != null
        && _navCurrent != null && _viewPage != null && _pageSend != null;

    /// <summary>
    /// Writes one status line at startup. It resolves the API and state groups but not the submit
    /// group.
    /// </summary>
    internal static void LogStatus()
    {
        if (!Loaded)
        {
            Log.Info("terminal: ClickableTerminal not installed (radial only)");
            return;
        }

        ResolveApi();
        ResolveState();
        Log.Info("terminal: ClickableTerminal API " + (_addCommand != null ? "ok" : "missing (no MODS page entries)")
            + ", window state " + (StateOk ? "ok" : "missing (the radial refuses to run commands)"));
    }

    /// <summary>Adds the favorites to ClickableTerminal's MODS page. Idempotent: only
    /// new (text,command) pairs are added.</summary>
    internal static int Register(IEnumerable<Favorite> favorites)
    {
        if (!Loaded)
        {
            return 0;
        }

        ResolveApi();
        if (_addCommand == null)
        {
            return 0;
        }

        int added = 0;
        foreach (var fav in favorites)
        {
            // Transmit presets appear as "transmit <Label>" while their command stays fav.Command.
            // Other favorites use the command as both display text and command.
            string text = fav.Kind == FavoriteKind.Transmit ? "transmit " + fav.Label : fav.Command;
            // The separator keeps pairs apart that plain concatenation would merge, such as text
            // "ab" with command "c" and text "a" with command "bc".
            string key = text + "\u0001" + fav.Command;
            if (Registered.Contains(key))
            {
                continue;
            }

            string desc = fav.Kind == FavoriteKind.Transmit
                ? "LethalControls transmit preset: shows on everyone's signal translator ("
                  + TransmitPreset.MaxChars + " characters max)."
                : "LethalControls favorite.";
            // AddCommand is called as a static method (null target). On failure the loop stops
            // without recording the key, so a later Register call retries that favorite and the
            // rest.
            if (!ReflectionGuard.TryInvoke(_addCommand, null, new object[] { text, fav.Command, desc },
                    out _, ApiFeature))
            {
                break;
            }

            Registered.Add(key);
            added++;
        }

        if (added > 0)
        {
            // Picks the plural: 1 logs "1 entry" and 3 logs "3 entries".
            Log.Info($"terminal: added {added} entr{(added == 1 ? "y" : "ies")} to ClickableTerminal's MODS page");
        }

        return added;
    }

    /// <summary>
    /// Why the radial must not act while ClickableTerminal takes over the console:
    /// one of its windows open, or a page that can't take typed text. Null when the
    /// radial may proceed. Also reports whether favorites will run through
    /// ClickableTerminal's submit path.
    /// </summary>
    internal static string Check(out bool viaClickableTerminal)
    {
        // Reset first so that every early return reports the normal submit path.
        viaClickableTerminal = false;
        // Without the mod nothing can be in the way, so the radial proceeds.
        if (!Loaded)
        {
            return null;
        }

        ResolveState();
        if (!StateOk || !ReflectionGuard.IsEnabled(StateFeature))
        {
            return "ClickableTerminal changed: can't tell whether one of its windows is open";
        }

        if (!ReflectionGuard.TryGet<object>(_windowOpen, null, out var open, StateFeature))
        {
            return "ClickableTerminal changed: can't tell whether one of its windows is open";
        }

        // Any non-null value of Open counts as a window being up, whatever its type.
        if (open != null)
        {
            return "a ClickableTerminal window (TRANSMIT, a name or code entry...) is open: close it first";
        }

        if (!ReflectionGuard.TryGet<ConfigEntry<bool>>(_ownPages, null, out var ownPages, StateFeature) || ownPages == null)
        {
            return "ClickableTerminal changed: can't read its OwnPages setting";
        }

        // With OwnPages off, the page checks are skipped and favorites take the normal path.
        if (!ownPages.Value)
        {
            return null;
        }

        if (!ReflectionGuard.TryGet<object>(_navCurrent, null, out var nav, StateFeature))
        {
            return "ClickableTerminal changed: can't read its page";
        }

        // No current page, no view page, or no Send handler each mean the console takes commands
        // normally.
        if (nav == null)
        {
            return null;
        }

        if (!ReflectionGuard.TryGet<object>(_viewPage, nav, out var view, StateFeature))
        {
            return "ClickableTerminal changed: can't read its page";
        }

        if (view == null)
        {
            return null;
        }

        if (!ReflectionGuard.TryGet<object>(_pageSend, view, out var send, StateFeature))
        {
            return "ClickableTerminal changed: can't read its page";
        }

        if (send == null)
        {
            return null;
        }

        // A page with a Send handler needs commands routed through the mod's Submit. If that
        // method can't be found, the radial refuses instead of typing into the page.
        ResolveSubmit();
        if (_submit == null)
        {
            return "ClickableTerminal's current page takes typed text (e.g. MONITOR): go back to its menu first";
        }

        viaClickableTerminal = true;
        return null;
    }

    /// <summary>Runs a command through ClickableTerminal's submit path. False when the
    /// API isn't available; callers fall back.</summary>
    internal static bool Submit(Terminal terminal, string command)
        => ReflectionGuard.TryInvoke(_submit, null, new object[] { terminal, command }, out _, SubmitFeature);

    private static void ResolveApi()
    {
        if (_apiResolved)
        {
            return;
        }

        _apiResolved = true;
        var menu = ReflectionGuard.FindType("ClickableTerminal.Api.TerminalMenu", ApiFeature, Asm);
        if (menu != null)
        {
            _addCommand = ReflectionGuard.Method(menu, "AddCommand",
                new[] { typeof(string), typeof(string), typeof(string) }, ApiFeature);
        }
    }

    /// <summary>
    /// All five types must be found before any member is looked up. Otherwise every state member
    /// stays null and StateOk stays false.
    /// </summary>
    private static void ResolveState()
    {
        if (_stateResolved)
        {
            return;
        }

        _stateResolved = true;
        var window = ReflectionGuard.FindType("ClickableTerminal.Window", StateFeature, Asm);
        var settings = ReflectionGuard.FindType("ClickableTerminal.Settings", StateFeature, Asm);
        var navigator = ReflectionGuard.FindType("ClickableTerminal.Navigator", StateFeature, Asm);
        var viewType = ReflectionGuard.FindType("ClickableTerminal.View", StateFeature, Asm);
        var pageType = ReflectionGuard.FindType("ClickableTerminal.MenuPage", StateFeature, Asm);
        if (window == null || settings == null || navigator == null || viewType == null || pageType == null)
        {
            return;
        }

        _windowOpen = ReflectionGuard.Property(window, "Open", StateFeature);
        _ownPages = ReflectionGuard.Field(settings, "OwnPages", StateFeature);
        _navCurrent = ReflectionGuard.Property(navigator, "Current", StateFeature);
        _viewPage = ReflectionGuard.Field(viewType, "Page", StateFeature);
        _pageSend = ReflectionGuard.Field(pageType, "Send", StateFeature);
    }

    /// <summary>
    /// Resolved only on Check's last step, the first time a page with a Send handler is seen.
    /// </summary>
    private static void ResolveSubmit()
    {
        if (_submitResolved)
        {
            return;
        }

        _submitResolved = true;
        var commands = ReflectionGuard.FindType("ClickableTerminal.Commands", SubmitFeature, Asm);
        if (commands != null)
        {
            _submit = ReflectionGuard.Method(commands, "Submit", new[] { typeof(Terminal), typeof(string) }, SubmitFeature);
        }
    }
}
