using System;

namespace LethalControls.Core.Favorites
{
    /// <summary>
    /// The radial ring's fixed compass: slot i always sits at i * 360 / count,
    /// 0 = up, clockwise.
    /// </summary>
    public static class RadialLayout
    {
        /// <summary>Stick travel below this counts as centre.</summary>
        public const float DefaultDeadzone = 0.5f;

        /// <summary>Extra swing before the highlight leaves the current slot.</summary>
        public const float DefaultHysteresisDegrees = 8f;

        /// <summary>Compass angle (0 = up, clockwise) of a stick position; (0,0) maps to 0.</summary>
        public static float AngleOf(float x, float y)
        {
            // Atan2(x, y) with arguments swapped gives the compass angle directly: (1,0) is 90,
            // (0,-1) is 180.
            float a = (float)(Math.Atan2(x, y) * 180d / Math.PI); // 90 - atan2(y, x), as degrees, in -180..180
            return a < 0 ? a + 360f : a;
        }

        public static float SlotAngle(int index, int count) => count <= 0 ? 0f : index * 360f / count;

        public static int SlotAt(float angle, int count)
        {
            if (count <= 0) return -1;
            float width = 360f / count;
            // Snap to the nearest slot centre, then wrap so 359.9 lands in slot 0.
            return ((int)Math.Floor((angle + width / 2f) / width) % count + count) % count;
        }

        /// <summary>
        /// The slot the stick wants; <paramref name="current"/> while the stick stays inside
        /// the deadzone, or while it is still within the current slot plus the hysteresis.
        /// </summary>
        public static int? SlotFromStick(float x, float y, int count, int? current,
            float deadzone = DefaultDeadzone, float hysteresisDegrees = DefaultHysteresisDegrees)
        {
            if (count <= 0) return null;
            // NaN input or a stick inside the deadzone keeps the current slot, which may be null.
            if (float.IsNaN(x) || float.IsNaN(y) || x * x + y * y < deadzone * deadzone) return current;
            float angle = AngleOf(x, y);
            if (current is int c && c >= 0 && c < count)
            {
                // A slot covers width/2 either side of its centre plus the hysteresis.
                float keep = 180f / count + hysteresisDegrees;
                if (AngularDistance(angle, SlotAngle(c, count)) <= keep) return c;
            }
            return SlotAt(angle, count);
        }

        /// <summary>D-pad cardinals match the compass exactly; at least one press decides.</summary>
        public static int? SlotFromDpad(bool up, bool down, bool left, bool right, int count, int? current)
        {
            float x = (right ? 1f : 0f) - (left ? 1f : 0f);
            float y = (up ? 1f : 0f) - (down ? 1f : 0f);
            if (count <= 0) return null;
            // Opposite presses cancel out; up+right gives 45 degrees, a diagonal slot when count
            // is 8.
            if (x == 0f && y == 0f) return current;
            return SlotAt(AngleOf(x, y), count);
        }

        /// <summary>Slot centre offset (game units, +y up) for a ring of this radius; slot 0 is up.</summary>
        public static (float X, float Y) SlotPosition(int index, int count, float radius)
        {
            double a = SlotAngle(index, count) * Math.PI / 180d;
            // Sin for x and Cos for y match AngleOf's compass, so slot 0 sits at (0, radius).
            return ((float)(Math.Sin(a) * radius), (float)(Math.Cos(a) * radius));
        }

        public static float AngularDistance(float a, float b)
        {
            // The result is the shorter way round, 0..180: 350 and 10 are 20 apart.
            float d = Math.Abs(a - b) % 360f;
            return d > 180f ? 360f - d : d;
        }
    }
}
