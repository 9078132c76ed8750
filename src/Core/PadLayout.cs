using System;
using System.Collections.Generic;

namespace LethalControls.Core
{
    /// <summary>Where a control sits on the pad picture (0..1 across and down) and which side its callout goes.</summary>
    public sealed class PadSlot
    {
        public PadSlot(float x, float y, CalloutSide side)
        {
            X = x;
            Y = y;
            Side = side;
        }

        public float X { get; }
        public float Y { get; }
        public CalloutSide Side { get; }
    }

    /// <summary>
    /// The pad faces, in design units on a 100 x 64 picture: the one table that both the picture
    /// (<see cref="PadArt"/>) and the callout slots come from. Xbox has the left stick high and the d-pad low,
    /// PlayStation the d-pad high and both sticks low.
    /// </summary>
    public static class PadLayout
    {
        internal const float Width = 100f;
        internal const float Height = 64f;
        internal const float StickRadius = 6.5f;
        internal const float ButtonRadius = 2.6f;
        internal const float FaceSpread = 5.5f;
        internal const float DpadArm = 6f;

        internal sealed class Face
        {
            internal (float X, float Y) LeftStick, RightStick, Dpad, Buttons, Select, Start;
            internal (float X, float Y) LeftShoulder = (26f, 11f), RightShoulder = (74f, 11f), LeftTrigger = (24f, 5f), RightTrigger = (76f, 5f);
        }

        private static readonly Face Xbox = new Face
        {
            LeftStick = (30f, 26f), Dpad = (40f, 40f), RightStick = (60f, 40f), Buttons = (70f, 26f), Select = (44f, 26f), Start = (56f, 26f),
        };

        private static readonly Face PlayStation = new Face
        {
            Dpad = (30f, 26f), LeftStick = (40f, 40f), RightStick = (60f, 40f), Buttons = (70f, 26f), Select = (44f, 22f), Start = (56f, 22f),
        };

        internal static Face For(GlyphStyle style) => style == GlyphStyle.PlayStation ? PlayStation : Xbox;

        /// <summary>The slot of a gamepad path (its parts share the parent's place); null for what the picture does not show.</summary>
        public static PadSlot? Resolve(string control, GlyphStyle style)
        {
            if (BindingPaths.DeviceOfPath(control) != DeviceKind.Pad) return null;
            var path = BindingPaths.ControlOf(BindingPaths.Canonical(control));
            var slash = path.IndexOf('/');
            var head = slash >= 0 ? path.Substring(0, slash) : path;
            var part = slash >= 0 ? path.Substring(slash + 1) : "";
            var f = For(style);
            (float X, float Y)? at = head.ToLowerInvariant() switch
            {
                "leftstick" or "leftstickpress" => f.LeftStick,
                "rightstick" or "rightstickpress" => f.RightStick,
                "dpad" => Arm(f.Dpad, part, DpadArm * 0.6f),
                "buttonsouth" => (f.Buttons.X, f.Buttons.Y + FaceSpread),
                "buttonnorth" => (f.Buttons.X, f.Buttons.Y - FaceSpread),
                "buttonwest" => (f.Buttons.X - FaceSpread, f.Buttons.Y),
                "buttoneast" => (f.Buttons.X + FaceSpread, f.Buttons.Y),
                "leftshoulder" => f.LeftShoulder,
                "rightshoulder" => f.RightShoulder,
                "lefttrigger" => f.LeftTrigger,
                "righttrigger" => f.RightTrigger,
                "start" => f.Start,
                "select" => f.Select,
                _ => null,
            };
            if (at is not { } p) return null;
            return new PadSlot(p.X / Width, p.Y / Height, p.X < Width / 2f ? CalloutSide.Left : CalloutSide.Right);
        }

        /// <summary>A d-pad direction sits on its arm; the whole pad and its axes in the middle.</summary>
        private static (float X, float Y) Arm((float X, float Y) centre, string part, float reach) => part.ToLowerInvariant() switch
        {
            "up" => (centre.X, centre.Y - reach),
            "down" => (centre.X, centre.Y + reach),
            "left" => (centre.X - reach, centre.Y),
            "right" => (centre.X + reach, centre.Y),
            _ => centre,
        };
    }
}
