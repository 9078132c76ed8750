/*
 * Reaches into InputUtils to list registered mod input sets, read its override priority, find the
 * keybind menu's container, and reload or resync binds. Resolve looks up the non-public members
 * once through AccessTools. Each member that is missing disables its own ReflectionGuard feature
 * key. Later reads and invokes pass through ReflectionGuard with that same key, and a failed read
 * leads to a fallback: a scan of in-memory assets, ids taken from map names, or a false return.
 * Calls into InputUtils' public API (Priority, RemapVisible) use plain try/catch, log a warning
 * once, and return a default. Every entry point that uses the cached members calls Resolve first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using LethalCompanyInputUtils;
using LethalCompanyInputUtils.Api;
using LethalCompanyInputUtils.Components;
using LethalCompanyInputUtils.Config;
using Lc.Common;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace LethalControls.Bindings
{
    // Access to InputUtils. A reflection miss disables only its own feature, never the compile.
    internal static class InputUtilsBridge
    {
        /// <summary>
        /// Used by Version to find InputUtils' entry in the chainloader's plugin table.
        /// </summary>
        internal const string Guid = "com.rune580.LethalCompanyInputUtils";

        // "LethalCompanyOverrides", InputUtils' own file for vanilla overrides.
        internal const string VanillaFileName = "LethalCompanyOverrides";

        // Feature keys for ReflectionGuard (short names, stable across versions)
        private const string RegistryFeature = "InputUtils.Registry";  // LcInputActionApi.InputActions
        private const string IdFeature = "InputUtils.Id";              // LcInputActions.Id
        private const string LoadFeature = "InputUtils.Load";          // LcInputActions.Load()
        private const string ContainerFeature = "InputUtils.Container";// LcInputActionApi.ContainerInstance
        private const string ResyncFeature = "InputUtils.Resync";      // LcInputActionApi.DiscardOverrides
        private const string VanillaLoadFeature = "InputUtils.VanillaLoad"; // VanillaInputActions.Instance/Load

        // Reflection caches (resolved lazily, before any guarded call)
        private static PropertyInfo _inputActions;
        private static PropertyInfo _id;
        private static MethodInfo _load;
        private static FieldInfo _container;
        private static MethodInfo _discard;              // static void DiscardOverrides()
        private static MethodInfo _vanillaInstance;      // VanillaInputActions.Instance getter
        private static MethodInfo _vanillaLoad;          // VanillaInputActions.Load()

        // Resolved once; negative results are remembered so a miss is one warning, then silence.
        private static bool _resolved;

        private static void Resolve()
        {
            if (_resolved)
            {
                return;
            }
            // The flag is set before the lookups, so a lookup that fails partway is not retried.
            // The null checks below then report whichever members are still unresolved.
            _resolved = true;
            ReflectionGuard.Run("InputUtils.Resolve", () =>
            {
                _inputActions = AccessTools.Property(typeof(LcInputActionApi), "InputActions");
                _id = AccessTools.Property(typeof(LcInputActions), "Id");
                _load = AccessTools.Method(typeof(LcInputActions), "Load");
                _container = AccessTools.Field(typeof(LcInputActionApi), "ContainerInstance");
                _discard = AccessTools.Method(typeof(LcInputActionApi), "DiscardOverrides");
                // Resolved from a "Type:member" string, so VanillaInputActions needs no
                // compile-time reference. The property getter is fetched as a method so it can be
                // invoked later.
                _vanillaInstance = AccessTools.Method(
                    "LethalCompanyInputUtils.Data.VanillaInputActions:get_Instance");
                _vanillaLoad = AccessTools.Method(
                    "LethalCompanyInputUtils.Data.VanillaInputActions:Load");
            });
            // Each missing member disables only its own feature key. For example, a missing
            // DiscardOverrides turns off menu resync, while the registry read still works.
            if (_inputActions == null)
            {
                ReflectionGuard.Disable(RegistryFeature, "LcInputActionApi.InputActions not found (InputUtils changed?)");
            }
            if (_id == null)
            {
                ReflectionGuard.Disable(IdFeature, "LcInputActions.Id not found; set ids come from the action map name");
            }
            if (_load == null)
            {
                ReflectionGuard.Disable(LoadFeature, "LcInputActions.Load() not found; binds are reloaded with the public API");
            }
            if (_container == null)
            {
                ReflectionGuard.Disable(ContainerFeature, "LcInputActionApi.ContainerInstance not found; no menu buttons");
            }
            if (_discard == null)
            {
                ReflectionGuard.Disable(ResyncFeature, "LcInputActionApi.DiscardOverrides() not found; the keybind menu may show old binds until restart");
            }
            // Load is invoked on the instance the getter returns, so losing either one disables
            // the vanilla reload.
            if (_vanillaInstance == null || _vanillaLoad == null)
            {
                ReflectionGuard.Disable(VanillaLoadFeature, "VanillaInputActions.Instance/Load() not found; vanilla binds are reloaded with UpdateGameToMatchSettings()");
            }
        }

        // ---------------------------------------------------------------
        // Registry: every InputActionAsset the user can see in the menu
        // ---------------------------------------------------------------

        // InputUtils' registry, read through LcInputActionApi.InputActions.
        internal static List<ModActions> Registry(InputActionAsset vanillaAsset)
        {
            Resolve();
            var result = new List<ModActions>();
            // The property is static, so the target is null. A failed read and a null set both
            // fall through to the asset scan.
            if (ReflectionGuard.TryGet<IEnumerable>(_inputActions, null, out var set, RegistryFeature)
                && set != null)
            {
                foreach (var item in set)
                {
                    // Items that are not LcInputActions are ignored.
                    if (!(item is LcInputActions lc))
                    {
                        continue;
                    }
                    var asset = lc.Asset;
                    if (asset == null)
                    {
                        continue;
                    }
                    var id = IdOf(lc, asset);
                    var plugin = lc.Plugin;
                    // With no plugin, the GUID and version become "" and the display name falls
                    // back to the id.
                    result.Add(new ModActions(id, asset, lc, plugin?.GUID ?? "",
                        plugin?.Name ?? id, plugin?.Version?.ToString() ?? ""));
                }
                // A successful registry read returns here even if it found nothing. The scan below
                // runs only when the read itself fails.
                return result;
            }

            // Fallback: no plugin/version names, only assets found in memory.
            Log.WarnOnce("Controls.RegistryFallback",
                "InputUtils registry unavailable; scanning InputActionAssets (no plugin names, reload via public API).");
            // FindObjectsOfTypeAll also returns assets that no active object references.
            foreach (var candidate in Resources.FindObjectsOfTypeAll<InputActionAsset>())
            {
                if (candidate == null)
                {
                    continue;
                }
                // The vanilla asset is excluded so it is never listed as a mod set.
                if (vanillaAsset != null && candidate == vanillaAsset)
                {
                    continue;
                }
                // Only assets with a single map whose name contains a dot are taken as mod sets.
                var maps = candidate.actionMaps;
                // IndexOf > 0 needs a dot that is not the first character. A map named "a.b" is
                // taken, ".b" is not, and any asset with two maps is skipped.
                if (maps.Count == 1 && maps[0].name.IndexOf('.') > 0)
                {
                    // Scanned sets have no LcInputActions and no GUID or version. The map name
                    // serves as both the id and the display name.
                    result.Add(new ModActions(maps[0].name, candidate, null, "", maps[0].name, ""));
                }
            }
            return result;
        }

        private static string IdOf(LcInputActions lc, InputActionAsset asset)
        {
            // The first map's name is used both for the mismatch warning and as the first fallback
            // id.
            var mapName = asset.actionMaps.Count > 0 ? asset.actionMaps[0].name : "";
            if (ReflectionGuard.TryGet(_id, lc, out string id, IdFeature) && !string.IsNullOrEmpty(id))
            {
                // The warning key includes the id, so each mismatched set is reported once.
                if (mapName.Length > 0 && mapName != id)
                {
                    Log.WarnOnce("Controls.IdMismatch." + id,
                        "InputUtils set " + id + " has map name " + mapName + " (using the Id)");
                }
                return id;
            }
            // Fallback order after the Id: the first map name, then the runtime type's full name,
            // then "unknown".
            return mapName.Length > 0 ? mapName : lc.GetType().FullName ?? "unknown";
        }

        // InputUtils' "BindingOverridePriority" config entry.
        internal static BindingOverridePriority Priority
        {
            get
            {
                try
                {
                    var entry = InputUtilsConfig.bindingOverridePriority;
                    // A null entry gets the same default as a read that throws.
                    return entry != null ? entry.Value : BindingOverridePriority.GlobalThenLocal;
                }
                catch (Exception e)
                {
                    Log.WarnOnce("Controls.Priority",
                        "Could not read InputUtils' override priority (" + e.Message + "); assuming GlobalThenLocal");
                    return BindingOverridePriority.GlobalThenLocal;
                }
            }
        }

        internal static bool RemapVisible()
        {
            try
            {
                return LcInputActionApi.RemapContainerVisible();
            }
            catch (Exception e)
            {
                Log.WarnOnce("Controls.RemapVisible", "RemapContainerVisible() failed (" + e.Message + "); treating the menu as open");
                return true;
            }
        }

        // The stock keybind menu's mod container (hosts our extra buttons)
        internal static RemapContainerController Container()
        {
            Resolve();
            // Null both when the guarded read fails and when InputUtils has not created the
            // container yet.
            return ReflectionGuard.TryGet(_container, null, out RemapContainerController c, ContainerFeature) && c != null
                ? c
                : null;
        }

        internal static string Version
        {
            get
            {
                // Returns "" when InputUtils is not loaded or its entry has no metadata.
                return Chainloader.PluginInfos.TryGetValue(Guid, out var info) && info?.Metadata != null
                    ? info.Metadata.Version.ToString()
                    : "";
            }
        }

        // Reloads vanilla binds through VanillaInputActions.Instance.Load().
        // Returns false when the member is missing.
        internal static bool ReloadVanilla()
        {
            Resolve();
            // The static getter is invoked with a null target. A null instance returns false
            // without attempting Load.
            if (!ReflectionGuard.TryInvoke(_vanillaInstance, null, null, out var instance,
                    VanillaLoadFeature)
                || instance == null)
            {
                return false;
            }
            // The result is whether the invoke succeeded; Load's own return value is discarded.
            return ReflectionGuard.TryInvoke(_vanillaLoad, instance, null, out _, VanillaLoadFeature);
        }

        // Lets the keybind menu drop its cached overrides so it shows the current binds;
        // only done while the keybind menu's container exists.
        internal static bool ResyncMenuCaches()
        {
            Resolve();
            // Resync runs only when the menu container is present; Container also calls Resolve,
            // which returns at once here.
            if (Container() == null)
            {
                return false;
            }
            return ReflectionGuard.TryInvoke(_discard, null, null, out _, ResyncFeature);
        }
    }
}
