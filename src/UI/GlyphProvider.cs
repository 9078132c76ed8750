using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LethalControls.Bindings;
using LethalControls.Core;
using Lc.Common;
using LethalCompanyInputUtils.Glyphs;

namespace LethalControls.UI;

/// <summary>
/// Feeds the gamepad picture from the glyph sets InputUtils has loaded. Choice follows
/// the tab: Auto takes the set that best matches what is plugged in, Xbox and PlayStation
/// take the first loaded set of that family, Text draws no picture and the tab falls back to the labels.
/// </summary>
internal static class GlyphProvider
{
    internal static GlyphStyle Style
    {
        get
        {
            // Xbox and PlayStation choices fix the style outright; Auto and Text fall through to
            // the best matching set.
            switch (Plugin.Cfg.Glyphs.Value)
            {
                case GlyphChoice.Xbox: return GlyphStyle.Xbox;
                case GlyphChoice.PlayStation: return GlyphStyle.PlayStation;
            }
            var best = Best();
            // With no matching set loaded the style defaults to Xbox.
            return best != null && IsPlayStation(best) ? GlyphStyle.PlayStation : GlyphStyle.Xbox;
        }
    }

    /// <summary>What the tab should use for the picture.</summary>
    internal static string Describe()
    {
        if (Plugin.Cfg.Glyphs.Value == GlyphChoice.Text) return "text badges";
        var set = SetForStyle();
        // The fallback text tells the player that badges are used even though a picture style was
        // chosen.
        return set == null ? "none loaded (text badges)" : set.name;
    }

    /// <summary>The in-game sprite for a pad button, or null when the tab should print the label instead.</summary>
    internal static Sprite Pad(string path)
    {
        if (Plugin.Cfg.Glyphs.Value == GlyphChoice.Text) return null;
        var set = SetForStyle();
        if (set == null) return null;
        return ReflectionGuard.Run("Controls.Glyph", () =>
        {
            // The raw path first, then its canonical form.
            var sprite = set[path];
            // The canonical form is tried only when the raw path finds no sprite, so a set keyed
            // by either spelling still matches.
            if (sprite == null) sprite = set[BindingPaths.Canonical(path)];
            // This comparison uses Unity's overloaded equality, so a destroyed sprite is returned
            // as a real null.
            return sprite != null ? sprite : null;
        }, null);
    }

    /// <summary>The mouse glyph for a path, or null when the tab should print the label instead.</summary>
    internal static Sprite Mouse(string path)
    {
        if (Plugin.Cfg.Glyphs.Value == GlyphChoice.Text) return null;
        return ReflectionGuard.Run("Controls.MouseGlyph", () =>
        {
            var set = ControllerGlyph.MouseGlyphs;
            if (set == null) return null;
            var sprite = set[path];
            return sprite != null ? sprite : null;
        }, null);
    }

    private static ControllerGlyph SetForStyle()
    {
        switch (Plugin.Cfg.Glyphs.Value)
        {
            // Xbox takes the first set that is not PlayStation, whatever family it actually is.
            case GlyphChoice.Xbox: return All().FirstOrDefault(g => !IsPlayStation(g));
            case GlyphChoice.PlayStation: return All().FirstOrDefault(g => IsPlayStation(g));
            default: return Best();
        }
    }

    private static ControllerGlyph Best()
        => ReflectionGuard.Run("Controls.GlyphBest", () =>
        {
            var best = ControllerGlyph.GetBestMatching();
            // The comparison turns a destroyed glyph object into a real null so callers can test
            // it with a plain null check.
            return best != null ? best : null;
        }, null);

    // Every glyph set the game has loaded, except the mouse set.
    private static IEnumerable<ControllerGlyph> All()
    {
        var mouse = ReflectionGuard.Run("Controls.GlyphMouseSet",
            () => ControllerGlyph.MouseGlyphs, null);
        // The scan goes through every loaded ControllerGlyph asset, loose or inactive ones
        // included; if it fails it yields an empty list and the Xbox and PlayStation choices find
        // no set.
        return ReflectionGuard.Run("Controls.GlyphScan",
                () => Resources.FindObjectsOfTypeAll<ControllerGlyph>(),
                System.Array.Empty<ControllerGlyph>())
            .Where(g => g != null && (mouse == null || g != mouse));
    }

    // By the asset name first, then by the gamepad types the set claims.
    private static bool IsPlayStation(ControllerGlyph g)
    {
        // An asset name containing "dual" in any letter case is enough to count as PlayStation.
        if (g.name.IndexOf("dual", System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return g.validGamepadTypes != null &&
            g.validGamepadTypes.Any(t => t != null && t.IndexOf("Dual", System.StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
