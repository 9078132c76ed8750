/*
 * A postfix on Terminal.Start passes each started terminal to FavoritesFeature.OnTerminalStart
 * under the guard. FavoritesFeature.Install applies it.
 */
using HarmonyLib;
using Lc.Common;

namespace LethalControls.Favorites;

[HarmonyPatch(typeof(Terminal))]
internal static class TerminalPatches
{
    [HarmonyPatch("Start"), HarmonyPostfix]
    private static void AfterStart(Terminal __instance)
    {
        ReflectionGuard.Run("Controls.Terminal.Start", () => FavoritesFeature.OnTerminalStart(__instance));
    }
}
