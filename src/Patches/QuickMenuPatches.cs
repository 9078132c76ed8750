using HarmonyLib;
using Lc.Common;

namespace LethalControls.Patches;

[HarmonyPatch(typeof(QuickMenuManager))]
internal static class QuickMenuPatches
{
    // Tells the overlay host once the quick menu has actually closed.
    [HarmonyPatch("CloseQuickMenu"), HarmonyPostfix]
    private static void AfterCloseQuickMenu(QuickMenuManager __instance)
    {
        ReflectionGuard.Run("Controls.CloseQuickMenu", () =>
        {
            // CloseQuickMenu can leave the menu open, so only a closed menu is reported.
            if (!__instance.isMenuOpen) LethalControls.UI.OverlayHost.OnQuickMenuClosed();
        });
    }
}
