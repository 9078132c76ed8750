using System;
using System.Collections.Generic;

namespace LethalControls.Core
{
    /// <summary>A colour with 0..1 channels.</summary>
    public readonly struct Rgba
    {
        public Rgba(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }
    }

    /// <summary>The colours of the pad picture.</summary>
    public sealed class PadPalette
    {
        public Rgba Line { get; set; } = new Rgba(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// The pad picture as RGBA32 pixels: an anti-aliased outline of the body, grips, sticks, d-pad, face buttons,
    /// shoulders and triggers in the palette's line colour, transparent elsewhere. Positions come from
    /// <see cref="PadLayout"/>, so the callouts land on what is drawn.
    /// </summary>
    public static class PadArt
    {
        public static int HeightFor(int width) => (int)Math.Round(width * PadLayout.Height / PadLayout.Width);

        public static byte[] Render(int width, GlyphStyle style, PadPalette palette, bool bottomUp)
        {
            int height = HeightFor(width);
            float scale = width / PadLayout.Width;
            float half = Math.Max(0.75f, width / 800f);
            var shapes = Shapes(PadLayout.For(style));
            var data = new byte[width * height * 4];
            var line = palette.Line;
            for (int row = 0; row < height; row++)
            {
                int outRow = bottomUp ? height - 1 - row : row;
                for (int x = 0; x < width; x++)
                {
                    float u = (x + 0.5f) / scale, v = (row + 0.5f) / scale;
                    float coverage = 0f;
                    foreach (var shape in shapes)
                    {
                        // Distance to the shape's edge in pixels; the stroke is a band of `half` either side.
                        float d = Math.Abs(shape(u, v)) * scale;
                        coverage = Math.Max(coverage, Math.Min(1f, Math.Max(0f, half + 0.5f - d)));
                    }
                    if (coverage <= 0f) continue;
                    int i = (outRow * width + x) * 4;
                    data[i] = Byte(line.R);
                    data[i + 1] = Byte(line.G);
                    data[i + 2] = Byte(line.B);
                    data[i + 3] = Byte(line.A * coverage);
                }
            }
            return data;
        }

        private static byte Byte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);

        /// <summary>Signed distance functions in design units: negative inside, zero on the outline.</summary>
        private static List<Func<float, float, float>> Shapes(PadLayout.Face f)
        {
            var shapes = new List<Func<float, float, float>>
            {
                // Body and grips as one outline.
                (u, v) => Math.Min(Box(u, v, 50f, 30f, 34f, 15f, 11f), Math.Min(Circle(u, v, 23f, 44f, 14f), Circle(u, v, 77f, 44f, 14f))),
                (u, v) => Circle(u, v, f.LeftStick.X, f.LeftStick.Y, PadLayout.StickRadius),
                (u, v) => Circle(u, v, f.LeftStick.X, f.LeftStick.Y, PadLayout.StickRadius * 0.55f),
                (u, v) => Circle(u, v, f.RightStick.X, f.RightStick.Y, PadLayout.StickRadius),
                (u, v) => Circle(u, v, f.RightStick.X, f.RightStick.Y, PadLayout.StickRadius * 0.55f),
                (u, v) => Math.Min(Box(u, v, f.Dpad.X, f.Dpad.Y, PadLayout.DpadArm, 2.2f, 0.8f), Box(u, v, f.Dpad.X, f.Dpad.Y, 2.2f, PadLayout.DpadArm, 0.8f)),
                (u, v) => Box(u, v, f.LeftShoulder.X, f.LeftShoulder.Y, 9f, 2.2f, 2f),
                (u, v) => Box(u, v, f.RightShoulder.X, f.RightShoulder.Y, 9f, 2.2f, 2f),
                (u, v) => Box(u, v, f.LeftTrigger.X, f.LeftTrigger.Y, 6f, 2.5f, 2f),
                (u, v) => Box(u, v, f.RightTrigger.X, f.RightTrigger.Y, 6f, 2.5f, 2f),
                (u, v) => Circle(u, v, f.Select.X, f.Select.Y, 1.8f),
                (u, v) => Circle(u, v, f.Start.X, f.Start.Y, 1.8f),
            };
            foreach (var (dx, dy) in new[] { (0f, -1f), (0f, 1f), (-1f, 0f), (1f, 0f) })
                shapes.Add((u, v) => Circle(u, v, f.Buttons.X + dx * PadLayout.FaceSpread, f.Buttons.Y + dy * PadLayout.FaceSpread, PadLayout.ButtonRadius));
            return shapes;
        }

        private static float Circle(float u, float v, float cx, float cy, float r) => (float)Math.Sqrt((u - cx) * (u - cx) + (v - cy) * (v - cy)) - r;

        /// <summary>A rounded box centred on (cx, cy) with half sizes hx, hy and corner radius r.</summary>
        private static float Box(float u, float v, float cx, float cy, float hx, float hy, float r)
        {
            float dx = Math.Abs(u - cx) - (hx - r), dy = Math.Abs(v - cy) - (hy - r);
            float ox = Math.Max(dx, 0f), oy = Math.Max(dy, 0f);
            return (float)Math.Sqrt(ox * ox + oy * oy) + Math.Min(Math.Max(dx, dy), 0f) - r;
        }
    }
}
