/*
 * Builds white sprites whose alpha is anti-aliased coverage from the signed distance functions in
 * TexGenMath, and caches each for the session. Each public method turns its parameters into a key;
 * Get returns the cached sprite or runs the factory once. The factory makes a texture with
 * NewTexture, fills its alpha with Paint and wraps it in a sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lc.Common
{
    /// <summary>
    /// Procedural rounded-rect / outline / circle sprites, generated once per shape and
    /// cached for the session, so the overlay draws proper rounded corners.
    /// The alpha falloff is analytic (distance to the shape's signed distance field).
    /// </summary>
    internal static class TexGen
    {
        private delegate float CoverageFn(float x, float y);

        /// <summary>
        /// Keys join a shape prefix and parameters, such as "rr|12|28"; entries are never removed
        /// here.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        /// <summary>Filled rounded rectangle: white RGB, alpha = coverage. 9-sliceable via the
        /// returned Sprite borders (radius + 1).</summary>
        internal static Sprite RoundedRect(int radius = 12, int size = 0)
        {
            // Room for two full corners plus a 4-pixel straight run: radius 12 gives 28x28.
            if (size <= 0) size = radius * 2 + 4;
            string key = "rr|" + radius + "|" + size;
            return Get(key, () => {
                var t = NewTexture(size, size, key);
                Paint(t, (x, y) => TexGenMath.FillCoverage(TexGenMath.RoundedRectDistance(x, y, size, size, radius)));
                // Borders of radius+1 keep each curved and anti-aliased pixel in the fixed
                // corners, so 9-slicing stretches only straight edges.
                return Sprite.Create(t, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                    new Vector4(radius + 1, radius + 1, radius + 1, radius + 1));
            });
        }

        /// <summary>Rounded-rect outline ring (strokes inward from the perimeter).</summary>
        internal static Sprite Outline(int radius = 12, int thickness = 2, int size = 0)
        {
            if (size <= 0) size = radius * 2 + 4;
            string key = "ol|" + radius + "|" + thickness + "|" + size;
            return Get(key, () => {
                var t = NewTexture(size, size, key);
                Paint(t, (x, y) => {
                    var d = TexGenMath.RoundedRectDistance(x, y, size, size, radius);
                    return TexGenMath.StrokeCoverage(d, thickness);
                });
                // The border takes the larger of corner and stroke, so the stretched middle holds
                // only straight stroke or empty space.
                int border = Mathf.Max(radius, thickness) + 1;
                return Sprite.Create(t, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                    new Vector4(border, border, border, border));
            });
        }

        /// <summary>Filled (or ringed, if thickness &gt; 0) anti-aliased circle.</summary>
        internal static Sprite Circle(int diameter = 64, int thickness = 0)
        {
            string key = "ci|" + diameter + "|" + thickness;
            return Get(key, () => {
                int size = diameter;
                var t = NewTexture(size, size, key);
                float cx = size * 0.5f, cy = size * 0.5f, r = size * 0.5f;
                Paint(t, (x, y) => {
                    // Shrinking the radius half a pixel makes coverage reach zero right at the
                    // texture edge: diameter 64 puts the edge at 31.5 and full transparency at 32.
                    float d = TexGenMath.CircleDistance(x, y, cx, cy, r - 0.5f);
                    if (thickness <= 0) return TexGenMath.FillCoverage(d);
                    return TexGenMath.StrokeCoverage(d, thickness);
                });
                return Sprite.Create(t, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            });
        }

        /// <summary>1x1 white, used where a genuinely square solid fill is wanted.</summary>
        internal static Sprite White()
        {
            return Get("white", () => {
                var t = NewTexture(1, 1, "white");
                t.SetPixel(0, 0, Color.white);
                t.Apply(false, false);
                return Sprite.Create(t, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
            });
        }

        private static Sprite Get(string key, Func<Sprite> create)
        {
            // Unity's null check is true for a destroyed sprite, so one destroyed elsewhere is
            // rebuilt.
            if (Cache.TryGetValue(key, out var existing) && existing != null) return existing;
            var spr = create();
            spr.name = "LcTexGen_" + key;
            spr.hideFlags = HideFlags.DontSave;
            Cache[key] = spr;
            return spr;
        }

        private static Texture2D NewTexture(int w, int h, string key)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.name = "LcTexGen_" + key;
            // Clamp stops bilinear filtering at the border from blending in pixels from the
            // opposite edge.
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            t.hideFlags = HideFlags.DontSave;
            return t;
        }

        private static void Paint(Texture2D tex, CoverageFn coverage)
        {
            int w = tex.width, h = tex.height;
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Sampling at pixel centers (0.5 for column 0) is what the half-pixel example
                    // in RoundedRectDistance relies on.
                    float a = coverage(x + 0.5f, y + 0.5f);
                    // white RGB, alpha = coverage
                    px[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            }
            tex.SetPixels32(px);
            tex.Apply(false, false);
        }
    }

    /// <summary>Geometry helpers (pure, no Unity objects).</summary>
    internal static class TexGenMath
    {
        /// <summary>Negative inside the rounded rect, positive outside (signed distance).</summary>
        internal static float RoundedRectDistance(float px, float py, float w, float h, float r)
        {
            // Clamped to half the shorter side: r=20 on a 28-pixel square acts as 14, making a
            // circle.
            r = Math.Max(0f, Math.Min(r, Math.Min(w, h) * 0.5f));
            float hw = w * 0.5f, hh = h * 0.5f;
            // Distances past the inner box shrunk by r on each side; both negative means the point
            // lies in that box.
            float dx = Math.Abs(px - hw) - (hw - r), dy = Math.Abs(py - hh) - (hh - r);
            float ox = Math.Max(dx, 0f), oy = Math.Max(dy, 0f);
            float outside = (float)Math.Sqrt(ox * ox + oy * oy);
            float inside = Math.Min(Math.Max(dx, dy), 0f);
            // Example: w=h=28, r=12, point (14,0.5) gives dx=-2, dy=11.5, so outside 11.5, inside 0
            // and the result 11.5-12=-0.5, half a pixel inside the top edge.
            return outside + inside - r;
        }

        internal static float CircleDistance(float px, float py, float cx, float cy, float r)
        {
            float dx = px - cx, dy = py - cy;
            return (float)Math.Sqrt(dx * dx + dy * dy) - r;
        }

        internal static float Clamp01(float v) { return v < 0 ? 0 : (v > 1 ? 1 : v); }

        internal static float FillCoverage(float distance)
        {
            // A one-pixel ramp centered on the edge: distance -0.5 gives 1, 0 gives 0.5, 0.5 gives
            // 0.
            return Clamp01(0.5f - distance);
        }

        internal static float StrokeCoverage(float distance, float thickness)
        {
            // Subtracting the fill of the shape shrunk by thickness leaves a band inside the
            // perimeter: thickness 2 makes distance -1 give 1 - 0 = 1 and distance -3 give 1 - 1 =
            // 0.
            float inner = FillCoverage(distance);
            float outer = FillCoverage(distance + thickness);
            return Clamp01(inner - outer);
        }
    }
}
