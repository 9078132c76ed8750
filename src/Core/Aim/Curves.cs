using System;

namespace LethalControls.Core.Aim
{
    /// <summary>The deadzone remaps and the response curves.</summary>
    public static class Curves
    {
        /// <summary>Remap the stick's distance from the centre, keeping its direction.</summary>
        public static Vector2f Radial(Vector2f value, float inner, float outer)
        {
            // Magnitude is greater than zero whenever Remap returns non-zero, because inner is at
            // least 0, so the division below cannot be by zero.
            var magnitude = value.Magnitude;
            var remapped = Remap(magnitude, inner, outer);
            if (remapped == 0f) return Vector2f.Zero;
            return value * (remapped / magnitude);
        }

        /// <summary>Remap each axis on its own.</summary>
        public static Vector2f Axial(Vector2f value, float inner, float outer) =>
            new Vector2f(Remap(value.X, inner, outer), Remap(value.Y, inner, outer));

        /// <summary>0 below <paramref name="inner"/>, ±1 above <paramref name="outer"/>, linear in between.</summary>
        public static float Remap(float value, float inner, float outer)
        {
            var abs = Math.Abs(value);
            // The test is strict, so abs equal to inner maps to exactly 0. With inner 0, only an
            // exact 0 does.
            if (abs < inner) return 0f;
            if (abs > outer) return Math.Sign(value);
            // Example with inner 0.125 and outer 0.925: a value of 0.525 maps to 0.4 / 0.8 = 0.5.
            return Math.Sign(value) * ((abs - inner) / (outer - inner));
        }

        /// <summary>The response curve for a deflection between 0 and 1.</summary>
        public static float Apply(float m, CurveKind kind, float exponent, float knee)
        {
            if (m <= 0f) return 0f;
            if (m >= 1f) return 1f;

            switch (kind)
            {
                case CurveKind.Power:
                    return (float)Math.Pow(m, exponent);
                case CurveKind.DualZone:
                    // With m above the knee the line runs from (knee, knee^exp) to (1, 1).
                    // Example: knee 0.5, exp 2 gives 0.25 at the knee and a slope of 1.5 after it.
                    var atKnee = (float)Math.Pow(knee, exponent);
                    if (m <= knee) return (float)Math.Pow(m, exponent);
                    return atKnee + (m - knee) * ((1f - atKnee) / (1f - knee));
                default:
                    return m;
            }
        }

        /// <summary>The curve on the vector's length, keeping its direction.</summary>
        public static Vector2f ApplyRadial(Vector2f v, CurveKind kind, float exponent, float knee)
        {
            if (kind == CurveKind.Linear) return v;

            var magnitude = v.Magnitude;
            if (magnitude <= 0f) return Vector2f.Zero;
            // Radial input is at most 1 after Remap, but Apply is still fed a value no greater
            // than 1.
            var m = Math.Min(magnitude, 1f);
            return v * (Apply(m, kind, exponent, knee) / magnitude);
        }

        /// <summary>The curve on each axis, then limited to full tilt.</summary>
        public static Vector2f ApplyAxial(Vector2f v, CurveKind kind, float exponent, float knee)
        {
            var shaped = kind == CurveKind.Linear
                ? v
                : new Vector2f(Math.Sign(v.X) * Apply(Math.Abs(v.X), kind, exponent, knee),
                               Math.Sign(v.Y) * Apply(Math.Abs(v.Y), kind, exponent, knee));
            var magnitude = shaped.Magnitude;
            // Axial output can reach a length of √2 at (1,1), so it is scaled back to unit length
            // to keep diagonals no faster than full tilt.
            return magnitude > 1f ? shaped / magnitude : shaped;
        }
    }
}
