using System.Collections.Generic;
using Lc.Common;
using LethalControls.Core;
using UnityEngine;

namespace LethalControls.UI;

/// <summary>
/// Turns the pure <see cref="PadArt"/> pixel data into sprites, one per style, built on first use
/// and cached. The outline takes the theme's text colour.
/// </summary>
internal static class PadTexture
{
    /// <summary>Sprite width in pixels. Height follows <see cref="PadArt.HeightFor"/>.</summary>
    internal const int Width = 960;

    /// <summary>
    /// Sprites are kept per style for the life of the process, so a later theme colour change is
    /// not picked up by a cached sprite.
    /// </summary>
    private static readonly Dictionary<GlyphStyle, Sprite> Cache = new Dictionary<GlyphStyle, Sprite>();

    /// <summary>The face for <paramref name="style"/>, drawn in the current theme text colour.</summary>
    internal static Sprite Get(GlyphStyle style)
    {
        // A cached sprite whose texture Unity has destroyed compares equal to null, so it is
        // rebuilt.
        if (Cache.TryGetValue(style, out var cached) && cached != null) return cached;
        var h = PadArt.HeightFor(Width);
        // The byte array must match Width times the height times four RGBA32 bytes, or
        // LoadRawTextureData throws.
        var data = PadArt.Render(Width, style, ToPalette(), true);
        var tex = new Texture2D(Width, h, TextureFormat.RGBA32, false)
        {
            name = "LethalControls.Pad." + style,
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            hideFlags = HideFlags.DontSave
        };
        tex.LoadRawTextureData(data);
        // Dropping the CPU copy frees memory, but the texture can no longer be read or changed
        // afterwards.
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        // At 100 pixels per unit the 960-pixel-wide sprite spans 9.6 world units, centred on its
        // pivot.
        var sprite = Sprite.Create(tex, new Rect(0, 0, Width, h), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = tex.name;
        sprite.hideFlags = HideFlags.DontSave;
        Cache[style] = sprite;
        return sprite;
    }

    // Outline only, in the theme's text colour.
    private static PadPalette ToPalette()
    {
        var c = UiFactory.Theme.Text;
        return new PadPalette
        {
            Line = new Rgba(c.r, c.g, c.b, 1)
        };
    }
}
