using System;

namespace LethalControls.Core.Aim
{
    /// <summary>
    /// Deflection-in, cam-tilt-out: the deadzone remap, the response curve, the sensitivities, the acceleration,
    /// the per-axis scale, the frame-rate scaling and the context multipliers - in that order.
    /// All state (the held time, the last frame, the last output) lives in <see cref="AimState"/>, one per device.
    /// </summary>
    public static class StickShaper
    {
        /// <summary>Vanilla's per-axis look scale.</summary>
        public const float VanillaScale = 70;

        /// <summary>The per-axis scale 70 / 70 vanilla uses.</summary>
        public static readonly Vector2f VanillaScaleVector = new Vector2f(VanillaScale, VanillaScale);

        /// <summary>How far one frame's time step may reach, so a long stall cannot fling the camera.</summary>
        public const float MaxDt = 0.05f;

        /// <summary>
        /// A non-finite or non-positive dt becomes 0, which makes frame-rate scaling produce no
        /// look movement that frame.
        /// </summary>
        public static float ClampDt(float dt) => float.IsNaN(dt) || float.IsInfinity(dt) || dt <= 0f ? 0f : Math.Min(dt, MaxDt);

        /// <summary>
        /// How much of a 60 fps frame one real frame is: 1 at 60 fps, with the time step capped at <see cref="MaxDt"/>.
        /// </summary>
        public static float FrameFactor(float dt) => (float)(ClampDt(dt) * 60.0);

        /// <summary>One frame of pad look on foot with vanilla's scale.</summary>
        public static Vector2f Shape(Vector2f raw, AimProfile p, float dt, ref AimState s) =>
            Shape(raw, p, dt, ref s, AimContext.OnFoot, VanillaScaleVector);

        /// <summary>As above, with the given context and per-axis scale.</summary>
        public static Vector2f Shape(Vector2f raw, AimProfile p, float dt, ref AimState s, AimContext context,
                                     Vector2f scale)
        {
            // Bad input also stops the acceleration, so a NaN frame cannot leave a boost running.
            if (!raw.IsFinite) { s.ResetAccel(); return Vector2f.Zero; }

            var inner = p.InnerDeadzone;
            var outer = p.OuterDeadzone;

            Vector2f remapped, shaped;
            if (p.DeadzoneShape == DeadzoneShape.Axial)
            {
                remapped = Curves.Axial(raw, inner, outer);
                shaped = Curves.ApplyAxial(remapped, p.Curve, p.CurveExponent, p.CurveKnee);
            }
            else
            {
                remapped = Curves.Radial(raw, inner, outer);
                shaped = Curves.ApplyRadial(remapped, p.Curve, p.CurveExponent, p.CurveKnee);
            }

            var result = new Vector2f(shaped.X * p.SensX, shaped.Y * p.SensY);

            // Acceleration reads the remapped deflection before the curve, so AccelThreshold is on
            // the same scale as the deadzone output.
            var deflection = Math.Min(remapped.Magnitude, 1f);
            var gain = Accelerate(deflection, p, ClampDt(dt), ref s);
            if (gain != 1f)
                result = p.AccelYawOnly ? new Vector2f(result.X * gain, result.Y) : result * gain;

            result = new Vector2f(result.X * scale.X, result.Y * scale.Y);
            // FrameFactor clamps dt itself. An invalid dt therefore gives zero output here, not
            // unscaled output.
            if (p.FrameRateIndependent) result = result * FrameFactor(dt);

            var ctx = ContextMultiplier(p, context);
            if (ctx != 1f) result = result * ctx;

            // The final check catches overflow from extreme multipliers, so the caller never sees
            // NaN or infinity.
            return result.IsFinite ? result : Vector2f.Zero;
        }

        /// <summary>
        /// The per-frame wrapper: a frame is shaped once and a second call in the same frame returns the stored
        /// result. A jump of more than one frame means the stick was idle in between, so the acceleration starts over.
        /// </summary>
        public static Vector2f ShapeFrame(Vector2f raw, AimProfile p, float dt, long frame, ref AimState s, AimContext context, Vector2f scale)
        {
            if (s.HasFrame)
            {
                // A repeat call in the same frame returns the cached output without advancing
                // AccelHeld a second time.
                if (s.LastFrame == frame) return s.LastOutput;
                // A frame number that goes backwards is not treated as a gap and does not reset
                // the state.
                if (frame - s.LastFrame > 1) s.ResetAccel();
            }
            var output = Shape(raw, p, dt, ref s, context, scale);
            s.HasFrame = true;
            s.LastFrame = frame;
            s.LastOutput = output;
            return output;
        }

        /// <summary>
        /// The acceleration gain for this frame: 1 until the deflection has been at the threshold for <c>AccelDelay</c>,
        /// then ramping from 1 to 1 + <c>AccelMaxBoost</c> over <c>AccelRamp</c>. A deflection below the threshold resets it.
        /// </summary>
        public static float Accelerate(float deflection, AimProfile p, float dt, ref AimState s)
        {
            if (!p.AccelEnabled || deflection < p.AccelThreshold)
            {
                s.ResetAccel();
                return 1f;
            }

            s.AccelHeld += dt;
            var into = s.AccelHeld - p.AccelDelay;
            // Example with delay 0.15 and ramp 0.4: held 0.35 gives 0.2 / 0.4 = 0.5 of the boost.
            // A ramp of 0 gives the full boost at once after the delay.
            var ramp = into <= 0 ? 0f : p.AccelRamp <= 0 ? 1f : Math.Min(1f, into / p.AccelRamp);
            s.Boost = p.AccelMaxBoost * ramp;
            return 1f + s.Boost;
        }

        /// <summary>The context multiplier of the profile; on foot it is 1.</summary>
        public static float ContextMultiplier(AimProfile p, AimContext context)
        {
            switch (context)
            {
                case AimContext.Vehicle: return p.VehicleMult;
                case AimContext.Ladder: return p.LadderMult;
                case AimContext.Spectating: return p.SpectateMult;
                default: return 1f;
            }
        }

        /// <summary>The context of the local player from its flags.</summary>
        public static AimContext ContextOf(bool dead, bool climbingLadder, bool inVehicle) =>
            dead ? AimContext.Spectating : climbingLadder ? AimContext.Ladder : inVehicle ? AimContext.Vehicle : AimContext.OnFoot;
    }
}
