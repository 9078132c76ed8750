using System;
using System.Reflection;
using BepInEx.Bootstrap;
using Lc.Common;

namespace LethalControls.Favorites;

/// <summary>
/// InteractiveTerminalAPI, read by reflection only: the favorite run refuses while one of its apps is open.
/// </summary>
internal static class InteractiveTerminalBridge
{
    internal const string Guid = "WhiteSpike.InteractiveTerminalAPI";
    private const string Feature = "Controls.Terminal.ITAPI";

    private static bool _resolved;
    private static MethodInfo? _beingUsed;

    // Null = safe to run; otherwise the reason the run should be refused.
    internal static string? Check()
    {
        // Without InteractiveTerminalAPI loaded there is nothing to check, so the run is never
        // blocked by it.
        if (!Chainloader.PluginInfos.ContainsKey(Guid)) return null;
        if (!_resolved)
        {
            // Set before the lookup so a missing type or method is searched for once, not on every
            // run.
            _resolved = true;
            Type? manager = ReflectionGuard.FindType(
                "InteractiveTerminalAPI.UI.InteractiveTerminalManager", Feature, "InteractiveTerminalAPI");
            if (manager is not null)
                _beingUsed = ReflectionGuard.Method(manager, "InteractiveTerminalBeingUsed",
                    Type.EmptyTypes, Feature);
        }
        // A method that cannot be found or invoked refuses the run rather than guessing that no
        // app is open.
        if (_beingUsed is null || !ReflectionGuard.TryInvoke(_beingUsed, null, null, out object? used, Feature))
            return "InteractiveTerminalAPI changed: can't tell whether one of its apps is open";
        // Anything other than a boolean true, including null, counts as no app open.
        return used is bool open && open
            ? "an InteractiveTerminalAPI app (e.g. Lategame Upgrades) is open: leave it first"
            : null;
    }
}
