/*
 * Checks stick aim in two ways. Whole host runs drive the right stick through the patched look
 * method and read the printed yaw. Direct calls into Curves, StickShaper, ProcessorString and
 * AimProfile pin the deadzone remap, the curve shapes, acceleration timing, frame-time scaling,
 * context multipliers and clamping with worked numbers.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LethalControls.Core.Aim;
using Xunit;

namespace LethalControls.Tests;

/// <summary>Stick aim: the job through the patched game method (job 8), then the shaping rules.</summary>
public class AimTests
{
    /// <summary>
    /// Collects the yaw of every "look: yaw ... pitch" line in printed order, so each look command
    /// adds one entry.
    /// </summary>
    private static string[] Looks(string output) => Regex.Matches(output, @"look: yaw (\S+) pitch").Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void TheRightStickTurnFollowsTheAimProfileAndEditsApplyLive()
    {
        // SensX 2 doubles the turn to 5.25, and Enabled false falls back to vanilla 2.625. An
        // inner deadzone pushed to 0.95 is pulled back but still covers the 0.5 tilt, so the turn
        // is 0. Driving with VehicleMult 2 doubles SensX 2 again to 10.5. Mouse 10 gives 10 x
        // 0.008 x 10 = 0.8, with neither multiplier applied.
        var output = HostRun.Run("game lobby\nstick right 0.5 0\nframes 2\nlook\nconfig Aim SensX 2\nframes 1\nlook\n"
            + "config Aim Enabled false\nframes 1\nlook\nconfig Aim Enabled true\nconfig Aim InnerDeadzone 0.95\nframes 1\nlook\n"
            + "config Aim SensY 3\nconfig Aim InnerDeadzone 0.125\nconfig Aim VehicleMult 2\ngame drive\nframes 1\nlook\n"
            + "stick right 0 0\nmouse 10 0\nframes 1\nlook");
        // Vanilla: (0.5 - 0.125) / 0.8 of full tilt, x70, x0.008, x look sensitivity 10. The mouse is left as it is.
        Assert.Equal(new[] { "2.625", "5.25", "2.625", "0", "10.5", "0.8" }, Looks(output));
        Assert.Single(Regex.Matches(output, "aim: config adjusted for this session: InnerDeadzone 0.9 must be at least 0.05 below OuterDeadzone 0.925"));
    }

    [Fact]
    public void NoHookWithPatchLookInputOffAndFrameTimeScalingOffWithSensitivityFix()
    {
        var folder = HostRun.NewFolder();
        // This run only writes the config, and the next run in the same folder reads it.
        // PatchLookInput false leaves look unhooked, so SensX 2 has no effect and the turn is
        // vanilla 2.625.
        HostRun.RunIn(folder, "config Aim PatchLookInput false\nconfig Aim SensX 2");
        var unhooked = HostRun.RunIn(folder, "game lobby\nstick right 0.5 0\nframes 2\nlook");
        Assert.Contains("aim: PatchLookInput = false; the look hook is not installed (vanilla pad look).", unhooked);
        Assert.DoesNotContain("look hook installed", unhooked);
        Assert.Equal(new[] { "2.625" }, Looks(unhooked));

        // Full tilt gives 1 x 70 x 0.008 x 10 = 5.6, the vanilla figure, because frame-time
        // scaling is off for the session.
        var withFix = HostRun.Run("game lobby\nstick right 1 0\nframes 2\nlook", "--with", "SensitivityFix");
        Assert.Contains("aim: SensitivityFix is installed and already scales look by frame time; FrameRateIndependent is off for this session.", withFix);
        Assert.Equal(new[] { "5.6" }, Looks(withFix));
    }

    /// <summary>
    /// With inner 0.125 and outer 0.925, 0.1 lies inside the deadzone. 0.525 maps to (0.525 -
    /// 0.125) / 0.8 = 0.5, and 0.95 lies past the outer edge.
    /// </summary>
    [Theory]
    [InlineData(0.1f, 0f)]
    [InlineData(0.525f, 0.5f)]
    [InlineData(0.95f, 1f)]
    public void TheDeadzoneRemapIsZeroInsideFullOutsideAndLinearBetween(float value, float expected) =>
        Assert.Equal(expected, Curves.Remap(value, 0.125f, 0.925f), 4);

    [Fact]
    public void RadialKeepsDirectionWhileAxialJudgesEachAxisAndStaysWithinFullTilt()
    {
        var diagonal = new Vector2f(0.6f, 0.1f);
        var radial = Curves.Radial(diagonal, 0.125f, 0.925f);
        // Radial shaping keeps the 6:1 axis ratio. Axial shaping zeroes Y, because 0.1 alone is
        // under 0.125.
        Assert.Equal(0.6f / 0.1f, radial.X / radial.Y, 3);
        var axial = Curves.Axial(diagonal, 0.125f, 0.925f);
        Assert.Equal(0f, axial.Y);
        // Full X and full Y would give length about 1.414, but the result is held to 1.
        Assert.Equal(1f, Curves.ApplyAxial(new Vector2f(1f, 1f), CurveKind.Linear, 1f, 0.5f).Magnitude, 4);
    }

    [Fact]
    public void CurvesShapeSmallDeflectionsAndMeetFullTilt()
    {
        Assert.Equal(0.25f, Curves.Apply(0.5f, CurveKind.Power, 2f, 0.5f), 4);
        // DualZone: the power curve to the knee, then a straight line to (1, 1).
        Assert.Equal(0.0625f, Curves.Apply(0.25f, CurveKind.DualZone, 2f, 0.5f), 4);
        // With the knee at 0.5 the curve passes (0.5, 0.25), so 0.75 gives 0.25 + 0.25 x 1.5 =
        // 0.625.
        Assert.Equal(0.625f, Curves.Apply(0.75f, CurveKind.DualZone, 2f, 0.5f), 4);
        Assert.Equal(1f, Curves.Apply(1f, CurveKind.Power, 3f, 0.5f));
        Assert.Equal(0.3f, Curves.Apply(0.3f, CurveKind.Linear, 3f, 0.5f));
    }

    [Fact]
    public void AccelerationWaitsForTheDelayRampsAndResetsBelowTheThreshold()
    {
        var p = new AimProfile { AccelEnabled = true, AccelThreshold = 0.9f, AccelDelay = 0.1f, AccelRamp = 0.2f, AccelMaxBoost = 1f };
        var s = new AimState();
        // The first 0.1 s only reaches the delay, so there is no boost. The next 0.1 s is half the
        // 0.2 s ramp, giving 1.5. Another 0.5 s ends the ramp at 2. Input 0.5 is under the 0.9
        // threshold, so it gives 1 and resets the held time.
        Assert.Equal(1f, StickShaper.Accelerate(1f, p, 0.1f, ref s));
        Assert.Equal(1.5f, StickShaper.Accelerate(1f, p, 0.1f, ref s), 4);
        Assert.Equal(2f, StickShaper.Accelerate(1f, p, 0.5f, ref s), 4);
        Assert.Equal(1f, StickShaper.Accelerate(0.5f, p, 0.1f, ref s));
        Assert.Equal(0f, s.AccelHeld);
    }

    [Fact]
    public void AFrameIsShapedOnceAndAGapStartsTheAccelerationOver()
    {
        var p = new AimProfile { AccelEnabled = true, AccelDelay = 0f, AccelRamp = 1f };
        var s = new AimState();
        var full = new Vector2f(1f, 0f);
        // Frame 10 shaped twice returns the same value and counts its 0.05 s once, so frame 11
        // brings the held time to 0.1. Frame 20 comes after a gap and starts over at 0.05.
        var first = StickShaper.ShapeFrame(full, p, 0.05f, 10, ref s, AimContext.OnFoot, StickShaper.VanillaScaleVector);
        Assert.Equal(first, StickShaper.ShapeFrame(full, p, 0.05f, 10, ref s, AimContext.OnFoot, StickShaper.VanillaScaleVector));
        StickShaper.ShapeFrame(full, p, 0.05f, 11, ref s, AimContext.OnFoot, StickShaper.VanillaScaleVector);
        Assert.Equal(0.1f, s.AccelHeld, 4);
        StickShaper.ShapeFrame(full, p, 0.05f, 20, ref s, AimContext.OnFoot, StickShaper.VanillaScaleVector);
        Assert.Equal(0.05f, s.AccelHeld, 4);
    }

    [Fact]
    public void FrameTimeScalingAndContextMultipliersScaleTheTurn()
    {
        var p = new AimProfile { LadderMult = 0.5f, SpectateMult = 3f };
        var s = new AimState();
        var full = new Vector2f(1f, 0f);
        // The turn is 70 at 1/60 s and scales with frame time: 35 at 1/120 s and 210 at 1/20 s. A
        // whole second also gives 210, so the factor stops at 3.
        Assert.Equal(70f, StickShaper.Shape(full, p, 1f / 60f, ref s).X, 3);
        Assert.Equal(35f, StickShaper.Shape(full, p, 1f / 120f, ref s).X, 3);
        Assert.Equal(70f * 3f, StickShaper.Shape(full, p, 1f / 20f, ref s).X, 3);
        Assert.Equal(70f * 3f, StickShaper.Shape(full, p, 1f, ref s).X, 3);
        Assert.Equal(35f, StickShaper.Shape(full, p, 1f / 60f, ref s, AimContext.Ladder, StickShaper.VanillaScaleVector).X, 3);
        // An earlier flag wins: all three set gives Spectating, and clearing the first gives
        // Ladder.
        Assert.Equal(AimContext.Spectating, StickShaper.ContextOf(true, true, true));
        Assert.Equal(AimContext.Ladder, StickShaper.ContextOf(false, true, true));
        Assert.Equal(Vector2f.Zero, StickShaper.Shape(new Vector2f(float.NaN, 0f), p, 0.016f, ref s));
    }

    [Fact]
    public void TheLookScaleComesFromScaleVector2AndInvertVector2()
    {
        Assert.True(ProcessorString.TryGetLookScale("ScaleVector2(x=70,y=70),InvertVector2(invertX=false),Clamp(min=0)", out var scale, out var ignored, out _));
        // InvertVector2 with invertX false flips only Y. Clamp plays no part in the scale and is
        // returned in the ignored list.
        Assert.Equal(new Vector2f(70f, -70f), scale);
        Assert.Equal(new[] { "Clamp(min=0)" }, ignored);
        Assert.False(ProcessorString.TryGetLookScale("ScaleVector2(x=2", out _, out _, out var error));
        Assert.Contains("missing ')'", error);
    }

    [Fact]
    public void ClampFixesRangesUnknownValuesAndTheDeadzonePair()
    {
        var p = new AimProfile { SensX = 9f, SensY = float.NaN, Curve = (CurveKind)7, InnerDeadzone = 0.9f, OuterDeadzone = 0.9f };
        var fixes = p.Clamp();
        // Four fixes happen: SensX 9 drops to 5, a NaN SensY becomes 1, an undefined curve becomes
        // Linear, and the inner deadzone moves to 0.05 below the outer 0.9.
        Assert.Equal(5f, p.SensX);
        Assert.Equal(1f, p.SensY);
        Assert.Equal(CurveKind.Linear, p.Curve);
        Assert.Equal(0.85f, p.InnerDeadzone, 4);
        Assert.Equal(4, fixes.Count);
        Assert.Empty(new AimProfile().Clamp());
    }
}
