/*
 * BepInEx entry point. Awake loads the config, registers the layout hotkey, installs the Harmony
 * patches and creates a persistent hidden object that carries the overlay, vehicle and favorites
 * components. Each of these steps has its own try block, so a failure is logged and the later
 * steps still run. Patch classes are found by their HarmonyPatch attribute and applied one at a
 * time, except the classes in FeaturePatchClasses. AimFeature and FavoritesFeature are installed
 * after the patch loop.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Lc.Common;
using LethalControls.Aim;
using LethalControls.Bindings;
using LethalControls.Core;
using LethalControls.Favorites;
using LethalControls.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalControls;
[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency(InputUtilsBridge.Guid)]
public class Plugin : BaseUnityPlugin
{
	internal static PluginConfig Cfg { get; private set; } = null!;

	internal static ControlsActions? Actions { get; private set; }

	// Patch classes installed by their own feature instead of ApplyPatches.
	private static readonly System.Collections.Generic.HashSet<Type> FeaturePatchClasses =
		new() { typeof(LookInputPatch), typeof(TerminalPatches) };
	private Harmony? _harmony;

	private void Awake()
	{
		LogBepInEx.Init(Logger);
		Cfg = new PluginConfig(Config);
		Log.DebugEnabled = Cfg.DebugLogging.Value;
		// Keeps the log level in step with later edits of the entry, not just its value at
		// startup.
		Cfg.DebugLogging.SettingChanged += (_, _) => Log.DebugEnabled = Cfg.DebugLogging.Value;

		try
		{
			Actions = new ControlsActions();
			// If ControlsActions throws, Actions stays null and no hotkey handler is attached.
			Actions.OpenLayout.performed += OnOpenLayout;
		}
		catch (Exception e)
		{
			Log.Error("Could not register hotkeys with InputUtils (the menu buttons still work): " + e);
		}

		ApplyPatches();

		try
		{
			var runtime = new GameObject("LethalControls.Runtime");
			// Kept across scene loads and hidden from the hierarchy, so the three components below
			// live for the whole session.
			DontDestroyOnLoad(runtime);
			runtime.hideFlags = HideFlags.HideAndDontSave;
			runtime.AddComponent<OverlayHost>();
			runtime.AddComponent<VehicleWatcher>();
			runtime.AddComponent<FavoritesRadial>();
		}
		catch (Exception e)
		{
			Log.Error("Could not create the overlay host: " + e);
		}

		Log.Info(MyPluginInfo.PLUGIN_NAME + " " + MyPluginInfo.PLUGIN_VERSION + " loaded (" + CoreInfo.Describe() + ")");
	}

	/// <summary>Applies each patch class independently: one incompatibility degrades that
	/// feature instead of aborting all patches.</summary>
	private void ApplyPatches()
	{
		try { _harmony = new Harmony(MyPluginInfo.PLUGIN_GUID); }
		catch (Exception e)
		{
			Log.Error("Harmony is unavailable; menu buttons and overlay hooks are disabled: " + e);
			// Returning here also skips the AimFeature and FavoritesFeature installs at the end of
			// the method.
			return;
		}

		var applied = 0;
		foreach (var type in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
		{
			// Only classes that carry HarmonyPatch themselves (inherit is false) count as patch
			// classes; null entries in the type list are skipped.
			if (type == null || type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0)
				continue;
			if (FeaturePatchClasses.Contains(type)) continue; // owned by its feature
			try
			{
				_harmony.CreateClassProcessor(type).Patch();
				applied++;
			}
			catch (Exception e)
			{
				Log.Error("Could not apply " + type.Name + " (" + PatchFeature(type.Name)
					+ " disabled; everything else still works): " + e);
			}
		}
		Log.Debug("Applied " + applied + " patch classes");
		AimFeature.Install(Cfg.Aim);
		FavoritesFeature.Install(Cfg.Terminal);
	}

	/// <summary>
	/// Used only for the error message; an unknown class name falls back to a generic phrase.
	/// </summary>
	private static string PatchFeature(string patchClass) => patchClass switch
	{
		"RemapPanelPatch" => "keybind-menu buttons",
		"QuickMenuPatches" => "closing our pages with the pause menu",
		"StartOfRoundPatches" => "cleanup when leaving a lobby",
		"PlayerControllerPatches" => "Escape/Start closing our page in a lobby",
		_ => "that patch"
	};

	private static void OnOpenLayout(InputAction.CallbackContext ctx)
		=> ReflectionGuard.Run("Controls.Hotkey.Layout", () =>
		{
			// Only the performed phase toggles the layout overlay; the toggle runs inside
			// ReflectionGuard.Run under the given label.
			if (ctx.performed) OverlayHost.ToggleFromHotkey(OverlayKind.Layout);
		});
}
