/*
 * Tests terminal favourites in two ways. Scripted host runs hold the north pad button to open the
 * radial, aim with the right stick or d-pad, and release to run; they then check the terminal log
 * and captured screens. These runs include refusals while a prompt, a ClickableTerminal window or
 * an InteractiveTerminalAPI app is open. Direct checks then cover FavoritesConfig parsing,
 * QuantityPolicy's buy cap, TransmitPreset text and cooldown, RadialLayout's slot choice and
 * InjectPlan's splice of text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LethalControls.Core.Favorites;
using Xunit;

namespace LethalControls.Tests;

/// <summary>Terminal favourites: the jobs through the host (9 to 11), then the rules they rest on.</summary>
public class TerminalTests
{
    /// <summary>Hold Y until the radial opens, point, release.</summary>
    private static string Pick(string control) =>
        "pad buttonNorth down\nframes 30\n" + control + "\nframes 2\npad buttonNorth up\nstick right 0 0\npad dpad/down up\nframes 2\n";

    /// <summary>
    /// With 8 slots, a stick at (0, 1) picks slot 0, as the SlotFromStick check below shows.
    /// </summary>
    private const string Up = "stick right 0 1";
    private const string Down = "stick right 0 -1";

    [Fact]
    public void TheRadialRunsThePickedFavouriteInTheTerminal()
    {
        // Screens are taken with the radial open and after a release that runs the command.
        // Pressing buttonEast before release cancels. Pick("frames 1") leaves the stick centred. A
        // d-pad down pick lands on a transmit entry, which the lobby ship cannot send.
        var output = HostRun.Run("game lobby\ngame terminal\npad buttonNorth down\nframes 30\n" + Up + "\nframes 2\nscreen\npad buttonNorth up\nstick right 0 0\nframes 2\nscreen\n"
            + "pad buttonNorth down\nframes 30\n" + Up + "\nframes 2\npad buttonEast\npad buttonNorth up\nstick right 0 0\nframes 2\n"
            + Pick("frames 1") + "screen\n" + Pick("pad dpad/down down") + "screen");
        var screens = HostRun.Screens(output);
        Assert.Contains("view monitor\nscan\nswitch\nTX: GO BACK\nTX: HURRY\nTX: DANGER\nTX: LOOT SHIP\nview monitor\nrelease to run, B cancels", screens[0]);
        Assert.Contains("[Terminal] > view monitor", output);
        Assert.Contains("Ran: view monitor", screens[1]);
        // Exactly one command line reaches the terminal: the cancelled pick and the empty pick add
        // none.
        Assert.Single(Regex.Matches(output, @"\[Terminal\] > "));
        Assert.Contains("Nothing picked.", screens[2]);
        Assert.Contains("Not sent: the ship has no signal translator.", screens[3]);
    }

    [Fact]
    public void RunsAreRefusedWhileTheTerminalOrAnotherModHoldsItAndGoThroughClickableTerminalsPage()
    {
        // In order: a pick is refused while the terminal waits on CONFIRM, and clicking CONFIRM
        // completes the order. Two transmit picks in a row hit the cooldown. Later picks run scan
        // through ClickableTerminal's page and are refused while its TRANSMIT window is open.
        // After MENU, a pick opens the lgu app, and the next pick is refused inside it.
        var output = HostRun.Run("config Terminal Favorites \"buy signal translator|lgu|scan\"\ngame lobby\ngame terminal\n"
            + Pick(Up) + Pick(Up) + "click CONFIRM\n" + Pick(Down) + Pick(Down) + "screen\n"
            + "click MONITOR\n" + Pick("stick right 1 -0.3") + "click TRANSMIT\n" + Pick("stick right 1 -0.3") + "screen\n"
            + "click Close TRANSMIT\nclick MENU\n" + Pick("stick right 0.78 0.62") + Pick("stick right 1 -0.3") + "screen",
            "--with", "ClickableTerminal", "--with", "InteractiveTerminalAPI");
        var screens = HostRun.Screens(output);
        Assert.Contains("terminal: refused \"buy signal translator\": the terminal is waiting for an answer (CONFIRM / DENY): answer it first, favorites never confirm", output);
        Assert.Contains("[Terminal] Ordered 1 signal translator.", output);
        Assert.Contains("[SignalTranslator] HURRY", output);
        Assert.Contains("Not sent: the signal translator is busy (8 s between messages).", screens[0]);
        Assert.Contains("terminal: ran \"scan\" through ClickableTerminal (its page takes typed text)", output);
        Assert.Contains("[ClickableTerminal] submit: scan", output);
        Assert.Contains("Not run: a ClickableTerminal window (TRANSMIT, a name or code entry...) is open: close it first.", screens[1]);
        Assert.Contains("[InteractiveTerminalAPI] Lategame Upgrades opened", output);
        Assert.Contains("Not run: an InteractiveTerminalAPI app (e.g. Lategame Upgrades) is open: leave it first.", screens[2]);
    }

    [Fact]
    public void ClickableTerminalsModsPageGetsEachFavouriteOnce()
    {
        var output = HostRun.Run("game lobby\ngame leave\ngame lobby", "--with", "ClickableTerminal");
        // Leaving and rejoining the lobby must not add the entries again. The count of 7 is the 3
        // default commands plus the 4 default presets.
        Assert.Single(Regex.Matches(output, "terminal: added 7 entries to ClickableTerminal's MODS page"));
        Assert.Contains("[ClickableTerminal] MODS page: transmit LOOT SHIP -> transmit LOOT SHIP (7 entries)", output);
        Assert.DoesNotContain("(8 entries)", output);
    }

    [Fact]
    public void BadFavouritesAreSkippedAndBuyAmountsClampToTheCap()
    {
        // Favorites is changed to "switch" mid-game, and the next terminal visit runs it, so the
        // edit is read again.
        var output = HostRun.Run("config Terminal Favorites \"buy 50 shovel|view <b>|scan\"\nconfig Terminal TransmitPresets \"TOO LONG TEXT|OK\"\ngame lobby\ngame terminal\n"
            + Pick(Up) + "key escape\nconfig Terminal Favorites \"switch\"\ngame terminal\n" + Pick(Up));
        Assert.Contains("terminal: \"buy 50 shovel\": the game buys at most 10 per command; using 10.", output);
        Assert.Contains("terminal: Favorite \"view <b>\" skipped: it contains control characters or '<' / '>'.", output);
        Assert.Contains("terminal: Transmit preset \"TOO LONG TEXT\" skipped: 13 characters, but only 9 reach the crew", output);
        Assert.Contains("[Terminal] > buy 10 shovel", output);
        Assert.Contains("[Terminal] > switch", output);

        // These limits match QuantityPolicy.Cap below: 500 is held to 100, and 3 is raised to 10.
        Assert.Contains("buy limit 24", HostRun.Run("game lobby", "--with", "GeneralImprovements"));
        Assert.Contains("buy limit 100", HostRun.Run("config Mechanics DropShipItemLimit 500\ngame lobby", "--with", "GeneralImprovements"));
        Assert.Contains("buy limit 10", HostRun.Run("config Mechanics DropShipItemLimit 3\ngame lobby", "--with", "GeneralImprovements"));
    }

    [Fact]
    public void FavouritesAreNormalisedDedupedAndOrderedCommandsFirst()
    {
        // Case and runs of spaces are folded, so the first two entries collapse into one. Empty
        // entries are dropped. The preset HURRY duplicates the listed transmit, so only GO BACK is
        // added after it.
        var set = FavoritesConfig.Parse("  View   Monitor |view monitor|transmit HURRY|| scan ", "HURRY|GO BACK");
        Assert.Equal(new[] { "view monitor", "scan" }, set.Commands.Select(f => f.Command));
        Assert.Equal(new[] { "transmit HURRY", "transmit GO BACK" }, set.Transmits.Select(f => f.Command));
        Assert.Equal(new[] { "view monitor", "scan", "transmit HURRY", "transmit GO BACK" }, set.Radial.Select(f => f.Command));
        Assert.Empty(set.Warnings);

        // 7 commands plus 2 presets make 9 entries, one more than the radial's 8 slots.
        var many = FavoritesConfig.Parse("a1|a2|a3|a4|a5|a6|a7", "B1|B2");
        Assert.Equal(8, many.Radial.Count);
        Assert.Contains("9 favorites and presets, but the radial has 8 slots; the last 1 are only in ClickableTerminal's MODS page.", many.Warnings);
    }

    [Theory]
    [InlineData("de scan", "would answer a CONFIRM/DENY prompt")]
    [InlineData("...", "only punctuation")]
    [InlineData("buy 99999999999 shovel", "can't read its number")]
    [InlineData("a b c d e f", "more than 5 words")]
    public void AFavouriteTheGameWouldMisreadIsRefused(string raw, string problem)
    {
        // The second out value carries the reason for each refusal.
        Assert.False(FavoritesConfig.TryNormalize(raw, 10, out _, out var why, out _));
        Assert.Contains(problem, why);
    }

    [Fact]
    public void TheBuyCapAndItsClampFollowTheConfiguredLimit()
    {
        // With no limit given the cap is 10. A limit is raised to at least 10 and held to at most
        // 100.
        Assert.Equal(10, QuantityPolicy.Cap(null));
        Assert.Equal(10, QuantityPolicy.Cap(3));
        Assert.Equal(100, QuantityPolicy.Cap(500));
        Assert.Equal(42, QuantityPolicy.Cap(42));
        // Only a buy amount above the cap is rewritten, with a note. "view 25" is not a buy, so it
        // passes unchanged.
        Assert.Equal("buy 10 shovel", QuantityPolicy.Clamp("buy 25 shovel", 10, out var note));
        Assert.NotNull(note);
        Assert.Equal("view 25", QuantityPolicy.Clamp("view 25", 10, out _));
    }

    [Fact]
    public void PresetsAreCheckedAndTheTranslatorWaitsEightSeconds()
    {
        // Trimming and collapsing inner spaces is applied; punctuation is rejected.
        Assert.True(TransmitPreset.TryParse(" LOOT   SHIP ", out var text, out _));
        Assert.Equal("LOOT SHIP", text);
        Assert.False(TransmitPreset.TryParse("GO!", out _, out var problem));
        Assert.Contains("letters, digits and spaces only", problem);
        // A gap of exactly 8 seconds still counts as cooling down, while 8.01 does not.
        Assert.True(TransmitPreset.IsCoolingDown(10f, 2f));
        Assert.False(TransmitPreset.IsCoolingDown(10.01f, 2f));
    }

    [Fact]
    public void TheStickKeepsItsSlotWithinTheHysteresisAndTheDpadPicksCardinals()
    {
        // 8 slots make each slot 45 degrees wide, with slot 0 straight up. A stick at (0.1, 0.1)
        // is too short to pick any slot.
        Assert.Equal(0, RadialLayout.SlotFromStick(0f, 1f, 8, null));
        Assert.Null(RadialLayout.SlotFromStick(0.1f, 0.1f, 8, null));
        // 25 degrees is past slot 0's half width (22.5) but within the hysteresis.
        float x = (float)System.Math.Sin(25 * System.Math.PI / 180), y = (float)System.Math.Cos(25 * System.Math.PI / 180);
        // With slot 0 already held, the stick stays on it; with nothing held, the same angle gives
        // slot 1.
        Assert.Equal(0, RadialLayout.SlotFromStick(x, y, 8, 0));
        Assert.Equal(1, RadialLayout.SlotFromStick(x, y, 8, null));
        // With 8 slots, the second flag alone gives slot 4, opposite slot 0. The first and fourth
        // flags together give slot 1. No flags keep the held slot 3.
        Assert.Equal(4, RadialLayout.SlotFromDpad(false, true, false, false, 8, 0));
        Assert.Equal(1, RadialLayout.SlotFromDpad(true, false, false, true, 8, null));
        Assert.Equal(3, RadialLayout.SlotFromDpad(false, false, false, false, 8, 3));
    }

    [Fact]
    public void TheCommandReplacesTheTypedTailOfTheScreen()
    {
        // The last 2 characters are taken as typed and replaced, and TextAdded equals the length
        // of "scan".
        var r = InjectPlan.Plan("abc>sc", 2, "scan");
        Assert.Equal("abc>scan", r.Text);
        Assert.Equal(4, r.TextAdded);
        // A count larger than the text replaces all of it.
        Assert.Equal("scan", InjectPlan.Plan("ab", 99, "scan").Text);
    }
}
