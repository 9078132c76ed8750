using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core.Aim
{
    /// <summary>
    /// The shaped pad-look settings. The defaults give vanilla's <c>Radial</c> deadzone 0.125 .. 0.925, the
    /// <c>Linear</c> curve and no acceleration, with frame-rate scaling on. Every profile still goes through the
    /// whole pipeline.
    /// </summary>
    public sealed class AimProfile
    {
        /// <summary>Vanilla's deadzone bounds.</summary>
        public const float VanillaInnerDeadzone = 0.125f;
        public const float VanillaOuterDeadzone = 0.925f;

        /// <summary>
        /// Narrowest allowed band between the inner and the outer deadzone. Clamp keeps InnerDeadzone at least
        /// MinDeadzoneGap below OuterDeadzone, so Remap never divides by a zero or negative band.
        /// </summary>
        public const float MinDeadzoneGap = 0.05f;

        /// <summary>Whether the inner/outer deadzone is round (<c>Radial</c>) or one square per axis (<c>Axial</c>).</summary>
        public DeadzoneShape DeadzoneShape { get; set; }

        /// <summary>The response curve from remapped deflection to tilt.</summary>
        public CurveKind Curve { get; set; }

        /// <summary>Whether holding the stick at the edge adds extra turn speed.</summary>
        public bool AccelEnabled { get; set; }

        /// <summary>Whether pad look is scaled by the frame time.</summary>
        public bool FrameRateIndependent { get; set; } = true;

        /// <summary>Horizontal (yaw) pad look multiplier.</summary>
        public float SensX { get; set; } = 1f;

        /// <summary>Vertical (pitch) pad look multiplier.</summary>
        public float SensY { get; set; } = 1f;

        /// <summary>Deflection below this does nothing.</summary>
        public float InnerDeadzone { get; set; } = VanillaInnerDeadzone;

        /// <summary>Deflection at or above this counts as full tilt.</summary>
        public float OuterDeadzone { get; set; } = VanillaOuterDeadzone;

        /// <summary>Exponent of the Power and DualZone curves.</summary>
        public float CurveExponent { get; set; } = 1f;

        /// <summary>Where the DualZone curve's fine zone ends.</summary>
        public float CurveKnee { get; set; } = 0.5f;

        /// <summary>Deflection at which acceleration starts.</summary>
        public float AccelThreshold { get; set; } = 0.9f;

        /// <summary>Seconds at the threshold before the boost starts.</summary>
        public float AccelDelay { get; set; } = 0.15f;

        /// <summary>Seconds from no boost to the full boost.</summary>
        public float AccelRamp { get; set; } = 0.4f;

        /// <summary>Extra speed at full boost.</summary>
        public float AccelMaxBoost { get; set; } = 1f;

        /// <summary>Whether the boost applies to the horizontal turn only.</summary>
        public bool AccelYawOnly { get; set; } = true;

        /// <summary>Pad look multiplier in a vehicle.</summary>
        public float VehicleMult { get; set; } = 1f;

        /// <summary>Pad look multiplier on a ladder.</summary>
        public float LadderMult { get; set; } = 1f;

        /// <summary>Pad look multiplier while spectating.</summary>
        public float SpectateMult { get; set; } = 1f;

        /// <summary>One setting by its stable key; <c>null</c> for an unknown key.</summary>
        public static AimSetting Find(string key) => Settings.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.Ordinal));

        /// <summary>
        /// A shallow copy is enough because every property is a value type or an enum; a member of
        /// reference type added later would be shared between copies.
        /// </summary>
        public AimProfile Clone() => (AimProfile)MemberwiseClone();

        /// <summary>
        /// Put every field inside its range, replace an unknown enum or a NaN with its default, and separate the two
        /// deadzones. Returns one line per change.
        /// </summary>
        public List<string> Clamp()
        {
            // Settings are fixed one at a time in catalog order, and the deadzone pair is checked
            // only after both have been put in range.
            var fixes = new List<string>();
            foreach (var s in Settings)
            {
                if (s.Kind == AimValueKind.Float)
                {
                    // The cast assumes the catalog getter boxes a float for every Float setting; a
                    // mismatched getter throws here.
                    var v = (float)s.Get(this);
                    // Math.Min and Math.Max pass NaN through, so NaN is replaced by the default
                    // first. An infinity clamps to Min or Max like any other value.
                    var ok = float.IsNaN(v) ? (float)s.Default : Math.Max(s.Min, Math.Min(s.Max, v));
                    // Equals rather than == so that a NaN that became the default counts as a
                    // change (NaN == NaN is false, but Equals treats NaN as equal to itself).
                    if (!ok.Equals(v))
                    {
                        s.Set(this, ok);
                        fixes.Add($"{s.Key} = {FormatFloat(v)} is out of range ({FormatFloat(s.Min)} to {FormatFloat(s.Max)}); using {FormatFloat(ok)}.");
                    }
                }
                else if (s.Kind == AimValueKind.Enum)
                {
                    var v = s.Get(this);
                    // Enum.IsDefined catches integer values cast into the enum that have no name,
                    // such as (CurveKind)7.
                    if (!Enum.IsDefined(s.EnumType, v))
                    {
                        s.Set(this, s.Default);
                        fixes.Add($"{s.Key} = {v} is not a known value; using {s.Default}.");
                    }
                }
            }

            // This runs after the per-field clamp. Example: Inner 0.9 and Outer 0.9 give Inner
            // 0.85. Only Inner moves; Outer is left as the user set it.
            if (InnerDeadzone > OuterDeadzone - MinDeadzoneGap)
            {
                // Outer is at least 0.1 after the clamp, so Outer minus the gap is at least 0.05.
                // Math.Max is a floor for Outer values below the gap.
                var ok = Math.Max(0f, OuterDeadzone - MinDeadzoneGap);
                fixes.Add($"InnerDeadzone {FormatFloat(InnerDeadzone)} must be at least {FormatFloat(MinDeadzoneGap)} below OuterDeadzone {FormatFloat(OuterDeadzone)}; using {FormatFloat(ok)}.");
                InnerDeadzone = ok;
            }

            return fixes;
        }

        /// <summary>Whether <c>other</c> would shape the stick exactly like this profile.</summary>
        public bool SameAs(AimProfile other) => Settings.All(s => SameValue(s, s.Get(this), s.Get(other)));

        /// <summary>
        /// The 1e-6 tolerance absorbs float round-trip noise, so a re-imported value does not count
        /// as a change. Non-float values use boxed Equals, which compares by value.
        /// </summary>
        internal static bool SameValue(AimSetting s, object a, object b) =>
            s.Kind == AimValueKind.Float ? Math.Abs((float)a - (float)b) <= 1e-6f : a.Equals(b);

        /// <summary>A float in a form that reads back bit-for-bit (round trip) and uses '.' regardless of locale.</summary>
        public static string FormatFloat(float f) => f.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The catalog of every setting: the JSON section round-trips it and the import compares with it.
        /// </summary>
        public static IReadOnlyList<AimSetting> Settings { get; } = new AimSetting[]
        {
            AimSetting.Bool("FrameRateIndependent", true,
                "Scale pad look by the frame time, so the stick turns the camera at the same speed at any frame rate " +
                "(vanilla turns faster the higher your fps). At 60 fps it feels exactly like vanilla; above 60 fps " +
                "the pad gets slower than vanilla. " + TurnRate.Describe(StickShaper.VanillaScale, 10f),
                p => p.FrameRateIndependent, (p, v) => p.FrameRateIndependent = v),
            AimSetting.Float("SensX", 1f, 0.1f, 5f,
                "Horizontal (yaw) pad look multiplier. Pad only: the mouse is never affected. 1 = vanilla.",
                p => p.SensX, (p, v) => p.SensX = v),
            AimSetting.Float("SensY", 1f, 0.1f, 5f,
                "Vertical (pitch) pad look multiplier. Pad only. 1 = vanilla.",
                p => p.SensY, (p, v) => p.SensY = v),
            AimSetting.Float("InnerDeadzone", VanillaInnerDeadzone, 0f, 0.9f,
                "Stick deflection below this does nothing. Vanilla 0.125. Lower it if small tilts should already " +
                "move the camera; raise it if the camera drifts. Must stay below OuterDeadzone.",
                p => p.InnerDeadzone, (p, v) => p.InnerDeadzone = v),
            AimSetting.Float("OuterDeadzone", VanillaOuterDeadzone, 0.1f, 1f,
                "Stick deflection at or above this counts as full tilt. Vanilla 0.925.",
                p => p.OuterDeadzone, (p, v) => p.OuterDeadzone = v),
            AimSetting.Enum("DeadzoneShape", DeadzoneShape.Radial,
                "Radial = on the stick's distance from the centre (vanilla). Axial = on each axis separately " +
                "(easier pure horizontal turns; the result is still limited to full tilt).",
                p => p.DeadzoneShape, (p, v) => p.DeadzoneShape = v),
            AimSetting.Enum("Curve", CurveKind.Linear,
                "Response curve. Linear = vanilla. Power = deflection^CurveExponent (above 1: finer small movements). " +
                "DualZone = the power curve up to CurveKnee, then a straight line up to full speed (fine aim and fast " +
                "turns).",
                p => p.Curve, (p, v) => p.Curve = v),
            AimSetting.Float("CurveExponent", 1f, 0.2f, 5f,
                "Exponent of the Power and DualZone curves. 1 = linear.",
                p => p.CurveExponent, (p, v) => p.CurveExponent = v),
            AimSetting.Float("CurveKnee", 0.5f, 0.05f, 0.95f,
                "DualZone only: deflection (after the deadzone) where the fine zone ends.",
                p => p.CurveKnee, (p, v) => p.CurveKnee = v),
            AimSetting.Bool("AccelEnabled", false,
                "Turn acceleration: holding the stick at the edge speeds the turn up after a delay.",
                p => p.AccelEnabled, (p, v) => p.AccelEnabled = v),
            AimSetting.Float("AccelThreshold", 0.9f, 0.1f, 1f,
                "Acceleration starts when the deflection (after the deadzone) is at least this.",
                p => p.AccelThreshold, (p, v) => p.AccelThreshold = v),
            AimSetting.Float("AccelDelay", 0.15f, 0f, 2f,
                "Seconds at the threshold before the boost starts.",
                p => p.AccelDelay, (p, v) => p.AccelDelay = v),
            AimSetting.Float("AccelRamp", 0.4f, 0f, 3f,
                "Seconds from no boost to the full boost (0 = instant).",
                p => p.AccelRamp, (p, v) => p.AccelRamp = v),
            AimSetting.Float("AccelMaxBoost", 1f, 0f, 4f,
                "Extra speed at full boost: 1 = up to twice as fast.",
                p => p.AccelMaxBoost, (p, v) => p.AccelMaxBoost = v),
            AimSetting.Bool("AccelYawOnly", true,
                "Boost only the horizontal turn (recommended).",
                p => p.AccelYawOnly, (p, v) => p.AccelYawOnly = v),
            AimSetting.Float("VehicleMult", 1f, 0.1f, 3f,
                "Pad look multiplier while seated in a vehicle (Cruiser).",
                p => p.VehicleMult, (p, v) => p.VehicleMult = v),
            AimSetting.Float("LadderMult", 1f, 0.1f, 3f,
                "Pad look multiplier while climbing a ladder.",
                p => p.LadderMult, (p, v) => p.LadderMult = v),
            AimSetting.Float("SpectateMult", 1f, 0.1f, 3f,
                "Pad look multiplier while dead (spectating).",
                p => p.SpectateMult, (p, v) => p.SpectateMult = v),
        };
    }

    /// <summary>One changed field; the import report shows these.</summary>
    public sealed class AimChange
    {
        /// <summary>
        /// A change holds display strings made by AimSetting.Format, not the values themselves.
        /// </summary>
        public AimChange(string key, string from, string to) => (Key, From, To) = (key, from, to);

        public string Key { get; }
        public string From { get; }
        public string To { get; }

        public override string ToString() => $"{Key}: {From} -> {To}";
    }

    /// <summary>The result of importing an aim profile: the imported values plus everything that was changed or ignored.</summary>
    public sealed class AimImport
    {
        /// <summary>
        /// The import fills both lists, and a caller reads them once Read returns.
        /// </summary>
        public List<AimChange> Changes { get; } = new List<AimChange>();
        public List<string> Warnings { get; } = new List<string>();

        internal AimImport(AimProfile result) => Result = result;

        public AimProfile Result { get; }
        public bool HasChanges => Changes.Count > 0;
    }
}
