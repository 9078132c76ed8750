/*
 * Finds the game's vanilla InputActionAsset, and saves or reloads its global binding overrides.
 * The asset is looked up through InputSystem.actions first, then through IngamePlayerSettings'
 * PlayerInput; AllAssets returns both when they are different objects. PersistGlobal writes the
 * asset's override JSON into the settings objects and saves prefs. Reload reloads through
 * InputUtils when it can, otherwise through the game's UpdateGameToMatchSettings. It then
 * re-applies the saved global JSON to InputSystem.actions if that is a separate asset.
 * PersistGlobal and Reload both throw InvalidOperationException while
 * IngamePlayerSettings.Instance is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using Lc.Common;

namespace LethalControls.Bindings
{
    // Vanilla assets reachable through InputSystem.actions and IngamePlayerSettings.
    internal static class VanillaBridge
    {
        private static bool _identityLogged;

        internal static InputActionAsset Asset()
        {
            InputActionAsset fromSeam = null;
            try
            {
                // The getter is guarded because it can throw. The warning is logged once, and the
                // lookup continues with the player input.
                fromSeam = InputSystem.actions;
            }
            catch (Exception e)
            {
                Log.WarnOnce("Controls.InputSystemActions", "InputSystem.actions threw: " + e.Message);
            }

            var player = IngamePlayerSettings.Instance;
            InputActionAsset fromPlayerInput = null;
            if (player != null && player.playerInput != null)
            {
                fromPlayerInput = player.playerInput.actions;
            }

            // Logged once per session, and only once both lookups have produced an asset.
            if (!_identityLogged && fromSeam != null && fromPlayerInput != null)
            {
                _identityLogged = true;
                Log.Info("Vanilla asset identity: InputSystem.actions == IngamePlayerSettings.playerInput.actions: "
                    + (fromSeam == fromPlayerInput) + " (" + fromSeam.name + " / " + fromPlayerInput.name + ")");
            }
            // The seam asset wins when both exist; the result is null when neither does.
            return fromSeam != null ? fromSeam : fromPlayerInput;
        }

        // Assets to scan, seam first then the player input object (same asset in practice)
        internal static IEnumerable<InputActionAsset> AllAssets()
        {
            var list = new List<InputActionAsset>();
            var seam = Asset();
            if (seam != null)
            {
                list.Add(seam);
            }
            var player = IngamePlayerSettings.Instance;
            var alt = player != null && player.playerInput != null ? player.playerInput.actions : null;
            // The Contains check keeps one asset from being scanned twice when both lookups return
            // the same object.
            if (alt != null && !list.Contains(alt))
            {
                list.Add(alt);
            }
            return list;
        }

        internal static bool UnappliedSettings
        {
            get
            {
                var p = IngamePlayerSettings.Instance;
                // False when settings are not available yet.
                return p != null && p.changesNotApplied;
            }
        }

        internal static string GlobalJson
        {
            get
            {
                var p = IngamePlayerSettings.Instance;
                // Gives "" rather than null when the instance, its settings or keyBindings is
                // missing.
                return p != null && p.settings != null ? (p.settings.keyBindings ?? "") : "";
            }
        }

        internal static bool SettingsAvailable => IngamePlayerSettings.Instance != null;

        // Persists global vanilla binds the game's way (settings .keyBindings + unsavedSettings + SaveSettingsToPrefs)
        internal static void PersistGlobal(InputActionAsset asset)
        {
            var player = IngamePlayerSettings.Instance;
            if (player == null)
            {
                throw new InvalidOperationException("IngamePlayerSettings not ready");
            }
            // SaveBindingOverridesAsJson serializes only the overrides, not the full bindings.
            var json = asset.SaveBindingOverridesAsJson();
            player.settings.keyBindings = json;
            if (player.unsavedSettings != null)
            {
                // Mirrored into unsavedSettings when it exists, so both settings copies hold the
                // same JSON before the save.
                player.unsavedSettings.keyBindings = json;
            }
            player.SaveSettingsToPrefs();
        }

        // Reloads vanilla binds, then brings InputSystem.actions in line when it is a
        // different asset from playerInput.actions.
        internal static void Reload()
        {
            var player = IngamePlayerSettings.Instance;
            if (player == null)
            {
                throw new InvalidOperationException("IngamePlayerSettings not ready");
            }
            // Prefer InputUtils' vanilla reload and refresh the HUD key text after it;
            // otherwise use the game's own reload.
            if (InputUtilsBridge.ReloadVanilla())
            {
                var hud = HUDManager.Instance;
                if (hud != null)
                {
                    // The HUD key text is refreshed only on the InputUtils path.
                    hud.SetUtilitySlotKeyText();
                }
            }
            else
            {
                player.UpdateGameToMatchSettings();
            }

            InputActionAsset seam = null;
            try
            {
                // InputSystem.actions is read again on its own; an exception leaves seam null and
                // skips the sync below.
                seam = InputSystem.actions;
            }
            catch (Exception)
            {
                // no seam asset; only playerInput.actions is used
            }
            var alt = player.playerInput != null ? player.playerInput.actions : null;
            // Runs only when both assets exist and are distinct objects.
            if (seam != null && alt != null && seam != alt)
            {
                // Two different assets: rebind the seam from the saved global binds
                seam.RemoveAllBindingOverrides();
                // Overrides are cleared first, so bindings missing from the JSON return to their
                // defaults instead of keeping stale overrides. An empty GlobalJson leaves the
                // asset on pure defaults.
                if (!string.IsNullOrEmpty(GlobalJson))
                {
                    seam.LoadBindingOverridesFromJson(GlobalJson);
                }
            }
        }
    }
}
