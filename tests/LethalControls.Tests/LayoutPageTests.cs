/*
 * Drives the layout page through the host as a player would, with keys, pad buttons and clicks,
 * then reads the printed screens. The tests cover which contexts the page shows and picks itself,
 * how binds sharing a key are marked, and which events open and close the page. They also check
 * that input held back while the page is open reaches the game after it closes. In callouts, '!'
 * marks a conflict and '?' a possible clash with a mod whose map is only guessed.
 */
using System.IO;
using Xunit;

namespace LethalControls.Tests;

/// <summary>The layout page through the host, as a player meets it (jobs 2 to 7).</summary>
public class LayoutPageTests
{
    /// <summary>
    /// The test assembly itself is passed with --with, and runs that do so list an OtherMod Shout
    /// bind.
    /// </summary>
    private static readonly string OtherMod = Path.Combine(System.AppContext.BaseDirectory, "LethalControls.Tests.dll");

    [Fact]
    public void F5InALobbyShowsThePadPageAndBlocksMoveAndJumpUntilClosed()
    {
        // Pad A is pressed once with the page open and once after Close. Only the second press
        // makes the player jump and the mod shout.
        var output = HostRun.Run("game lobby\nkey f5\nscreen\npad buttonSouth\nclick Close\npad buttonSouth", "--with", OtherMod);
        var screen = HostRun.After(output, "screen");
        Assert.Contains("CONTROLLER LAYOUT", screen);
        Assert.Contains("[x] On foot", screen);
        Assert.Contains("[x] Emotes", screen);
        Assert.Contains("[ ] Cruiser (driving)", screen);
        Assert.Contains("callout right: A | ? Jump | ? OtherMod: Shout", screen);
        Assert.Contains("callout left: LB | Inspect item", screen);
        Assert.Contains("callout right: Right stick | Look", screen);
        Assert.Contains("Contexts: On foot, Emotes (auto: on foot)   |   Icons: XboxGlyphs", screen);
        var whileOpen = screen.Substring(0, screen.IndexOf("> click Close"));
        Assert.DoesNotContain("the player jumps", whileOpen);
        Assert.DoesNotContain("shout", whileOpen);
        Assert.Contains("[Game] the player jumps", HostRun.After(output, "click Close"));
        Assert.Contains("[Info: OtherMod] shout", HostRun.After(output, "click Close"));
    }

    [Fact]
    public void TheContextsFollowWhatThePlayerIsDoingAndTheHotkeyWaitsAtTheTerminal()
    {
        // Auto contexts follow the game state: dead picks Spectating and build mode picks the
        // build context. At the terminal, F5 does not open the page.
        Assert.Contains("Contexts: Spectating (auto: dead)", HostRun.Screens(HostRun.Run("game lobby\ngame dead\nkey f5\nscreen"))[0]);
        Assert.Contains("Contexts: Ship build mode (auto: in build mode)", HostRun.Screens(HostRun.Run("game lobby\ngame build\nkey f5\nscreen"))[0]);
        Assert.DoesNotContain("CONTROLLER LAYOUT", HostRun.Screens(HostRun.Run("game lobby\ngame terminal\nkey f5\nscreen"))[0]);
    }

    [Fact]
    public void TheKeyboardTabAndTheTogglesChangeWhatIsListed()
    {
        // The keyboard tab lists F5 for LethalControls. After ticking Cruiser by hand and clicking
        // LethalControls, Auto is off, W also shows Drive / steer, and the F5 row is gone.
        var output = HostRun.Run("game lobby\nkey f5\nclick Keyboard & mouse\nscreen\nclick Ctx_Cruiser\nclick LethalControls\nscreen");
        var kbm = HostRun.After(output, "click Keyboard & mouse");
        Assert.Contains("(Keyboard & mouse) disabled", kbm);
        Assert.Contains("(Space | Jump)", kbm);
        Assert.Contains("(F5 | LethalControls: Open controller layout,  LethalControls: Open controller layout)", kbm);
        var after = HostRun.After(output, "click LethalControls");
        Assert.Contains("[ ] Auto (what I'm doing)", after);
        Assert.Contains("[x] Cruiser (driving)", after);
        Assert.Contains("(W | Move (up),  Drive / steer (up))", after);
        Assert.DoesNotContain("F5", after);
        Assert.Contains("Contexts: On foot, Cruiser (driving), Emotes   |", after);
    }

