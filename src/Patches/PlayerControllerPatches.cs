/*
 * A prefix on PlayerControllerB.OpenMenu_performed skips the game's menu handler while the overlay
 * is open or closed this frame. In the performed phase it also tells the overlay host to consume
 * the press.
 */
using GameNetcodeStuff;
using HarmonyLib;
using Lc.Common;
using UnityEngine.InputSystem;

namespace LethalControls.Patches;

[HarmonyPatch(typeof(PlayerControllerB))]
internal static class PlayerControllerPatches
{
    // When the mod owns the overlay, Escape/Start must not act on PlayerControllerB.
    [HarmonyPatch("OpenMenu_performed"), HarmonyPrefix]
    private static bool BeforeOpenMenu(ref InputAction.CallbackContext context)
    {
        // A ref parameter cannot be captured by a lambda, so the context is copied first.
        InputAction.CallbackContext ctx = context;
        return ReflectionGuard.Prefix("Controls.OpenMenu", () =>
        {
            if (!LethalControls.UI.OverlayHost.IsOpen && !LethalControls.UI.OverlayHost.ClosedThisFrame) return true;
            if (ctx.performed) LethalControls.UI.OverlayHost.ConsumeOpenMenu();
            // Returning false skips the original handler.
            return false;
        });
    }
}
