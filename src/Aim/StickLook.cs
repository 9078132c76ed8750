using System;
using LethalControls.Core.Aim;
using Lc.Common;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace LethalControls.Aim
{
    // The runtime half of the aim hook. LookInputPatch's transpiler calls Apply right after the stick read; Apply shapes the
    // raw stick value with the current AimProfile, then LookCombine combines it with the rest of the look input. Repeated
    // exceptions disable the hook for the session; it never changes the mouse path.
    public static class StickLook
    {
        internal const string Feature = "Controls.Aim";
        /// <summary>
        /// After this many exceptions in one session, the hook turns itself off for good.
        /// </summary>
        private const int MaxFailures = 25;

        private static AimState _state;
        private static PlayerActions _probedFor;
        private static Vector2f _scale = StickShaper.VanillaScaleVector;

        private static int _failures;
        private static bool _disabled;
        private static bool _checkedMods;

        // Set by LookInputPatch when the anchor scan found exactly one match.
        internal static bool Installed { get; set; }

        internal static void Disable(string reason)
        {
            _disabled = true;
            ReflectionGuard.Disable(Feature, reason);
        }

        // Called by the transpiler with the value just read from the look action; returns the value that replaces it.
        public static Vector2 Apply(Vector2 v, PlayerControllerB p)
        {
            // Returns early on every frame while disabled or switched off, so the raw value passes
            // through untouched.
            if (_disabled || !AimConfig.LiveEnabled)
            {
                return v;
            }
            try
            {
                // Done on the first live frame rather than at install time, so every plugin has
                // already loaded when the check runs.
                if (!_checkedMods)
                {
                    _checkedMods = true;
                    AimFeature.CheckOtherMods();
                }
                // Shape only a stick: the active control, or, when nothing is active yet and the player uses a controller,
                // a stick bound to look.
                var look = p.playerActions.Movement.Look;
                InputControl activeControl = look.activeControl;
                StickControl stick = activeControl as StickControl;
                if (stick == null)
                {
                    // A non-stick control, such as a mouse, is left alone. Shaping state is reset
                    // so a later return to the stick starts fresh.
                    if (activeControl != null || !UsingController())
                    {
                        _state.Reset();
                        return v;
                    }
                    stick = FallbackStick(look);
                    if (stick == null)
                    {
                        _state.Reset();
                        return v;
                    }
                }
                // Re-probe the look scale when the player's action set changes
                if (!ReferenceEquals(_probedFor, p.playerActions))
                {
                    _scale = WrapperProbe.Probe(p);
                    _probedFor = p.playerActions;
                }
                // Shaping starts from the unprocessed stick, not from v, so the action's own
                // deadzone and processors are not applied twice.
                Vector2 raw = stick.ReadUnprocessedValue();
                var ctx = StickShaper.ContextOf(p.isPlayerDead, p.isClimbingLadder, p.inVehicleAnimation);
                var shaped = StickShaper.ShapeFrame(new Vector2f(raw.x, raw.y), AimConfig.Profile,
                    Time.deltaTime, Time.frameCount, ref _state, ctx, _scale);
                // The processed look value is read again and handed to LookCombine together with v
                // and the shaped stick.
                var vanilla = look.ReadValue<Vector2>();
                var combined = LookCombine.Combine(new Vector2f(v.x, v.y), shaped, new Vector2f(vanilla.x, vanilla.y));
                return new Vector2(combined.X, combined.Y);
            }
            catch (Exception e)
            {
                _failures++;
                // Only the first exception is logged; later ones are counted without logging until
                // the limit is reached.
                if (_failures == 1)
                {
                    // Logged once; the frame keeps the untouched value
                    Log.Error("aim: the look hook threw; vanilla look is used for that frame: " + e);
                }
                if (_failures >= MaxFailures)
                {
                    Disable("the look hook threw " + MaxFailures + " times");
                }
                return v;
            }
        }

        private static bool UsingController()
        {
            // StartOfRound.Instance is null in menus; only tune for a player using a controller
            var s = StartOfRound.Instance;
            return s != null && s.localPlayerUsingController;
        }

        // No active control yet: prefer the stick on the current gamepad, else the first stick bound to look.
        private static StickControl FallbackStick(InputAction look)
        {
            // Returns null when no stick is bound to look.
            var pad = Gamepad.current;
            StickControl first = null;
            var controls = look.controls;
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i] is StickControl s)
                {
                    if (pad != null && ReferenceEquals(s.device, pad))
                    {
                        return s;
                    }
                    if (first == null)
                    {
                        first = s;
                    }
                }
            }
            return first;
        }

        // Clears the shaping state and forces a re-probe on the next frame
        internal static void ResetSession()
        {
            _state.Reset();
            _probedFor = null;
        }
    }
}
