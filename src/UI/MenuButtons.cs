using System;
using LethalCompanyInputUtils.Components;
using LethalControls.Bindings;
using Lc.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LethalControls.UI
{
    /// <summary>
    /// Adds "Controller layout" to InputUtils' own keybind menu, inside its
    /// <see cref="RemapContainerController"/> (the menu's root object), anchored to the menu's right edge so
    /// it is clear of its contents and neighbours. It opens the same overlay the hotkey does.
    /// </summary>
    internal static class MenuButtons
    {
        internal const string HolderName = "LethalControlsButtons";

        internal static void Inject(KepRemapPanel panel)
        {
            if (!Plugin.Cfg.InjectButtons.Value) return;

            RemapContainerController container = InputUtilsBridge.Container();
            if (container == null)
            {
                Log.WarnOnce("Controls.NoContainer", "InputUtils' keybind container is not available; no menu buttons (hotkeys still work).");
                return;
            }

            Transform root = container.transform;
            // The button is added once per menu instance. Re-entering the same menu finds the
            // holder and adds nothing.
            if (root.Find(HolderName) != null) return; // once per menu instance

            // A plain RectTransform parented directly under the container, placed just outside its top-right corner.
            RectTransform holder = UiFactory.Rect(root, HolderName);
            holder.anchorMin = holder.anchorMax = new Vector2(1, 1);
            // A top-left pivot at the container's top-right anchor, offset 15 to the right, puts
            // the holder just outside the menu's edge.
            holder.pivot = new Vector2(0, 1);
            holder.anchoredPosition = new Vector2(15, 0);
            holder.sizeDelta = new Vector2(210, 72);

            // If no "Back" child exists, Make builds a plain button instead.
            Transform template = panel.transform.Find("Back"); // the vanilla "< Back" button, to clone
            RectTransform first = Make(holder, template, "> Controller layout", () => OverlayHost.Open(OverlayKind.Layout));

            Place(first, 0);
            Log.Debug("Injected menu buttons (" + (template != null ? "cloned vanilla Back" : "code-built") + ")");
        }

        /// <summary>Creates a clickable row. Prefer cloning the game's own "&lt; Back" button so it looks (and
        /// navigates) native; fall back to a built button if the clone is unusable.</summary>
        private static RectTransform Make(RectTransform holder, Transform template, string label, Action onClick)
        {
            if (template != null)
            {
                GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, holder, false);
                clone.name = "LC_" + label.TrimStart('>', ' ').Replace(' ', '_');
                foreach (SettingsOption opt in clone.GetComponentsInChildren<SettingsOption>(true))
                    UnityEngine.Object.DestroyImmediate(opt); // don't drive SFX / index-bound state
                Button btn = clone.GetComponent<Button>();
                if (btn != null)
                {
                    // Replacing the whole event drops the listeners copied from Back, so the clone
                    // no longer navigates back.
                    btn.onClick = new Button.ButtonClickedEvent();
                    // Exceptions from opening the overlay are caught here so they cannot break the
                    // game's menu.
                    btn.onClick.AddListener(() => { ReflectionGuard.Run("Controls.MenuButton", onClick); });
                    TMPro.TextMeshProUGUI text = clone.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
                    if (text != null) text.text = label;
                    clone.SetActive(true);
                    return (RectTransform)clone.transform;
                }
                // A clone without a Button cannot be clicked, so the code falls through to the
                // built button.
                UnityEngine.Object.Destroy(clone); // unusable clone: discard
            }

            Button fb = UiFactory.Button(holder, label.TrimStart('>', ' '), onClick, new Vector2(210, 30));
            TMPro.TextMeshProUGUI t = fb.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (t != null) t.fontSize = 18;
            return (RectTransform)fb.transform;
        }

        private static void Place(RectTransform rt, float y)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(0, y);
            rt.sizeDelta = new Vector2(210, 30);
        }
    }
}
