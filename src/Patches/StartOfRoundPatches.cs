/*
 * A postfix on StartOfRound.OnDestroy tells the overlay host the lobby is gone, then resets the
 * StickLook session. Both run inside one guarded action.
 */
using HarmonyLib;
using Lc.Common;

namespace LethalControls.Patches;

[HarmonyPatch(typeof(StartOfRound))]
internal static class StartOfRoundPatches
{
    [HarmonyPatch("OnDestroy"), HarmonyPostfix]
    private static void AfterOnDestroy()
    {
        ReflectionGuard.Run("Controls.StartOfRoundDestroy", () =>
        {
            LethalControls.UI.OverlayHost.OnLobbyDestroyed();
            LethalControls.Aim.StickLook.ResetSession();
        });
    }
}
