// Stand-in for the InteractiveTerminalAPI mod: typing an app's command at the terminal opens that app, which takes
// over the terminal until the player leaves it. One app is registered here, "lgu" (an upgrades store).
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace InteractiveTerminalAPI
{
    [BepInPlugin("WhiteSpike.InteractiveTerminalAPI", "InteractiveTerminalAPI", "1.2.0")]
    public class InteractiveTerminalAPIPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            UI.InteractiveTerminalManager.RegisterApplication("lgu", "Lategame Upgrades");
            new Harmony("WhiteSpike.InteractiveTerminalAPI").PatchAll(typeof(InteractiveTerminalAPIPlugin).Assembly);
        }
    }

    [HarmonyPatch(typeof(Terminal))]
    internal static class TerminalHooks
    {
        /// <summary>An app's command opens the app instead of running as a terminal command.</summary>
        [HarmonyPatch("OnSubmit"), HarmonyPrefix]
        private static bool BeforeSubmit(Terminal __instance)
        {
            var typed = __instance.textAdded > 0 && __instance.textAdded <= __instance.currentText.Length
                ? __instance.currentText.Substring(__instance.currentText.Length - __instance.textAdded).Trim().ToLowerInvariant()
                : "";
            return !UI.InteractiveTerminalManager.TryOpen(typed);
        }

        [HarmonyPatch("QuitTerminal"), HarmonyPostfix]
        private static void AfterQuit() => UI.InteractiveTerminalManager.Close();
    }
}

namespace InteractiveTerminalAPI.UI
{
    public static class InteractiveTerminalManager
    {
        private static readonly Dictionary<string, string> Applications = new Dictionary<string, string>();
        private static string _open;

        public static void RegisterApplication(string command, string name) => Applications[command] = name;

        public static bool InteractiveTerminalBeingUsed() => _open != null;

        internal static bool TryOpen(string command)
        {
            if (!Applications.TryGetValue(command, out var name)) return false;
            _open = name;
            Debug.Log("[InteractiveTerminalAPI] " + name + " opened");
            return true;
        }

        internal static void Close() => _open = null;
    }
}
