// UiFactory.cs
//
// Small UGUI builder used by every screen: panels, texts, buttons, rows,
// and anchor/size helpers. Replacing it with a different library means
// changing this one file.

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Lc.Common
{
    /// <summary>
    /// Builds UI elements from procedural sprites (see TexGen), laid out
    /// against the 1920x1080 reference resolution.
    /// </summary>
    internal static class UiFactory
    {
        /// <summary>
        /// The mod's palette. Every screen reads from this one class, so
        /// re-skinning changes only it.
        /// </summary>
        internal static class Theme
        {
            // Near-black panel, thin orange border, polished-orange text,
            // deep-orange button hover.
            internal static Color PanelBg = new Color(0.05f, 0.05f, 0.06f, 0.92f);
            internal static Color PanelBorder = new Color(1.00f, 0.45f, 0.10f, 0.90f);
            internal static Color Text = new Color(0.98f, 0.62f, 0.25f, 1.00f);
            internal static Color TextDim = new Color(0.75f, 0.60f, 0.45f, 1.00f);
            internal static Color ButtonBg = new Color(0.16f, 0.09f, 0.05f, 0.95f);
            internal static Color ButtonHighlight = new Color(0.45f, 0.22f, 0.07f, 1.00f);
            internal static Color ButtonPressed = new Color(0.70f, 0.33f, 0.08f, 1.00f);
            internal static Color ButtonDisabled = new Color(0.12f, 0.12f, 0.12f, 0.70f);
            internal static Color Danger = new Color(0.90f, 0.18f, 0.15f, 1.00f);
            internal static Color BackdropColor = new Color(0f, 0f, 0f, 0.72f);
            internal static int CornerRadius = 10;
            internal static float FontSize = 26f;
        }

        internal static readonly Vector2 ReferenceResolution = new Vector2(1920, 1080);

        /// <summary>
        /// Creates a full-screen, root-parented Canvas. DontDestroyOnLoad is
        /// opt-in.
        /// </summary>
        internal static Canvas Canvas(string name, int sortingOrder, bool dontDestroyOnLoad = false)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = 5; // UI
            if (dontDestroyOnLoad)
            {
                Object.DontDestroyOnLoad(go);
            }
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            canvas.pixelPerfect = false;

            // ScaleWithScreenSize at the 1920x1080 reference resolution: every
            // pixel coordinate in the menus is authored against that
            // resolution and scaled to the actual screen size.
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = ReferenceResolution;
            // Width and height weigh equally in the scale factor.
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        /// <summary>Empty RectTransform under <paramref name="parent"/>.</summary>
        internal static RectTransform Rect(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = 5;
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>Stretches <paramref name="rt"/> to fill its parent.</summary>
        internal static RectTransform Fill(RectTransform rt, float padding = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = new Vector2(padding, padding);
            // Negative max offset insets the right and top edges by the same padding; a padding of
            // 6 leaves a 6 px margin on every side.
            rt.offsetMax = new Vector2(-padding, -padding);
            return rt;
        }

        /// <summary>
        /// Anchor-relative placement (offset from the anchor point, not from
        /// screen top-left).
        /// </summary>
        internal static RectTransform Place(
            RectTransform rt,
            Vector2 anchor,
            Vector2 offset,
            Vector2 size,
            Vector2? pivot = null)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            // With no explicit pivot the pivot equals the anchor, so an offset of zero sits the
            // rect flush against that anchor point, e.g. anchor (1,0) puts the bottom-right corner
            // on the parent's bottom-right.
            rt.pivot = pivot ?? anchor;
            rt.anchoredPosition = offset;
            rt.sizeDelta = size;
            return rt;
        }

        /// <summary>Screen-from-top-left placement for the fixed pixel menus.</summary>
        internal static RectTransform PlaceTL(RectTransform rt, float cx, float cy, float w, float h)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Y is negated because anchoredPosition grows upward while these menus are authored
            // with y growing down; cy = 100 lands 100 px below the parent's top edge.
            rt.anchoredPosition = new Vector2(cx, -cy);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>
        /// Attaches a LayoutElement sizing hint - the layout-system replacement
        /// for a fixed sizeDelta that a vertical/horizontal group overrides.
        /// </summary>
        internal static LayoutElement Size(Component c, float width = -1, float height = -1, float flexibleWidth = -1)
        {
            var le = c.GetComponent<LayoutElement>();
            if (le == null)
            {
                le = c.gameObject.AddComponent<LayoutElement>();
            }
            le.preferredWidth = width;
            le.preferredHeight = height;
            // Min height is set along with preferred height so a layout group cannot squeeze the
            // row below it; -1 leaves both unset.
            le.minHeight = height;
            le.flexibleWidth = flexibleWidth;
            return le;
        }

        /// <summary>Vertical layout group.</summary>
        internal static VerticalLayoutGroup Vertical(Component c, float spacing = 8f, int padding = 12)
        {
            var group = c.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = spacing;
            group.padding = new RectOffset(padding, padding, padding, padding);
            group.childAlignment = TextAnchor.UpperLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;
            return group;
        }

        /// <summary>Horizontal layout group.</summary>
        internal static HorizontalLayoutGroup Horizontal(Component c, float spacing = 8f, int padding = 0)
        {
            var group = c.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = spacing;
            group.padding = new RectOffset(padding, padding, padding, padding);
            group.childAlignment = TextAnchor.MiddleLeft;
            group.childControlWidth = true;
            group.childControlHeight = true;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;
            return group;
        }

        /// <summary>
        /// A solid rounded panel filling its parent, plus an optional thin
        /// border.
        /// </summary>
        internal static Image Panel(Transform parent, string name, Color? color = null, bool border = true)
        {
            RectTransform rt = Fill(Rect(parent, name));
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = TexGen.RoundedRect(Theme.CornerRadius);
            // Sliced keeps the rounded corners at their pixel size however the panel is stretched;
            // this relies on the sprite carrying slice borders.
            img.type = Image.Type.Sliced;
            img.color = color ?? Theme.PanelBg;
            img.raycastTarget = true; // Swallow stray clicks so they don't reach the game behind.

            if (border)
            {
                RectTransform borderRt = Fill(Rect(rt, "Border"));
                Image borderImg = borderRt.gameObject.AddComponent<Image>();
                borderImg.sprite = TexGen.Outline(Theme.CornerRadius);
                borderImg.type = Image.Type.Sliced;
                borderImg.color = Theme.PanelBorder;
                borderImg.raycastTarget = false;
            }

            return img;
        }

        /// <summary>
        /// TMP text. Always coloured at the source - TMP defaults to black,
        /// which vanishes on the dark panel. Word wrap, with an ellipsis where
        /// the text still overflows.
        /// </summary>
        internal static TextMeshProUGUI Text(
            Transform parent,
            string text,
            float size = 0f,
            TextAlignmentOptions align = TextAlignmentOptions.Left,
            Color? color = null,
            string name = "Text")
        {
            RectTransform rt = Rect(parent, name);
            TextMeshProUGUI tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
            // Use the shared font when one is available.
            var canonicalFont = FontProvider.Get();
            if (canonicalFont != null)
            {
                tmp.font = canonicalFont;
            }
            tmp.text = text;
            tmp.fontSize = size > 0 ? size : Theme.FontSize;
            tmp.alignment = align;
            tmp.color = color ?? Theme.Text;
            tmp.enableWordWrapping = true;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.raycastTarget = false;
            return tmp;
        }

        /// <summary>
        /// A rounded button with a centred caption. Without an explicit size
        /// it takes a default 260x52 rect; with one, a LayoutElement also pins
        /// that size for layout groups.
        /// </summary>
        internal static Button Button(
            Transform parent,
            string label,
            System.Action onClick,
            Vector2? size = null,
            string name = null)
        {
            RectTransform rt = Rect(parent, name ?? "Button_" + label);
            rt.sizeDelta = size ?? new Vector2(260f, 52f);

            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = TexGen.RoundedRect(Theme.CornerRadius);
            img.type = Image.Type.Sliced;
            // White so the Button's ColorBlock tint is the only colour shown; any other colour
            // here would be multiplied into every state.
            img.color = Color.white;

            Button button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = img;
            button.colors = Colors();
            button.onClick.AddListener(Guarded("Button " + label, onClick));

            TextMeshProUGUI caption = Text(rt, label, 0f, TextAlignmentOptions.Center, null, "Label");
            Fill(caption.rectTransform, 6f);

            if (size.HasValue)
            {
                // Layout groups ignore sizeDelta, so without this hint a group would resize the
                // button.
                Size(button, size.Value.x, size.Value.y);
            }
            return button;
        }

        /// <summary>
        /// A button whose caption is re-read from <paramref name="label"/>
        /// after every click (for cycling through a set of values).
        /// </summary>
        internal static Button CycleButton(
            Transform parent,
            System.Func<string> label,
            System.Action onClick,
            Vector2? size = null,
            string name = null)
        {
            // Captured by the click closure before it is assigned; the null check covers a click
            // arriving before the assignment below.
            TextMeshProUGUI caption = null;
            Button button = Button(parent, label(), () =>
            {
                // The action runs first, so the caption re-read below reflects the new value.
                onClick();
                if (caption != null)
                {
                    caption.text = label();
                }
            }, size, name);
            // The caption child is created inside Button, so it can only be looked up after Button
            // returns.
            caption = button.GetComponentInChildren<TextMeshProUGUI>(true);
            return button;
        }

        /// <summary>Replaces a button's caption text.</summary>
        internal static void SetLabel(Button button, string label)
        {
            TextMeshProUGUI caption = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (caption != null)
            {
                caption.text = label;
            }
        }

        /// <summary>
        /// An image; without a sprite it is a plain white rect tinted by
        /// <paramref name="color"/>, with one it keeps the sprite's aspect.
        /// </summary>
        internal static Image Picture(Transform parent, string name, Sprite sprite, Color color, bool raycast = false)
        {
            Image img = Rect(parent, name).gameObject.AddComponent<Image>();
            img.sprite = sprite != null ? sprite : TexGen.White();
            img.color = color;
            img.raycastTarget = raycast;
            // Aspect is kept only for real sprites; the white fallback must stretch to whatever
            // rect it is given.
            img.preserveAspect = sprite != null;
            return img;
        }

        /// <summary>
        /// A straight line between two screen-from-top-left points, drawn as
        /// a rotated thin rect.
        /// </summary>
        internal static Image Line(RectTransform parent, Vector2 from, Vector2 to, float thickness, Color color)
        {
            Image img = Picture(parent, "Line", null, color);
            UiMath.Line(from.x, from.y, to.x, to.y, out var centreX, out var centreY, out var length, out var angleDeg);
            PlaceTL(img.rectTransform, centreX, centreY, length, thickness);
            // Rotation is about the pivot, which PlaceTL sets to the centre, so the rotated rect
            // still spans from one point to the other.
            img.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angleDeg);
            return img;
        }

        /// <summary>
        /// A full-parent dimming layer that also swallows clicks meant for
        /// whatever lies behind it.
        /// </summary>
        internal static RectTransform Backdrop(Transform parent, string name = "Backdrop", Color? color = null)
        {
            RectTransform rt = Fill(Rect(parent, name));
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = TexGen.White();
            img.color = color ?? Theme.BackdropColor;
            img.raycastTarget = true;
            return rt;
        }

        /// <summary>
        /// Toggle row: rounded panel, a check box on the left and the caption
        /// beside it.
        /// </summary>
        internal static Toggle Toggle(Transform parent, string label, bool value, System.Action<bool> onChanged, float height = 44f)
        {
            RectTransform rt = Rect(parent, "Toggle_" + label);
            rt.sizeDelta = new Vector2(400f, height);
            Size(rt, -1, height, 1f);
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = TexGen.RoundedRect(Theme.CornerRadius);
            img.type = Image.Type.Sliced;
            img.color = Color.white;

            // The box is inset 6 px top and bottom (height - 12) and 8 px from the left; at the
            // default height of 44 it is a 32x32 square.
            RectTransform boxRt = Place(Rect(rt, "Box"), new Vector2(0f, .5f), new Vector2(8f, 0f), new Vector2(height - 12f, height - 12f));
            Image boxImg = boxRt.gameObject.AddComponent<Image>();
            boxImg.sprite = TexGen.Outline(6);
            boxImg.type = Image.Type.Sliced;
            boxImg.color = Theme.Text;
            boxImg.raycastTarget = false;
            RectTransform checkRt = Fill(Rect(boxRt, "Check"), 6f);
            Image checkImg = checkRt.gameObject.AddComponent<Image>();
            checkImg.sprite = TexGen.RoundedRect(4);
            checkImg.type = Image.Type.Sliced;
            checkImg.color = Theme.Text;
            checkImg.raycastTarget = false;

            TextMeshProUGUI caption = Text(rt, label, 0f, TextAlignmentOptions.Left, null, "Label");
            caption.rectTransform.anchorMin = new Vector2(0f, 0f);
            caption.rectTransform.anchorMax = new Vector2(1f, 1f);
            // The caption starts just past the box: 8 px inset + (height - 12) box width + 8 px
            // gap = height + 4.
            caption.rectTransform.offsetMin = new Vector2(height + 4f, 0f);
            caption.rectTransform.offsetMax = new Vector2(-8f, 0f);

            Toggle t = rt.gameObject.AddComponent<Toggle>();
            t.targetGraphic = img;
            t.graphic = checkImg;
            // A transparent normal colour leaves the row background invisible until it is hovered
            // or selected.
            t.colors = Colors(transparentNormal: true);
            // isOn is set before the listener is attached, so the initial value does not fire
            // onChanged.
            t.isOn = value;
            t.onValueChanged.AddListener(Guarded("Toggle " + label, onChanged));
            return t;
        }

        /// <summary>
        /// Vertical list wrapped in a ScrollRect (no scrollbar - gamepad
        /// drives it). Returns the ScrollRect; the content transform to
        /// populate comes back through <paramref name="content"/>.
        /// </summary>
        internal static ScrollRect ScrollList(Transform parent, string name, out RectTransform content, float spacing = 6f)
        {
            RectTransform rt = Fill(Rect(parent, name));
            ScrollRect scroll = rt.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 30f;

            RectTransform viewport = Fill(Rect(rt, "Viewport"));
            viewport.gameObject.AddComponent<RectMask2D>();
            Image viewportImg = viewport.gameObject.AddComponent<Image>();
            // The viewport needs a Graphic, even a fully transparent one, to receive the scroll
            // and drag events.
            viewportImg.color = new Color(0, 0, 0, 0);

            content = Rect(viewport, "Content");
            // Pin the anchors to the viewport TOP so the vertical layout grows
            // down into view and the scroll range is measured properly.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
            VerticalLayoutGroup group = Vertical(content, spacing, 4);
            // Center items across the content.
            group.childAlignment = TextAnchor.UpperCenter;

            ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            scroll.viewport = viewport;
            scroll.content = content;
            return scroll;
        }

        /// <summary>
        /// Scroll a selected item into view (gamepad navigation calls this so
        /// the ScrollRect follows the cursor - ScrollRect does not scroll to
        /// the selection by itself). The item's position is taken relative to
        /// the content via InverseTransformPoint.
        /// </summary>
        internal static void ScrollIntoView(ScrollRect scroll, RectTransform item)
        {
            ReflectionGuard.Run("UiFactory.ScrollIntoView", () =>
            {
                RectTransform content = scroll.content;
                RectTransform viewport = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
                if (content == null) return;

                // Layout is rebuilt first so the content height and item positions read below are
                // current.
                UnityEngine.Canvas.ForceUpdateCanvases();
                float contentHeight = content.rect.height;
                float viewportHeight = viewport.rect.height;
                if (contentHeight <= viewportHeight) return; // nothing to scroll

                // Item's top/bottom relative to the content's own origin. The
                // content is scrolled via anchoredPosition.y, so this value is
                // independent of the anchored offset itself.
                float itemTop = -(content.InverseTransformPoint(item.position).y + item.rect.height * (1f - item.pivot.y));
                float itemBottom = itemTop + item.rect.height;

                float anchoredY = content.anchoredPosition.y;
                if (itemTop < anchoredY)
                {
                    anchoredY = itemTop; // scrolled above the visible window -> bring its top edge in
                }
                else if (itemBottom > anchoredY + viewportHeight)
                {
                    anchoredY = itemBottom - viewportHeight; // below it -> bring its bottom edge in
                }
                // The clamp keeps the content from scrolling past either end; e.g. with content
                // 900 and viewport 600, the offset stays within 0..300.
                anchoredY = Mathf.Clamp(anchoredY, 0f, contentHeight - viewportHeight);

                content.anchoredPosition = new Vector2(content.anchoredPosition.x, anchoredY);
            });
        }

        /// <summary>Wire explicit neighbours on a flat column of selectables.</summary>
        internal static void LinkVertical(System.Collections.Generic.IList<Selectable> items, bool wrap = true, Selectable left = null, Selectable right = null)
        {
            Link(items, wrap, true, left, right);
        }

        /// <summary>Wire explicit neighbours on a flat row of selectables.</summary>
        internal static void LinkHorizontal(System.Collections.Generic.IList<Selectable> items, bool wrap = false, Selectable up = null, Selectable down = null)
        {
            Link(items, wrap, false, up, down);
        }

        /// <summary>Put keyboard/gamepad focus on <paramref name="target"/>.</summary>
        internal static void Select(Selectable target)
        {
            ReflectionGuard.Run("UiFactory.Select", () =>
            {
                EventSystem es = EventSystem.current;
                if (es == null || target == null || !target.gameObject.activeInHierarchy)
                {
                    return;
                }
                // Clearing first makes the later select fire fresh select events even when the
                // target is already selected.
                es.SetSelectedGameObject(null);
                es.SetSelectedGameObject(target.gameObject);
            });
        }

        /// <summary>
        /// Destroy a built component's GameObject - the one-liner replacing
        /// the repeated `if (root != null) Object.Destroy(root.gameObject)`
        /// in every cleanup path.
        /// </summary>
        internal static void Destroy(Component root)
        {
            if (root != null)
            {
                UnityEngine.Object.Destroy(root.gameObject);
            }
        }

        private static void Link(System.Collections.Generic.IList<Selectable> items, bool wrap, bool vertical, Selectable sideA, Selectable sideB)
        {
            var list = new System.Collections.Generic.List<Selectable>();
            foreach (Selectable s in items)
            {
                // Hidden or non-interactable items are skipped, so navigation jumps over them
                // instead of stranding focus on a dead control.
                if (s != null && s.gameObject.activeInHierarchy && s.IsInteractable())
                {
                    list.Add(s);
                }
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Wrapping needs at least two items; a lone item would otherwise point to itself.
                Selectable prev = i > 0 ? list[i - 1] : (wrap && list.Count > 1 ? list[list.Count - 1] : null);
                Selectable next = i < list.Count - 1 ? list[i + 1] : (wrap && list.Count > 1 ? list[0] : null);
                // Explicit mode replaces Unity's automatic spatial navigation for these items.
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                if (vertical)
                {
                    nav.selectOnUp = prev;
                    nav.selectOnDown = next;
                    nav.selectOnLeft = sideA;
                    nav.selectOnRight = sideB;
                }
                else
                {
                    nav.selectOnLeft = prev;
                    nav.selectOnRight = next;
                    nav.selectOnUp = sideA;
                    nav.selectOnDown = sideB;
                }
                list[i].navigation = nav;
            }
        }

        private static ColorBlock Colors(bool transparentNormal = false)
        {
            ColorBlock cb = ColorBlock.defaultColorBlock;
            cb.normalColor = transparentNormal ? new Color(0, 0, 0, 0) : Theme.ButtonBg;
            cb.highlightedColor = Theme.ButtonHighlight;
            cb.selectedColor = Theme.ButtonHighlight;
            cb.pressedColor = Theme.ButtonPressed;
            cb.disabledColor = Theme.ButtonDisabled;
            cb.colorMultiplier = 1f;
            cb.fadeDuration = 0.08f;
            return cb;
        }

        /// <summary>
        /// Wraps a UI callback in ReflectionGuard so a thrown exception does
        /// not escape into the UI event system.
        /// </summary>
        private static UnityEngine.Events.UnityAction Guarded(string key, System.Action action)
        {
            return () => ReflectionGuard.Run(key, action);
        }

        private static UnityEngine.Events.UnityAction<T> Guarded<T>(string key, System.Action<T> action)
        {
            return value => ReflectionGuard.Run(key, () => action(value));
        }
    }

    /// <summary>
    /// Pure geometry, kept free of Unity types: the centre, length and angle
    /// of a line between two screen-from-top-left points.
    /// </summary>
    internal static class UiMath
    {
        internal static void Line(
            float fromX,
            float fromY,
            float toX,
            float toY,
            out float centreX,
            out float centreY,
            out float length,
            out float angleDeg)
        {
            float dx = toX - fromX;
            // Screen y grows downward; rotation is measured with y up.
            float dy = -(toY - fromY);
            centreX = (fromX + toX) * 0.5f;
            centreY = (fromY + toY) * 0.5f;
            length = (float)System.Math.Sqrt(dx * dx + dy * dy);
            // Zero-length lines get angle 0 instead of relying on Atan2(0, 0).
            angleDeg = length > 0f ? (float)(System.Math.Atan2(dy, dx) * (180.0 / System.Math.PI)) : 0f;
        }
    }
}
