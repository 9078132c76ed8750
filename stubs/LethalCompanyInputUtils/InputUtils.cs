// Stand-in for the LethalCompanyInputUtils mod: input action sets built from [InputAction] properties (one map named
// by the set's Id, a keyboard/mouse and a gamepad binding each), the registry of those sets, the keybind menu's
// container inside the game's remap panel, the override-priority setting and glyph sets with blank sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LethalCompanyInputUtils.Api;
using LethalCompanyInputUtils.Components;
using LethalCompanyInputUtils.Config;
using LethalCompanyInputUtils.Glyphs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils
{
    [BepInPlugin("com.rune580.LethalCompanyInputUtils", "LethalCompanyInputUtils", "0.7.7")]
    public class LethalCompanyInputUtilsPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            InputUtilsConfig.bindingOverridePriority = Config.Bind("General", "Binding Override Priority", BindingOverridePriority.GlobalThenLocal,
                "Which binds win when both global and local binds exist.");
            ControllerGlyph.CreateSets();
            new Harmony("com.rune580.LethalCompanyInputUtils").PatchAll(typeof(LethalCompanyInputUtilsPlugin).Assembly);
        }
    }

    /// <summary>The keybind menu: InputUtils puts its container into the game's remap panel when the panel opens.</summary>
    [HarmonyPatch(typeof(KepRemapPanel), "OnEnable")]
    internal static class RemapPanelPatch
    {
        private static void Prefix(KepRemapPanel __instance)
        {
            var existing = __instance.GetComponentInChildren<RemapContainerController>(true);
            if (existing != null) { LcInputActionApi.ContainerInstance = existing; return; }
            var go = new GameObject("InputUtilsRemapContainer", typeof(RectTransform));
            go.transform.SetParent(__instance.transform, false);
            LcInputActionApi.ContainerInstance = go.AddComponent<RemapContainerController>();
        }
    }
}

namespace LethalCompanyInputUtils.Api
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InputActionAttribute : Attribute
    {
        public InputActionAttribute(string kbmPath) { KbmPath = kbmPath; }
        public string KbmPath { get; }
        public string GamepadPath { get; set; }
        public string Name { get; set; }
        public InputActionType ActionType { get; set; } = InputActionType.Button;
    }

    /// <summary>A mod's set of rebindable actions, built from its [InputAction] properties and registered on creation.</summary>
    public abstract class LcInputActions
    {
        private const string KbmUnbound = "<InputUtils-Kbm-Not-Bound>";
        private const string PadUnbound = "<InputUtils-Gamepad-Not-Bound>";

        protected LcInputActions()
        {
            Plugin = GetType().Assembly.GetTypes().Select(t => t.GetCustomAttribute<BepInPlugin>()).FirstOrDefault(p => p != null);
            Id = Plugin?.GUID ?? GetType().FullName;
            Asset = ScriptableObject.CreateInstance<InputActionAsset>();
            Asset.name = Id;
            var map = Asset.AddActionMap(Id);
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attr = property.GetCustomAttribute<InputActionAttribute>();
                if (attr == null) continue;
                var action = map.AddAction(property.Name, attr.ActionType);
                action.AddBinding(attr.KbmPath ?? KbmUnbound, groups: "KeyboardAndMouse", name: attr.Name);
                action.AddBinding(attr.GamepadPath ?? PadUnbound, groups: "Gamepad", name: attr.Name);
                property.SetValue(this, action);
            }
            Load();
            Asset.Enable();
            LcInputActionApi.Register(this);
        }

        public InputActionAsset Asset { get; }
        public BepInPlugin Plugin { get; }
        internal string Id { get; }
        internal string OverridesPath => Path.Combine(Paths.ConfigPath, "controls", Id + ".json");

        /// <summary>Applies the binds saved for this set, replacing any in memory.</summary>
        public void Load()
        {
            Asset.RemoveAllBindingOverrides();
            if (File.Exists(OverridesPath)) Asset.LoadBindingOverridesFromJson(File.ReadAllText(OverridesPath));
        }
    }

    public static class LcInputActionApi
    {
        private static readonly List<LcInputActions> Sets = new List<LcInputActions>();
        internal static RemapContainerController ContainerInstance;
        internal static IReadOnlyCollection<LcInputActions> InputActions => Sets;

        internal static void Register(LcInputActions actions) => Sets.Add(actions);

        public static bool RemapContainerVisible() => ContainerInstance != null && ContainerInstance.gameObject.activeInHierarchy;

        /// <summary>Drops unsaved keybind-menu edits: every set goes back to its saved binds.</summary>
        internal static void DiscardOverrides()
        {
            foreach (var set in Sets) set.Load();
        }
    }
}

namespace LethalCompanyInputUtils.Components
{
    /// <summary>The root of InputUtils' keybind menu.</summary>
    public class RemapContainerController : MonoBehaviour { }
}

namespace LethalCompanyInputUtils.Config
{
    public enum BindingOverridePriority { GlobalThenLocal, LocalThenGlobal, OnlyGlobal, OnlyLocal }

    public static class InputUtilsConfig
    {
        public static ConfigEntry<BindingOverridePriority> bindingOverridePriority;
    }
}

namespace LethalCompanyInputUtils.Data
{
    /// <summary>InputUtils' view of the game's own actions.</summary>
    public class VanillaInputActions
    {
        public static VanillaInputActions Instance { get; } = new VanillaInputActions();

        /// <summary>Reloads the game's binds from its settings.</summary>
        public void Load() => IngamePlayerSettings.Instance?.UpdateGameToMatchSettings();
    }
}

namespace LethalCompanyInputUtils.Glyphs
{
    /// <summary>A set of button sprites for one kind of pad (or the mouse); the sprites here are blank placeholders.</summary>
    public class ControllerGlyph : ScriptableObject
    {
        private static readonly List<ControllerGlyph> Sets = new List<ControllerGlyph>();
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        public string[] validGamepadTypes = Array.Empty<string>();

        public static ControllerGlyph MouseGlyphs { get; private set; }

        public Sprite this[string controlPath] => controlPath != null && _sprites.TryGetValue(controlPath, out var s) ? s : null;

        /// <summary>The set made for the current pad's type, else the first pad set; null with no pad.</summary>
        public static ControllerGlyph GetBestMatching()
        {
            var pad = Gamepad.current;
            if (pad == null) return null;
            return Sets.FirstOrDefault(s => s.validGamepadTypes.Contains(pad.GetType().Name)) ?? Sets.FirstOrDefault();
        }

        internal static void CreateSets()
        {
            string[] cells = { "<Gamepad>/dpad", "<Gamepad>/dpad/up", "<Gamepad>/dpad/down", "<Gamepad>/dpad/left", "<Gamepad>/dpad/right", "<Gamepad>/leftTrigger", "<Gamepad>/rightTrigger" };
            Sets.Add(Create("XboxGlyphs", new[] { "XInputController" }, cells));
            Sets.Add(Create("DualSenseGlyphs", new[] { "DualSenseGamepadHID", "DualShock4GamepadHID" }, cells));
            MouseGlyphs = Create("MouseGlyphs", Array.Empty<string>(), new[] { "<Mouse>/leftButton", "<Mouse>/rightButton", "<Mouse>/middleButton", "<Mouse>/delta", "<Mouse>/scroll/y" });
        }

        private static ControllerGlyph Create(string name, string[] padTypes, string[] paths)
        {
            var set = CreateInstance<ControllerGlyph>();
            set.name = name;
            set.validGamepadTypes = padTypes;
            foreach (var path in paths)
                set._sprites[path] = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            return set;
        }
    }
}
