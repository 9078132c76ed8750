/*
 * Rewrites PlayerControllerB.PlayerLookInput so the Vector2 read from the look action passes
 * through StickLook.Apply, together with the player instance, before the method uses it.
 * AimFeature.Install applies the patch under its own Harmony id, and only when PatchLookInput is
 * on. Any failure leaves the game method as it was and calls StickLook.Disable: zero or several
 * anchors, a transpiler exception, or a Harmony exception. StickLook.Apply calls CheckOtherMods on
 * its first tuned frame. If a known frame-time-scaling plugin is loaded, it forces the live
 * profile to be frame-dependent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using Lc.Common;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalControls.Aim
{
    // Look hook: one transpiler on PlayerLookInput, inserting one call right after the stick read that
    // returns a tuned stick value instead of the raw one.
    [HarmonyPatch(typeof(PlayerControllerB))]
    internal static class LookInputPatch
    {
        /// <summary>
        /// Taken from a delegate, so the overload with exactly this signature is bound when the
        /// code is compiled. A renamed or changed StickLook.Apply breaks the build instead of
        /// failing a lookup at patch time.
        /// </summary>
        private static readonly MethodInfo ApplyMethod =
            new System.Func<Vector2, PlayerControllerB, Vector2>(StickLook.Apply).Method;

        // The anchor: a call to InputAction.ReadValue<Vector2>().
        internal static bool IsAnchor(CodeInstruction ci)
        {
            // Both call opcodes are accepted, so the match does not depend on how the compiler
            // emitted the call.
            if (ci.opcode != OpCodes.Callvirt && ci.opcode != OpCodes.Call) return false;
            if (!(ci.operand is MethodInfo m)) return false;
            // The generic check plus the single Vector2 argument rule out other ReadValue calls.
            // For example, a ReadValue<float>() on an InputAction does not count as an anchor.
            if (m.Name != "ReadValue" || m.DeclaringType != typeof(InputAction) || !m.IsGenericMethod) return false;
            var args = m.GetGenericArguments();
            return args.Length == 1 && args[0] == typeof(Vector2);
        }

        [HarmonyPatch("PlayerLookInput")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InsertStickHook(IEnumerable<CodeInstruction> instructions)
        {
            // The IL is materialized once, so every failure path can return this untouched list.
            var original = instructions.ToList();
            try
            {
                var anchors = original.Select((ins, i) => new { ins, i })
                                      .Where(x => IsAnchor(x.ins))
                                      .Select(x => x.i)
                                      .ToList();
                // With zero matches there is nothing to hook, and with two there is no way to tell
                // which read is the stick. Both cases fall back to the original IL.
                if (anchors.Count != 1)
                {
                    Log.Warn("aim: look hook NOT installed: PlayerLookInput has " + anchors.Count
                        + " InputAction.ReadValue<Vector2>() calls, expected exactly 1 (a game update or another mod changed it). Stick aim tuning is off; pad look is vanilla.");
                    StickLook.Disable("anchor count " + anchors.Count);
                    return original;
                }
                // The copy receives the insertion, so the original list stays intact for the
                // return paths.
                var code = new List<CodeInstruction>(original);
                // Insert immediately after the anchor: push `this` and call StickLook.Apply, which takes the Vector2
                // just read and leaves the tuned value in its place.
                code.InsertRange(anchors[0] + 1, new[]
                {
                    new CodeInstruction(OpCodes.Ldarg_0),
                    new CodeInstruction(OpCodes.Call, ApplyMethod)
                });
                // Set only after a single-match rewrite has been built.
                StickLook.Installed = true;
                Log.Info("aim: look hook installed (1 match)");
                return code;
            }
            catch (System.Exception ex)
            {
                Log.Error("aim: look hook NOT installed (transpiler error; pad look is vanilla): " + ex);
                StickLook.Disable("transpiler error");
                return original;
            }
        }
    }

    internal static class AimFeature
    {
        internal const string HarmonyIdSuffix = ".aim";

        // SensitivityFix already scales look by frame time. When it is installed, our frame-rate-independent output is
        // forced off so look is scaled only once.
        internal const string SensitivityFixGuid = "TinyResort.SensitivityFix";

        internal static void Install(AimConfig cfg)
        {
            // Read once at install time, so toggling it has no effect until the next start.
            if (!cfg.PatchLookInput.Value)
            {
                Log.Info("aim: PatchLookInput = false; the look hook is not installed (vanilla pad look).");
                return;
            }
            try
            {
                // Only LookInputPatch is processed, under the plugin GUID plus ".aim". The catch
                // below then turns a patching failure here into disabling stick aim.
                new Harmony(MyPluginInfo.PLUGIN_GUID + HarmonyIdSuffix).CreateClassProcessor(typeof(LookInputPatch)).Patch();
            }
            catch (System.Exception ex)
            {
                Log.Error("aim: could not patch PlayerLookInput (stick aim tuning off; everything else works): " + ex);
                StickLook.Disable("patch failed");
            }
        }

        internal static void CheckOtherMods()
        {
            // Matches the known GUID, or any plugin whose metadata name equals "SensitivityFix"
            // ignoring case. Entries without metadata are skipped.
            bool sensitivityFix = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(SensitivityFixGuid)
                || BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Any(i =>
                    i?.Metadata != null && string.Equals(i.Metadata.Name, "SensitivityFix", System.StringComparison.OrdinalIgnoreCase));
            if (!sensitivityFix)
            {
                return;
            }
            // The static flag is set first so that the Rebuild below applies it.
            AimConfig.ForceFrameDependent = true;
            // Rebuilds the snapshot now, so the current frame-dependent setting replaces the live
            // profile without waiting for a config edit.
            Plugin.Cfg.Aim.Rebuild();
            Log.Warn("aim: SensitivityFix is installed and already scales look by frame time; FrameRateIndependent is off for this session.");
        }
    }
}
