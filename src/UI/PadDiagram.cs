/*
 * Draws a controller diagram into an area and labels each bound control with a callout. Build
 * centres the pad image and resolves each group in model.Pad to a pad slot. Groups with a slot are
 * split by side, sorted top to bottom, spread down their column by CalloutLayout.Distribute, and
 * joined to their button by a line. Groups without a slot become a text list under the pad.
 * ItemsText writes the rich text for both: one coloured entry per item, capped with a "+N more"
 * tail, and Marker picks the colour that outlines a callout and its line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lc.Common;
using LethalControls.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LethalControls.UI;

/// <summary>
/// The Pad view: a pad, each control where the pad layout puts it, with a callout on
/// that side. Where several items share one button they stack in one callout rather
/// than overlapping.
/// </summary>
internal static class PadDiagram
{
    private const float PadWidth = 600f;

    private const float ColumnWidth = 390f;

    private const float LineHeight = 24f;

    private const int MaxLinesPerBlock = 5;

    internal static void Build(RectTransform area, LayoutModel model, GlyphStyle style, Func<string, string> setName)
    {
        // An area not yet laid out (size 1 or less) falls back to 1440 by 860, so positions are
        // still computed against a plausible screen.
        float w = area.rect.width > 1f ? area.rect.width : 1440f;
        float h = area.rect.height > 1f ? area.rect.height : 860f;
        float padHeight = 384f;
        // With the fallback size, padLeft is (1440 - 600) / 2 = 420 and padTop is (860 - 384) / 2
        // - 20 = 218, lifting the pad to leave room for the list below.
        float padLeft = (w - PadWidth) / 2f;
        float padTop = (h - padHeight) / 2f - 20f;

        Image pad = UiKit.Image(area, "Pad", PadTexture.Get(style), Color.white, false);
        // As with every PlaceTL call here, the point given is the element's centre, measured from
        // the area's top-left, so this puts the pad's top edge at padTop.
        UiKit.PlaceTL(pad.rectTransform, w / 2f, padTop + (padHeight / 2f), PadWidth, padHeight);

        List<(ControlGroup Group, PadSlot Slot)> placed = new();
        List<ControlGroup> missing = new();

        foreach (ControlGroup group in model.Pad)
        {
            // A null slot means the control has no spot on the pad; such groups are listed as text
            // rather than dropped.
            PadSlot? slot = PadLayout.Resolve(group.Control, style);
            if (slot is null)
            {
                missing.Add(group);
            }
            else
            {
                placed.Add((group, slot));
            }
        }

        // Both lists are empty only when model.Pad has no groups at all.
        if (placed.Count == 0 && missing.Count == 0)
        {
            Label(padTop + padHeight + 60f, "Nothing is bound to the controller in the selected contexts.");

            return;
        }

        foreach (CalloutSide side in new[] { CalloutSide.Left, CalloutSide.Right })
        {
            // Sorting by Y keeps the callouts in the same vertical order as their buttons, so the
            // lines on one side do not cross.
            List<(ControlGroup Group, PadSlot Slot)> group = placed
                .Where(p => p.Slot.Side == side)
                .OrderBy(p => p.Slot.Y)
                .ToList();

            if (group.Count == 0)
            {
                continue;
            }

            // Callouts are spread along the column so they do not overlap.
            float[] heights = group.Select(p => BlockHeight(p.Group)).ToArray();
            // Each callout's ideal centre is its button's height; Distribute gets those, the block
            // heights, the 8 to h - 8 bounds and a gap of 6, and returns the centres to use.
            float[] cys = CalloutLayout.Distribute(
                group.Select(p => padTop + (p.Slot.Y * padHeight)).ToArray(),
                heights,
                8f,
                h - 8f,
                6f);

            for (int i = 0; i < group.Count; i++)
            {
                (ControlGroup g, PadSlot slot) = group[i];
                // Slot X and Y are fractions of the pad; X 0.25 gives 420 + 0.25 × 600 = 570 with
                // the fallback size.
                var dot = new Vector2(padLeft + (slot.X * PadWidth), padTop + (slot.Y * padHeight));
                // Columns hug the screen edges: the left centre is 205, the right is w - 205, 1235
                // at width 1440.
                float cx = side == CalloutSide.Left ? 200f + 5f : w - 10f - ColumnWidth / 2f;
                // The line ends at the column's edge facing the pad: 400 on the left, w - 400 on
                // the right.
                float cut = side == CalloutSide.Left ? 400f : w - 10f - ColumnWidth;
                Color? marker = Marker(g);
                Color line = marker ?? new Color(1f, 1f, 1f, 0.45f);

                UiKit.Line(area, dot, new Vector2(cut, cys[i]), marker is not null ? 3f : 2f, line);
                Image spot = UiKit.Image(area, "Dot", TexGen.Circle(32), marker ?? UiFactory.Theme.Text, false);
                UiKit.PlaceTL(spot.rectTransform, dot.x, dot.y, 12f, 12f);

                Block(area, g, side, cx, cys[i], heights[i], style, setName);
            }
        }

        // No pad position (a key-name control): a plain list along the bottom.
        if (missing.Count > 0)
        {
            var text = new StringBuilder("<b>Other controls</b>\n");
            foreach (ControlGroup g in missing)
            {
                text.Append(Humanize.Control(g.Control, style))
                    .Append(": ")
                    .Append(ItemsText(g, setName, 3))
                    .Append('\n');
            }

            TextMeshProUGUI other = UiKit.Label(area, text.ToString().TrimEnd(), 20f, UiFactory.Theme.TextDim, TextAlignmentOptions.Top);
            UiKit.PlaceTL(other.rectTransform, w / 2f, padTop + padHeight + 90f, PadWidth, 150f);
        }

        void Label(float y, string text)
        {
            TextMeshProUGUI t = UiKit.Label(area, text, 26f, UiKit.Muted);
            UiKit.PlaceTL(t.rectTransform, w / 2f, y, 900f, 40f);
        }
    }

    /// <summary>
    /// 14 px of padding plus 24 px per line, counting at most one line past the cap for the "+N
    /// more" tail: 2 items give 62, 9 items give 14 + 24 × 6 = 158.
    /// </summary>
    private static float BlockHeight(ControlGroup g) => 14f + (LineHeight * Math.Min(g.Items.Count, MaxLinesPerBlock + 1));

    /// <summary>One control's callout: a rounded panel with the cell glyph/badge and the text.</summary>
    private static void Block(RectTransform area, ControlGroup g, CalloutSide side, float cx, float cy, float height, GlyphStyle style, Func<string, string> setName)
    {
        Color? marker = Marker(g);
        Image panel = UiFactory.Panel(area, "Callout", new Color(0.07f, 0.05f, 0.04f, 0.92f), marker is not null);
        UiKit.PlaceTL(panel.rectTransform, cx, cy, ColumnWidth, height);
        if (panel.transform.Find("Border") is { } border && marker is not null)
        {
            border.GetComponent<Image>().color = marker.Value;
        }

        // The glyph or badge sits 23 px in from the edge facing the pad, with the text on the far
        // side.
        float innerX = side == CalloutSide.Left ? ColumnWidth - 23f : 23f;

        // The game's own cell glyph when there is one (directional pad, triggers).
        Sprite? glyph = GlyphProvider.Pad(g.Control);
        if (glyph != null)
        {
            Image cell = UiKit.Image(panel.transform, "Glyph", glyph, Color.white, false);
            UiKit.PlaceTL(cell.rectTransform, innerX, height / 2f, 34f, 34f);
        }
        else
        {
            var cell = UiKit.Image(panel.transform, "Badge", TexGen.RoundedRect(8), new Color(1f, 1f, 1f, 0.12f), false);
            cell.type = Image.Type.Sliced;
            UiKit.PlaceTL(cell.rectTransform, innerX, height / 2f, 54f, 28f);
            TextMeshProUGUI badgeText = UiKit.Label(cell.transform, Humanize.Control(g.Control, style), 16f, Color.white);
            badgeText.enableAutoSizing = true;
            badgeText.fontSizeMin = 10f;
            badgeText.fontSizeMax = 18f;
            UiFactory.Fill(badgeText.rectTransform, 2f);
        }

        // The text is 322 px wide (column minus 68) so it clears the badge, and aligns toward the
        // pad.
        TextMeshProUGUI text = UiKit.Label(panel.transform, ItemsText(g, setName, MaxLinesPerBlock, newlines: true), 20f, Color.white, side == CalloutSide.Left ? TextAlignmentOptions.Right : TextAlignmentOptions.Left);
        text.enableWordWrapping = false;
        text.overflowMode = TextOverflowModes.Ellipsis;
        float textWidth = ColumnWidth - 68f;
        float textX = side == CalloutSide.Left ? 10f + (textWidth / 2f) : ColumnWidth - 10f - (textWidth / 2f);
        UiKit.PlaceTL(text.rectTransform, textX, height / 2f, textWidth, height - 6f);
        text.alignment = side == CalloutSide.Left ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft;
    }

    /// <summary>The callout's marker colour: a conflict first, then possible-only items; none otherwise.</summary>
    internal static Color? Marker(ControlGroup g) =>
        g.HasConflict ? UiKit.Conflict : g.HasPossibleOnly ? UiKit.Possible : null;

    internal static string ItemsText(ControlGroup g, Func<string, string> setName, int max, bool newlines = false)
    {
        var text = new StringBuilder();
        int n = 0;
        foreach (LayoutItem item in g.Items)
        {
            // After max entries the rest are summed up; 7 items with max 5 end in "+2 more".
            if (n == max)
            {
                text.Append(newlines ? "\n" : ", ")
                    .Append("<color=#").Append(UiKit.Hex(UiKit.Muted)).Append(">+")
                    .Append(g.Items.Count - max).Append(" more</color>");

                break;
            }

            if (n > 0)
            {
                text.Append(newlines ? "\n" : ",  ");
            }

            // A conflict outranks possible-only, which outranks the context colour; the ! or ?
            // prefix keeps that visible.
            Color itemColor = item.Conflict
                ? UiKit.Conflict
                : item.Possible
                    ? UiKit.Possible
                    : UiKit.ContextColor(item.Context);

            text.Append("<color=#").Append(UiKit.Hex(itemColor)).Append('>');
            if (item.Conflict)
            {
                text.Append("! ");
            }
            else if (item.Possible)
            {
                text.Append("? ");
            }

            // The display text is escaped because it goes inside rich-text colour tags.
            text.Append(UiKit.Esc(item.DisplayText(setName))).Append("</color>");
            n++;
        }

        return text.ToString();
    }
}
