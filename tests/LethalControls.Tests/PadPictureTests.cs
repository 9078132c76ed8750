/*
 * Tests the gamepad picture in two ways. An end-to-end host script opens the controller tab and
 * reads the captured screen text. Direct calls check PadLayout.Resolve, which places a control
 * path as a point with a callout side; CalloutLayout.Distribute, which spaces labels along one
 * axis; and PadArt.Render, which returns RGBA bytes. The Resolve checks compare positions only
 * against each other, so no exact coordinate is fixed by them.
 */
using System.Linq;
using LethalControls.Core;
using Xunit;

namespace LethalControls.Tests;

/// <summary>The pad picture: the controller tab through the host, then Resolve's, Distribute's and Render's rules.</summary>
public class PadPictureTests
{
    [Fact]
    public void TheControllerTabPutsACalloutBesideEachPlacedControlAndListsTheRest()
    {
        // Jump is bound to the touchpad, a control with no place in the picture, so it must be
        // listed under Other controls rather than get a callout.
        var output = HostRun.Run("config Layout GlyphStyle PlayStation\ngame lobby\nbind Jump <Gamepad>/touchpadButton\nkey f5\nscreen");
        var screen = HostRun.Screens(output)[0];
        Assert.Contains("callout left: L1 | Inspect item", screen);
        Assert.Contains("callout right: Circle | Drop item", screen);
        Assert.Contains("callout left: Left stick | Move", screen);
        Assert.Contains("Other controls\nTouchpad: Jump", screen);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void SlotsFollowTheFaceAndSideAndPartsShareTheirParentsPlace()
    {
        // A part of a control, such as a stick direction, resolves to the same point as the
        // control it belongs to.
        var stick = PadLayout.Resolve("<Gamepad>/leftStick", GlyphStyle.Xbox);
        var up = PadLayout.Resolve("<Gamepad>/leftStick/up", GlyphStyle.Xbox);
        Assert.Equal((stick.X, stick.Y), (up.X, up.Y));
        Assert.Equal(CalloutSide.Left, stick.Side);
        Assert.Equal(CalloutSide.Right, PadLayout.Resolve("<Gamepad>/buttonSouth", GlyphStyle.Xbox).Side);
        // A face button named by a letter path also resolves, and also to the right side.
        Assert.Equal(CalloutSide.Right, PadLayout.Resolve("<Gamepad>/b", GlyphStyle.Xbox).Side);
        var dpadXbox = PadLayout.Resolve("<Gamepad>/dpad", GlyphStyle.Xbox);
        var dpadPs = PadLayout.Resolve("<Gamepad>/dpad", GlyphStyle.PlayStation);
        // A larger Y reads as lower here, so "below" means a greater Y.
        Assert.True(dpadXbox.Y > stick.Y, "Xbox: the d-pad sits below the left stick");
        Assert.True(dpadPs.Y < PadLayout.Resolve("<Gamepad>/leftStick", GlyphStyle.PlayStation).Y, "PlayStation: the d-pad sits above");
        // D-pad directions, unlike stick parts, are offset from the d-pad centre toward their own
        // direction.
        Assert.True(PadLayout.Resolve("<Gamepad>/dpad/up", GlyphStyle.Xbox).Y < dpadXbox.Y);
        Assert.True(PadLayout.Resolve("<Gamepad>/dpad/left", GlyphStyle.Xbox).X < dpadXbox.X);
        Assert.True(PadLayout.Resolve("<Gamepad>/buttonNorth", GlyphStyle.Xbox).Y < PadLayout.Resolve("<Gamepad>/buttonSouth", GlyphStyle.Xbox).Y);
        Assert.True(PadLayout.Resolve("<Gamepad>/leftTrigger", GlyphStyle.Xbox).Y < PadLayout.Resolve("<Gamepad>/leftShoulder", GlyphStyle.Xbox).Y);
        // A control with no slot, or any path that is not a gamepad path, resolves to null.
        Assert.Null(PadLayout.Resolve("<Gamepad>/touchpadButton", GlyphStyle.Xbox));
        Assert.Null(PadLayout.Resolve("<Keyboard>/space", GlyphStyle.Xbox));
    }

    /// <summary>
    /// The arguments read as target centres, heights, lower bound, upper bound and gap.
    /// Neighbouring centres must stay half of each height plus the gap apart, here 25 + 10 + 25 =
    /// 60. Each centre also stays half its height inside the bounds. For example, 200 and 200
    /// become 170 and 230.
    /// </summary>
    [Fact]
    public void CalloutsKeepOrderAndGapsInsideTheBoundsAsNearTheirTargetsAsPossible()
    {
        // Apart already: each at its target.
        Assert.Equal(new[] { 100f, 300f }, CalloutLayout.Distribute(new[] { 100f, 300f }, new[] { 50f, 50f }, 0f, 1000f, 10f));
        // Two wanting one place spread evenly around it.
        Assert.Equal(new[] { 170f, 230f }, CalloutLayout.Distribute(new[] { 200f, 200f }, new[] { 50f, 50f }, 0f, 1000f, 10f));
        // Pushed in from the edges.
        Assert.Equal(new[] { 25f, 85f }, CalloutLayout.Distribute(new[] { 0f, 10f }, new[] { 50f, 50f }, 0f, 1000f, 10f));
        // The last centre is held at 1000 - 25 = 975, and the one before it sits 60 above, at 915.
        Assert.Equal(new[] { 915f, 975f }, CalloutLayout.Distribute(new[] { 990f, 1000f }, new[] { 50f, 50f }, 0f, 1000f, 10f));
        // Too many to fit: they start at the top, still in order and apart.
        var tight = CalloutLayout.Distribute(new[] { 50f, 50f, 50f }, new[] { 50f, 50f, 50f }, 0f, 100f, 10f);
        // Three labels need centres from 25 to 145, but the range ends at 100, so the upper bound
        // gives way while the order and the 60 spacing hold.
        Assert.Equal(new[] { 25f, 85f, 145f }, tight);
    }

    [Fact]
    public void RenderDrawsAnOutlineOfTheRightSizeAndEachFaceItsOwn()
    {
        var palette = new PadPalette { Line = new Rgba(1f, 0.5f, 0f, 1f) };
        // At a width of 200 the picture is 128 tall.
        int w = 200, h = PadArt.HeightFor(w);
        Assert.Equal(128, h);
        var xbox = PadArt.Render(w, GlyphStyle.Xbox, palette, false);
        // Each pixel is four bytes, with alpha at offset 3, so the first pixel's alpha is byte 3.
        Assert.Equal(w * h * 4, xbox.Length);
        Assert.Equal(0, xbox[3]);
        // The body's centre is inside the outline: transparent.
        Assert.Equal(0, xbox[((h / 2) * w + w / 2) * 4 + 3]);
        // At least one fully opaque pixel, the drawn outline, must exist.
        Assert.Contains(Enumerable.Range(0, w * h).Select(i => xbox[i * 4 + 3]), a => a == 255);
        Assert.NotEqual(xbox, PadArt.Render(w, GlyphStyle.PlayStation, palette, false));
        var flipped = PadArt.Render(w, GlyphStyle.Xbox, palette, true);
        // The flip flag reverses the row order, so the unflipped last row equals the flipped first
        // row.
        Assert.Equal(xbox.Skip((h - 1) * w * 4).Take(w * 4), flipped.Take(w * 4));
    }
}
