using System;
using System.Collections.Generic;
using Lc.Common;
using LethalControls.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LethalControls.UI;

/// <summary>Small UI helpers shared by the LethalControls panels.</summary>
internal static class UiKit
{
    /// <summary>
    /// Alpha 0.72 dims the scene behind a panel without hiding it.
    /// </summary>
    internal static readonly Color BackdropColor = new Color(0f, 0f, 0f, 0.72f);
    internal static readonly Color Conflict = new Color(1f, 0.3f, 0.3f);
    internal static readonly Color Possible = new Color(1f, 0.84f, 0.12f);
    internal static readonly Color Warning = new Color(1f, 0.8f, 0.3f);
    internal static readonly Color Muted = new Color(0.62f, 0.55f, 0.48f);
    internal static readonly Color Good = new Color(0.55f, 0.9f, 0.55f);

    /// <summary>Context colors (design: amber OnFoot, blue Cruiser, violet Spectating,
    /// green BuildMode, yellow Terminal, pink Emotes).</summary>
    private static readonly Dictionary<string, Color> ContextColors = new()
    {
        [ContextIds.OnFoot] = new Color(1f, 0.69f, 0.3f),
        [ContextIds.Cruiser] = new Color(0.3f, 0.72f, 1f),
        [ContextIds.Spectating] = new Color(0.7f, 0.55f, 1f),
        [ContextIds.BuildMode] = new Color(0.49f, 0.89f, 0.55f),
        [ContextIds.Terminal] = new Color(0.91f, 0.89f, 0.42f),
        [ContextIds.Emotes] = new Color(1f, 0.55f, 0.78f),
    };

    /// <summary>
    /// Unknown context names fall back to white, so a new context still draws without an entry
    /// here.
    /// </summary>
    internal static Color ContextColor(string context)
        => ContextColors.TryGetValue(context, out var c) ? c : Color.white;

