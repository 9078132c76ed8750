/*
 * A postfix on KepRemapPanel.OnEnable asks MenuButtons to inject into the panel each time it is
 * enabled.
 */
using HarmonyLib;
using Lc.Common;

namespace LethalControls.Patches;

[HarmonyPatch(typeof(KepRemapPanel))]
internal static class RemapPanelPatch
{
    [HarmonyPatch("OnEnable"), HarmonyPostfix]
    private static void AfterOnEnable(KepRemapPanel __instance)
    {
        ReflectionGuard.Run("Controls.RemapPanel", () => LethalControls.UI.MenuButtons.Inject(__instance));
    }
}
