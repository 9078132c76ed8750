// ContextDetector.cs
//
// Work out which UI context the player is in right now, and so which binding
// sets apply. Read-only: it returns a reason string alongside the contexts
// rather than changing state.

using System.Collections.Generic;
using GameNetcodeStuff;
using Lc.Common;
using LethalControls.Core;
using LethalControls.UI;

namespace LethalControls
{
    internal static class ContextDetector
    {
        /// <summary>
        /// The contexts the player is in, checked in priority order: dead,
        /// terminal, build mode, driving, on foot. On foot (and outside a
        /// game) also brings the Emotes context.
        /// </summary>
        internal static List<string> Detect(out string reason)
        {
            // This stays the reason when there is no local player, because that branch never
            // overwrites it.
            string why = "not in a game";
            List<string> result = ReflectionGuard.Run(
                "Controls.ContextDetect",
                () =>
                {
                    PlayerControllerB player = OverlayHost.LocalPlayer();
                    if (player == null)
                    {
                        // Outside a game the on-foot and emote bindings are shown.
                        return new List<string> { ContextIds.OnFoot, ContextIds.Emotes };
                    }
                    // The order of these checks is the priority; a dead player at the terminal
                    // reports only Spectating.
                    if (player.isPlayerDead)
                    {
                        why = "dead";
                        return new List<string> { ContextIds.Spectating };
                    }
                    if (player.inTerminalMenu)
                    {
                        why = "using the terminal";
                        return new List<string> { ContextIds.Terminal };
                    }
                    ShipBuildModeManager buildMode = ShipBuildModeManager.Instance;
                    if (buildMode != null && buildMode.InBuildMode)
                    {
                        why = "in build mode";
                        return new List<string> { ContextIds.BuildMode };
                    }
                    if (Driving())
                    {
                        why = "driving";
                        return new List<string> { ContextIds.Cruiser };
                    }
                    why = "on foot";
                    return new List<string> { ContextIds.OnFoot, ContextIds.Emotes };
                },
                new List<string> { ContextIds.OnFoot });
            reason = why;
            return result;
        }

        /// <summary>Whether the local player is driving a vehicle right now.</summary>
        internal static bool Driving()
        {
            return DrivenVehicle() != null;
        }

        /// <summary>
        /// The vehicle the local player is controlling right now, or null.
        /// </summary>
        internal static VehicleController DrivenVehicle()
        {
            // This scans every vehicle in the scene on each call, so callers poll it instead of
            // calling it every frame.
            foreach (VehicleController vehicle in UnityEngine.Object.FindObjectsOfType<VehicleController>())
            {
                if (vehicle != null && vehicle.localPlayerInControl)
                {
                    return vehicle;
                }
            }
            return null;
        }
    }
}