    /// <summary>Six-digit hex of the color without alpha (no leading '#'), for rich-text color tags.</summary>
    internal static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);

    /// <summary>Escapes '&lt;' for TMP (rich text treats &lt;key&gt; tags as tags).</summary>
    internal static string Esc(string s) => s.Replace("<", "<\u200b");

    /// <summary>Full-screen translucent backdrop under an open panel.</summary>
    internal static RectTransform Backdrop(Transform parent, string name)
    {
        // The zero inset makes the backdrop cover the whole parent.
        var rt = UiFactory.Fill(UiFactory.Rect(parent, name), 0f);
        var img = rt.gameObject.AddComponent<Image>();
        img.sprite = TexGen.White();
        img.color = BackdropColor;
        // Raycast target on, so clicks on the backdrop stop here and never reach the UI behind the
        // panel.
        img.raycastTarget = true;
        return rt;
    }

    internal static Image Image(Transform parent, string name, Sprite sprite, Color color, bool raycast = false)
    {
        var img = UiFactory.Rect(parent, name).gameObject.AddComponent<Image>();
        // A null sprite falls back to the plain white texture, so the color alone decides the
        // look.
        img.sprite = sprite != null ? sprite : TexGen.White();
        img.color = color;
        img.raycastTarget = raycast;
        // Aspect is kept only for real sprites; the white fallback stretches to fill the rect.
        img.preserveAspect = sprite != null;
        return img;
    }

    /// <summary>Anchors to the top-left corner of the parent and places the rect there at
    /// cx/cy (pixels, y down).</summary>
    internal static RectTransform PlaceTL(RectTransform rt, float cx, float cy, float w, float h)
    {
        // Anchors at the parent's top-left, and the y passed in is negated below, so callers work
        // in y-down pixels.
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(cx, -cy);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>Straight line between two points on a rect with matching coordinates.
    /// Pivot sits in the image's center, so the rotation doesn't move the segment's middle.</summary>
    internal static Image Line(RectTransform parent, Vector2 from, Vector2 to, float thickness, Color color)
    {
        var img = Image(parent, "Line", null, color);
        // dy is negated because the inputs are y-down while the rotation works in Unity's y-up
        // space. From (0,0) to (10,10) gives dx 10 and dy -10, an angle of -45 degrees.
        float dx = to.x - from.x, dy = -(to.y - from.y);
        float len = Mathf.Sqrt(dx * dx + dy * dy);
        // The midpoint is the center because the pivot is 0.5/0.5, so a rect of the full length
        // rotated about it lands on both ends.
        PlaceTL(img.rectTransform, (from.x + to.x) / 2f, (from.y + to.y) / 2f, len, thickness);
        img.rectTransform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dy, dx) * Mathf.Rad2Deg);
        return img;
    }

    /// <summary>Rich-text label. Nullable color so callers can
    /// pass the optional color properties straight through.</summary>
    internal static TextMeshProUGUI Label(Transform parent, string text, float size,
        Color? color = null, TextAlignmentOptions align = TextAlignmentOptions.TopLeft, string name = "Label")
    {
        var tmp = UiFactory.Text(parent, text, size, align, color, name);
        tmp.richText = true;
        return tmp;
    }

    /// <summary>A themed button whose label shows a shared current value, cycled
    /// on click.</summary>
    internal static Button CycleButton(Transform parent, Func<string> label, Action onClick,
        Vector2 size, string name)
    {
        // The click lambda captures this variable, which is set only after the button exists.
        TextMeshProUGUI text = null;
        var button = UiFactory.Button(parent, label(), () =>
        {
            onClick();
            // This guards against a click arriving before the label is found, or a button with no
            // text child.
            if (text != null)
            {
                text.text = label();
            }
        }, size, name);
        // The true argument finds the label even on an inactive child.
        text = button.GetComponentInChildren<TextMeshProUGUI>(true);
        return button;
    }

    /// <summary>In-place label refresh for cycle buttons.</summary>
    internal static void SetLabel(Button button, string label)
    {
        var tmp = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmp != null)
        {
            tmp.text = label;
        }
    }

    /// <summary>Explicit (non-automatic) navigation for the keyboard/controller.</summary>
    internal static void Nav(Selectable s, Selectable up = null, Selectable down = null,
        Selectable left = null, Selectable right = null)
    {
        if (s == null)
        {
            return;
        }

        var nav = s.navigation;
        // Explicit mode stops Unity's automatic neighbor search. Directions left null keep their
        // earlier target instead of being cleared.
        nav.mode = Navigation.Mode.Explicit;
        if (up != null)
        {
            nav.selectOnUp = up;
        }

        if (down != null)
        {
            nav.selectOnDown = down;
        }

        if (left != null)
        {
            nav.selectOnLeft = left;
        }

        if (right != null)
        {
            nav.selectOnRight = right;
        }

        // Navigation is a struct, so the edited copy has to be written back to take effect.
        s.navigation = nav;
    }

    /// <summary>Makes the row a keyboard/controller-navigable button: a faint normal
    /// color, the theme's highlight and pressed colors, tint multiplier 1, and scrolling
    /// into view when it gets selected.</summary>
    internal static Selectable SelectableRow(RectTransform row, ScrollRect scroll)
    {
        var img = row.gameObject.GetComponent<Image>();
        if (img == null)
        {
            img = row.gameObject.AddComponent<Image>();
            img.sprite = TexGen.RoundedRect(UiFactory.Theme.CornerRadius);
            img.type = UnityEngine.UI.Image.Type.Sliced;
        }

        // White base color, so the ColorBlock tints below decide the visible color alone.
        img.color = Color.white;
        var button = row.gameObject.AddComponent<Button>();
        button.targetGraphic = img;
        var colors = ColorBlock.defaultColorBlock;
        // An almost transparent normal state keeps rows faint until they are highlighted or
        // selected.
        colors.normalColor = new Color(1f, 1f, 1f, 0.03f);
        colors.highlightedColor = UiFactory.Theme.ButtonHighlight;
        colors.selectedColor = UiFactory.Theme.ButtonHighlight;
        colors.pressedColor = UiFactory.Theme.ButtonPressed;
        // A multiplier of 1 keeps the theme colors exact instead of brightening them.
        colors.colorMultiplier = 1f;
        button.colors = colors;
        // Each row scrolls itself into view when it is selected.
        row.gameObject.AddComponent<SelectScroll>().Scroll = scroll;
        return button;
    }
}

/// <summary>Scrolls its ScrollRect so the selected row stays visible while
/// controller-navigating a list.</summary>
internal sealed class SelectScroll : MonoBehaviour, ISelectHandler
{
    internal ScrollRect Scroll;

    public void OnSelect(BaseEventData eventData)
    {
        if (Scroll != null)
        {
            // A null Scroll makes selection a no-op, for rows outside any scroll view.
            UiFactory.ScrollIntoView(Scroll, (RectTransform)transform);
        }
    }
}
