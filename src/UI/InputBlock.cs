using System.Collections.Generic;
using Lc.Common;
using LethalControls.Bindings;
using UnityEngine.InputSystem;

namespace LethalControls.UI;

/// <summary>
/// While the menu is up nothing in the game should hear the input: the game's movement and jump
/// actions and every action in the InputUtils registry are disabled, and only those are
/// re-enabled when the menu closes.
/// </summary>
internal static class InputBlock
{
    // The vanilla actions are disabled by name; the InputUtils assets are swept whole.
    private static readonly string[] VanillaActions = { "Move", "Jump" };
    /// <summary>
    /// The list holds only actions this class turned off, so Release never enables one that was
    /// already off.
    /// </summary>
    private static readonly List<InputAction> Disabled = new List<InputAction>();

    internal static bool Engaged { get; private set; }

    internal static void Engage()
    {
        // Engaging twice is a no-op, so the list is not overwritten while a block is active.
        if (Engaged) return;
        Engaged = true;

        ReflectionGuard.Run("Controls.InputBlock.Engage", () =>
        {
            var vanillaAsset = VanillaBridge.Asset();
            foreach (var asset in VanillaBridge.AllAssets())
            {
                foreach (var name in VanillaActions)
                    DisableOne(asset.FindAction(name, throwIfNotFound: false));
            }

            // This mod's own asset is skipped so the menu can still read its own input.
            var own = Plugin.Actions?.Asset;
            var inputUtils = 0;
            foreach (var mod in InputUtilsBridge.Registry(vanillaAsset))
            {
                if (mod.Asset == null || mod.Asset == own) continue;
                foreach (var map in mod.Asset.actionMaps)
                    foreach (var action in map.actions)
                        if (DisableOne(action)) inputUtils++;
            }

            Log.Debug($"Input block: disabled {Disabled.Count} actions ({inputUtils} from InputUtils maps)");
        });
    }

    internal static void Release()
    {
        if (!Engaged) return;
        Engaged = false;

        // Only what the block disabled: anything that was off before stays off.
        var failed = 0;
        foreach (var action in Disabled)
        {
            // Each action is re-enabled on its own, so one failure does not leave the rest
            // disabled.
            try { if (action != null && !action.enabled) action.Enable(); }
            catch (System.Exception e) { failed++; Log.Warn($"Could not re-enable {action?.name}: {e.Message}"); }
        }
        Log.Debug($"Input block: re-enabled {Disabled.Count - failed} actions");
        // The list is cleared even after failures, so an action that failed stays off until
        // something else enables it.
        Disabled.Clear();
    }

    private static bool DisableOne(InputAction action)
    {
        // Already-disabled or already-listed actions are skipped, so a later Release does not wake
        // them.
        if (action == null || !action.enabled || Disabled.Contains(action)) return false;
        action.Disable();
        Disabled.Add(action);
        return true;
    }
}