    [Fact]
    public void TwoActionsOnOneKeyAreAConflictAndAGuessedModMapIsOnlyPossible()
    {
        // By default, Use and Use item share the right trigger without a conflict.
        var before = HostRun.Screens(HostRun.Run("game lobby\nkey f5\nscreen"))[0];
        Assert.Contains("callout right: Use | Use item", before);
        Assert.Contains("No conflicts", before);

        // Crouch bound onto pad A joins Jump there, which makes one conflict. On the keyboard tab
        // the mod's Shout shares Space with Jump, which counts only as possible; F5 stays
        // unmarked.
        var output = HostRun.Run("game lobby\nbind Crouch <Gamepad>/buttonSouth\nkey f5\nscreen\nclick Keyboard & mouse\nscreen", "--with", OtherMod);
        var (pad, kbm) = (HostRun.Screens(output)[0], HostRun.Screens(output)[1]);
        Assert.Contains("callout right: A | ! Crouch | ! Jump | ? OtherMod: Shout", pad);
        Assert.Contains("1 conflict (red)", pad);
        Assert.Contains("(? Space | ? Jump,  ? OtherMod: Shout)", kbm);
        Assert.Contains("(F5 | LethalControls: Open controller layout", kbm);
        Assert.Contains("No conflicts, 1 possible (amber: a mod map not sorted into a situation)", kbm);
    }

    [Fact]
    public void TheKeybindMenuGetsOneButtonThatOpensThePage()
    {
        // Entering the remap menu three times still leaves one Controller layout button, and F5
        // there opens nothing. The button opens the page on the menu's current tab, and buttonEast
        // closes it.
        var output = HostRun.Run("game lobby\ngame remap\ngame remap\ngame remap\nkey f5\nscreen\nclick > Controller layout\nscreen\npad buttonEast\nscreen");
        var menu = HostRun.After(output, "key f5");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(menu.Substring(0, menu.IndexOf("> click")), "Controller layout"));
        Assert.DoesNotContain("CONTROLLER LAYOUT", menu.Substring(0, menu.IndexOf("> click")));
        var opened = HostRun.After(output, "click > Controller layout");
        Assert.Contains("Keybind menu open: showing its current Global/Local tab", opened.Substring(0, opened.IndexOf("> pad")));
        Assert.DoesNotContain("CONTROLLER LAYOUT", HostRun.After(output, "pad buttonEast"));

        // With InjectButtons false, no button is added.
        var off = HostRun.Run("config Menu InjectButtons false\ngame lobby\ngame remap\nscreen");
        Assert.DoesNotContain("Controller layout", HostRun.After(off, "screen"));
    }

    [Fact]
    public void DrivingOutOfParkOpensThePageOncePerLobby()
    {
        // With auto-open on, parking opens nothing and driving opens the page with the Cruiser
        // context picked. After escape, parking and driving again in the same lobby no longer open
        // it.
        var screens = HostRun.Screens(HostRun.Run("config Layout AutoOpenInVehicle true\ngame lobby\ngame park\nframes 40\nscreen\n"
            + "game drive\nframes 40\nscreen\nkey escape\ngame park\nframes 40\ngame drive\nframes 40\nscreen"));
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[0]);
        Assert.Contains("Contexts: Cruiser (driving) (auto: driving)", screens[1]);
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[2]);
    }

    [Fact]
    public void LeavingTheLobbyASceneChangeOrTheGameClosingItsMenuClosesThePage()
    {
        // Screens appear in this order: after the quick menu opens, after leaving, after F5
        // outside a game, after rejoining a lobby, and after escape. Only the third shows the
        // page, with its not-in-a-game context.
        var output = HostRun.Run("game lobby\nkey f5\ngame quickmenu\nscreen\nkey f5\ngame leave\nscreen\nkey f5\nscreen\ngame lobby\nscreen\n"
            + "key f5\nkey escape\nscreen\npad buttonSouth");
        var screens = HostRun.Screens(output);
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[0]);
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[1]);
        Assert.Contains("(auto: not in a game)", screens[2]);
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[3]);
        // Escape closes the page, and the game's quick menu reports closing but never opening. The
        // final pad A then reaches the game as a jump.
        var escape = HostRun.After(output, "key escape");
        Assert.Contains("[Game] quick menu closed", escape);
        Assert.DoesNotContain("quick menu opened", escape);
        Assert.DoesNotContain("CONTROLLER LAYOUT", screens[4]);
        Assert.Contains("[Game] the player jumps", escape);
    }
}
