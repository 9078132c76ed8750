/*
 * Finds the scale the game applies to the gamepad right stick on the player's look action by
 * parsing that binding's processor string. It falls back to StickShaper's vanilla vector when the
 * binding is missing, when its processors cannot be parsed, or when reading the bindings throws.
 * Each fallback warns once under its own key. A successful result is logged only when the message
 * differs from the previous one, which is kept in a static field.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using Lc.Common;
using LethalControls.Core.Aim;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalControls.Aim;

internal static class WrapperProbe
{
    internal const string PadLookPath = "<Gamepad>/rightStick";

    internal static Vector2f Probe(PlayerControllerB player)
    {
        try
        {
            foreach (var b in player.playerActions.Movement.Look.bindings)
            {
                // Composite parts and bindings without a resolved path are skipped. The first
                // plain binding whose path matches the pad path, ignoring case, decides the
                // result.
                if (b.isComposite || b.isPartOfComposite || string.IsNullOrEmpty(b.effectivePath)) continue;
                if (!string.Equals(b.effectivePath, PadLookPath, StringComparison.OrdinalIgnoreCase)) continue;

                // A binding with no processors is passed to the parser as an empty string instead
                // of null.
                string ps = b.effectiveProcessors ?? "";
                if (!ProcessorString.TryGetLookScale(ps, out var scale, out var unusedProcessors, out var error))
                {
                    Log.WarnOnce("aim.probe.parse",
                        $"aim: could not parse the pad look processors \"{ps}\" ({error}); using x=70 y=70.");
                    return StickShaper.VanillaScaleVector;
                }

                var info = $"aim: wrapper scale x={AimProfile.FormatFloat(scale.X)} y={AimProfile.FormatFloat(scale.Y)}"
                    + (unusedProcessors.Count > 0 ? $" (other processors on the binding are not reproduced: {string.Join(", ", unusedProcessors)})" : "");
                if (info != _lastLogged)
                {
                    Log.Info(info);
                    _lastLogged = info;
                }
                return scale;
            }
            Log.WarnOnce("aim.probe.missing", "aim: the player's look action has no <Gamepad>/rightStick binding; using x=70 y=70.");
        }
        catch (Exception ex)
        {
            Log.WarnOnce("aim.probe.error", $"aim: could not read the look binding ({ex.Message}); using x=70 y=70.");
        }
        return StickShaper.VanillaScaleVector;
    }

    /// <summary>
    /// Starts empty, so the first successful probe always logs because its message is never empty.
    /// </summary>
    private static string _lastLogged = "";
}
