using System;
using System.Globalization;

namespace LethalControls.Core.Aim
{
    /// <summary>
    /// The turn rate maths of the pad look: degrees per frame, per second and per full turn at full tilt, with and
    /// without frame-rate scaling.
    /// </summary>
    public static class TurnRate
    {
        /// <summary>Vanilla's look constant.</summary>
        public const float LookConstant = 0.008f;

        /// <summary>
        /// The camera turn of one frame in degrees at full tilt, at the given per-axis scale, sensitivity and
        /// rendered frames per second.
        /// </summary>
        public static double DegreesPerFrame(float scale, float lookSensitivity, double fps, bool frameRateIndependent)
        {
            // Example: scale 70 × 0.008 × sensitivity 1 gives 0.56 degrees per frame at full tilt.
            var degrees = scale * (double)LookConstant * lookSensitivity;
            if (!frameRateIndependent) return degrees;
            // This mirrors FrameFactor: below 20 fps the capped step makes the camera turn slower
            // in real time.
            return degrees * Math.Min(1.0 / fps, (double)StickShaper.MaxDt) * 60.0;
        }

        /// <summary>The camera turn in degrees per real second at full tilt, for one frame rate, scale and sensitivity.</summary>
        public static double DegreesPerSecond(float scale, float lookSensitivity, double fps, bool frameRateIndependent) =>
            DegreesPerFrame(scale, lookSensitivity, fps, frameRateIndependent) * fps;

        /// <summary>Seconds for one full turn at full tilt: 360 / degrees-per-second.</summary>
        public static double SecondsPer360(float scale, float lookSensitivity, double fps, bool frameRateIndependent)
        {
            var dps = DegreesPerSecond(scale, lookSensitivity, fps, frameRateIndependent);
            // A zero or negative rate gives infinity instead of a division by zero.
            return dps > 0 ? 360.0 / dps : double.PositiveInfinity;
        }

        /// <summary>
        /// One sentence for the settings tooltips: the turn rate at full tilt with the pad at the given look
        /// sensitivity, frame-rate scaling both on and off, with the frame rate each number assumes - so a reader can
        /// check it against their own measured rate instead of taking the tooltip on faith.
        /// </summary>
        public static string Describe(float scale, float lookSensitivity)
        {
            // With frame-rate scaling on, one 60 fps figure covers every frame rate from 20 fps up
            // because of the dt cap.
            static string Deg(double fps, bool fri, float scale, float look) =>
                Math.Round(DegreesPerSecond(scale, look, fps, fri)).ToString(CultureInfo.InvariantCulture);

            var sens = lookSensitivity.ToString(CultureInfo.InvariantCulture);
            return $"Full tilt at look sensitivity {sens}: on = {Deg(60, true, scale, lookSensitivity)} deg/s at any " +
                   $"frame rate from 20 fps up; off (vanilla) = {Deg(30, false, scale, lookSensitivity)} / " +
                   $"{Deg(60, false, scale, lookSensitivity)} / {Deg(144, false, scale, lookSensitivity)} deg/s at " +
                   "30 / 60 / 144 fps.";
        }
    }
}
