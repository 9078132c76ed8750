/*
 * Checks the context table behind the layout page: the embedded vanilla map, the situations each
 * bind row is used in, the labels for vanilla actions, and which binds may share a key. The table
 * is built with LethalControls listed as a loaded plugin and no overrides. A mod the table does
 * not know gets a guessed on-foot context.
 */
using System.Linq;
using LethalControls.Core;
using Xunit;

namespace LethalControls.Tests;

/// <summary>The rules of the context table the layout page rests on.</summary>
public class LayoutDataTests
{
    private static readonly ContextTable Table = ContextTable.Create(VanillaData.Embedded, new[] { "dev.valronex.LethalControls" }, ContextOverrides.Empty);

    /// <summary>
    /// The original path defaults to the current one, so the row counts as not rebound. The device
    /// comes from the path, falling back to Pad.
    /// </summary>
    private static BindRow Vanilla(string action, string path, string orig = null, string part = "") =>
        new("vanilla", action, part, 0, orig ?? path, path, "", ContextTable.VanillaLabel(action), BindingPaths.DeviceOfPath(path) ?? DeviceKind.Pad);

    [Fact]
    public void TheEmbeddedMapHoldsEveryVanillaActionAndBinding()
    {
        var data = VanillaData.Embedded;
        Assert.Equal("Movement", data.MapName);
        Assert.Equal(25, data.Actions.Count);
        var move = data.Find("Move");
        Assert.Equal(11, move.Bindings.Count);
        Assert.True(move.Bindings[5].IsComposite);
        // Index 5 is a composite, and index 9 is a part named right on the right arrow key.
        Assert.Equal(("right", "<Keyboard>/rightArrow"), (move.Bindings[9].Part, move.Bindings[9].Path));
        Assert.Equal(new[] { DeviceKind.Kbm, DeviceKind.Pad }, data.Find("Jump").Concrete().Select(c => c.Device).OrderBy(d => d));
    }

    [Fact]
    public void RowsGetTheirContextsFromTheTableTheKnownMapsOrAGuess()
    {
        var move = Vanilla("Move", "<Gamepad>/leftStick");
        var own = new BindRow("dev.valronex.LethalControls", "OpenLayout", "", 0, "<Keyboard>/f5", "<Keyboard>/f5", "KeyboardAndMouse", "Open controller layout", DeviceKind.Kbm);
        var other = new BindRow("test.OtherMod", "Shout", "", 0, "<Keyboard>/k", "<Keyboard>/k", "KeyboardAndMouse", "Shout", DeviceKind.Kbm);
        Table.Annotate(new[]
        {
            new BindSet("vanilla", "Lethal Company", new[] { move }),
            new BindSet(own.SetId, "LethalControls", new[] { own }, new ModInfo(own.SetId, "LethalControls", "0.2.8")),
            new BindSet(other.SetId, "OtherMod", new[] { other }, new ModInfo(other.SetId, "OtherMod", "1.0.0")),
        });
        // Move is used on foot, in the Cruiser (labelled Drive / steer) and in build mode.
        // LethalControls rows come from a known map whose plugin is loaded, so they get every
        // context and none is guessed. The unknown mod's row is guessed as on foot.
        Assert.Equal(new[] { "OnFoot:Move", "Cruiser:Drive / steer", "BuildMode:Move" }, move.Contexts.Select(c => c.ToString()));
        Assert.Equal(ContextIds.All, own.Contexts.Select(c => c.Context));
        Assert.DoesNotContain(own.Contexts, c => c.Guessed);
        Assert.Equal("OnFoot:Shout (guessed)", other.Contexts.Single().ToString());
        // The table supplies two terminal binds as fixed rows of its own.
        Assert.Equal(new[] { "Terminal:Submit command", "Terminal:Delete character" }, Table.FixedRows.Select(r => r.Contexts.Single().ToString()));
    }

    [Fact]
    public void LabelsReplaceMisleadingNamesOnly()
    {
        Assert.Equal("Use item", ContextTable.VanillaLabel("ActivateItem"));
        Assert.Equal("Push to talk", ContextTable.VanillaLabel("VoiceButton"));
        Assert.Equal("Switch item", ContextTable.VanillaLabel("SwitchItem"));
    }

    [Fact]
    public void OnlyTheGamesOwnSharedDefaultsAreCompatible()
    {
        // Use and ActivateItem share the right trigger by default, as do Interact and
        // QEItemInteract's positive part on E. Both pairs are fine while neither is rebound.
        Assert.True(Table.Compatible(Vanilla("Use", "<Gamepad>/rightTrigger"), Vanilla("ActivateItem", "<Gamepad>/rightTrigger"), "OnFoot"));
        Assert.True(Table.Compatible(Vanilla("Interact", "<Keyboard>/e"), Vanilla("QEItemInteract", "<Keyboard>/e", part: "positive"), "OnFoot"));
        // A rebind onto the shared key is a real clash.
        Assert.False(Table.Compatible(Vanilla("Use", "<Gamepad>/rightTrigger"), Vanilla("ActivateItem", "<Gamepad>/rightTrigger", "<Gamepad>/leftTrigger"), "OnFoot"));
        // Crouch moved from the stick press onto buttonSouth clashes with Jump. A mod bind on the
        // right trigger clashes with Use even when unmoved.
        Assert.False(Table.Compatible(Vanilla("Jump", "<Gamepad>/buttonSouth"), Vanilla("Crouch", "<Gamepad>/buttonSouth", "<Gamepad>/rightStickPress"), "OnFoot"));
        var mod = new BindRow("test.OtherMod", "Use", "", 0, "<Gamepad>/rightTrigger", "<Gamepad>/rightTrigger", "Gamepad", "Use", DeviceKind.Pad);
        Assert.False(Table.Compatible(Vanilla("Use", "<Gamepad>/rightTrigger"), mod, "OnFoot"));
    }

    [Fact]
    public void AKnownMapCountsOnlyWhenItsPluginIsLoaded()
    {
        // With no loaded plugins, the LethalControls map is not used, so that row's context is
        // only guessed.
        var table = ContextTable.Create(VanillaData.Embedded, new string[0], ContextOverrides.Empty);
        var own = new BindRow("dev.valronex.LethalControls", "OpenLayout", "", 0, "<Keyboard>/f5", "<Keyboard>/f5", "KeyboardAndMouse", "Open", DeviceKind.Kbm);
        table.Annotate(new[] { new BindSet(own.SetId, "LethalControls", new[] { own }) });
        Assert.True(own.Contexts.Single().Guessed);
    }
}
