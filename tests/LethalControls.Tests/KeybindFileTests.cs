/*
 * Checks exporting, importing and merging keybind files, then the JSON reader and writer beneath
 * them. An installed vanilla set holds pad Jump, keyboard Jump and Crouch, plus one bind from
 * another mod. An export keeps only binds moved from their defaults. An import is planned against
 * the installed binds in merge or replace mode, then folded into the saved override list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LethalControls.Core;
using LethalControls.Core.Aim;
using Xunit;

namespace LethalControls.Tests;

/// <summary>The keybind-file calls of the engine-free core (job 12), then the JSON rules they rest on.</summary>
public class KeybindFileTests
{
    /// <summary>
    /// Rows default to the vanilla set, are used only on foot and are labelled with their action
    /// name.
    /// </summary>
    private static BindRow Row(string action, string orig, string path, string group, DeviceKind device, string set = BindRow.VanillaSetId) =>
        new(set, action, "", 0, orig, path, group, action, device) { Contexts = new[] { new ContextUse(ContextIds.OnFoot, action) } };

    private static List<BindSet> Installed(string jumpPad = "<Gamepad>/buttonSouth", string crouchKey = "<Keyboard>/ctrl") => new()
    {
        new BindSet("vanilla", "Lethal Company", new[]
        {
            Row("Jump", "<Gamepad>/buttonSouth", jumpPad, "", DeviceKind.Pad),
            Row("Jump", "<Keyboard>/space", "<Keyboard>/space", "", DeviceKind.Kbm),
            Row("Crouch", "<Keyboard>/ctrl", crouchKey, "", DeviceKind.Kbm),
        }),
        new BindSet("test.OtherMod", "OtherMod", new[] { Row("OtherMod/Shout", "<Keyboard>/k", "<Keyboard>/k", "KeyboardAndMouse", DeviceKind.Kbm, "test.OtherMod") },
            new ModInfo("test.OtherMod", "OtherMod", "1.0.0")),
    };

    [Fact]
    public void AnExportReadsBackAndImportsIntoTheOverridesInputUtilsSaves()
    {
        // Only pad Jump is moved, so vanilla exports one row and the other mod exports none.
        // Serializing the parsed text gives back the same text.
        var doc = ExportBuilder.Build(Installed(jumpPad: "<Gamepad>/buttonNorth"), new ExportOptions
        {
            CreatedUtc = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc),
            Generator = "LethalControls 0.2.8",
            Aim = new AimProfile { SensX = 1.5f },
        });
        var text = doc.Serialize();
        var back = BindsDocument.Parse(text);
        Assert.Equal(text, back.Serialize());
        Assert.Equal("2026-12-14T10:00:00Z", back.Created);
        Assert.Equal("<Gamepad>/buttonNorth", back.Sets["vanilla"].Single().Path);
        Assert.Empty(back.Sets["test.OtherMod"]);

        // On another machine the pad jump is default and Crouch was moved; the file only knows about Jump.
        var installed = Installed(crouchKey: "<Keyboard>/c");
        // Merge applies the one Jump change and leaves the moved Crouch alone. Replace also resets
        // Crouch, which the file does not name.
        var merge = ImportPlanner.Plan(installed, back, ImportMode.Merge);
        Assert.Single(merge.Applies);
        Assert.Empty(merge.Resets);
        var replace = ImportPlanner.Plan(installed, back, ImportMode.Replace);
        Assert.Equal("Crouch", replace.Resets.Single().Row.Action);

        var existing = new List<OverrideEntry> { new("Crouch", "<Keyboard>/ctrl", "<Keyboard>/c", "") };
        // Merging keeps the existing Crouch override and adds Jump after it; replacing keeps only
        // Jump.
        var merged = OverrideMerger.Apply(existing, ImportPlanner.FileChanges(merge, "vanilla"), merge.FileMode, back.Include);
        Assert.Equal("{\"overrides\":[{\"action\":\"Crouch\",\"origPath\":\"<Keyboard>/ctrl\",\"path\":\"<Keyboard>/c\",\"groups\":\"\"},"
            + "{\"action\":\"Jump\",\"origPath\":\"<Gamepad>/buttonSouth\",\"path\":\"<Gamepad>/buttonNorth\",\"groups\":\"\"}]}",
            BindingOverridesJson.Serialize(merged));
        var replaced = OverrideMerger.Apply(existing, ImportPlanner.FileChanges(replace, "vanilla"), replace.FileMode, back.Include);
        Assert.Equal("Jump", replaced.Single().Action);
        Assert.Equal(replaced.Single().Path, BindingOverridesJson.Parse(BindingOverridesJson.Serialize(replaced)).Single().Path);

        // Only SensX differs from a default profile, so it is the one change, shown as old -> new.
        var aim = AimSection.Read(back.Aim, new AimProfile());
        Assert.Equal("SensX: 1 -> 1.5", aim.Changes.Single().ToString());
    }

    /// <summary>
    /// Each kind of bad file gets its own message: blank text, a wrong format name, a newer
    /// version, an entry lacking "a", no sets object, and broken JSON with its position.
    /// </summary>
    [Theory]
    [InlineData("  ", "The binds file is empty.")]
    [InlineData("{\"format\":\"other\",\"v\":1,\"sets\":{}}", "\"format\" must be \"lc-binds\"")]
    [InlineData("{\"format\":\"lc-binds\",\"v\":2,\"sets\":{}}", "uses format v2, made by a newer LethalControls")]
    [InlineData("{\"format\":\"lc-binds\",\"v\":1,\"sets\":{\"vanilla\":[{\"orig\":\"x\"}]}}", "Entry 1 of set \"vanilla\" has no action name (\"a\").")]
    [InlineData("{\"format\":\"lc-binds\",\"v\":1}", "no \"sets\" object")]
    [InlineData("{\"format\":", "Not valid JSON: expected a value at position 10")]
    public void ABadBindsFileIsRefusedWithItsOwnMessage(string text, string message) =>
        Assert.Contains(message, Assert.Throws<BindsFormatException>(() => BindsDocument.Parse(text)).Message);

    [Fact]
    public void TheAimSectionClampsAndReportsWhatItCannotUse()
    {
        // SensX 9 is clamped to 5 with a warning, and lowercase "power" is read as Power. An
        // unknown key and a non-number SensY are reported and skipped. Writing the result to JSON
        // and reading it back gives the same profile.
        var json = JsonReader.Parse("{\"SensX\":9,\"Curve\":\"power\",\"Mystery\":1,\"SensY\":\"fast\"}");
        var import = AimSection.Read(json, new AimProfile());
        Assert.Equal(5f, import.Result.SensX);
        Assert.Equal(CurveKind.Power, import.Result.Curve);
        Assert.Contains(import.Warnings, w => w.StartsWith("SensX = 9 is out of range"));
        Assert.Contains(import.Warnings, w => w.StartsWith("Unknown aim setting \"Mystery\""));
        Assert.Contains("SensY must be a number; skipped.", import.Warnings);
        var round = AimSection.Read(AimSection.ToJson(import.Result), new AimProfile());
        Assert.True(round.Result.SameAs(import.Result));
    }

    [Fact]
    public void TheReaderKeepsOrderRepeatsAndNumberTextAndDecodesEscapes()
    {
        // Duplicate keys are kept in order, and numbers keep their source text, such as 1.50 and
        // -2e3. Get("b") finds the later, string-valued b, with its escapes decoded.
        var v = JsonReader.Parse("{\"b\":1.50,\"a\":[true,null,-2e3],\"b\":\"x\\\"\\\\\\/\\n\\u00e9\"}");
        Assert.Equal(new[] { "b", "a", "b" }, v.Properties.Select(p => p.Key));
        Assert.Equal("1.50", v.Properties[0].Value.RawNumberText);
        Assert.Equal("x\"\\/\né", v.Get("b").AsString);
        Assert.Equal("-2e3", v.Get("a").Items[2].RawNumberText);
        Assert.True(v.Get("a").Items[1].IsNull);
    }

    /// <summary>
    /// Positions count from 0: in "[1,]" position 3 is the ']', "01" stops after the leading zero,
    /// and "tru" is reported at its start. Lines and columns count from 1.
    /// </summary>
    [Theory]
    [InlineData("", "expected a value at position 0")]
    [InlineData("[1,]", "expected a value at position 3")]
    [InlineData("{\"a\" 1}", "expected ':' at position 5")]
    [InlineData("{\"a\":1", "expected ',' or '}' at position 6")]
    [InlineData("\"a\nb\"", "expected an escaped control character at position 2")]
    [InlineData("\"\\x\"", "expected a valid escape character")]
    [InlineData("01", "expected the end of the text at position 1")]
    [InlineData("-", "expected a digit at position 1")]
    [InlineData("tru", "expected 'true' at position 0")]
    [InlineData("[1]\n  x", "(line 2, column 3)")]
    public void TheReaderSaysWhatItExpectedAndWhere(string text, string message) =>
        Assert.Contains(message, Assert.Throws<JsonParseException>(() => JsonReader.Parse(text)).Message);

    [Fact]
    public void TheWriterEscapesAndIndents()
    {
        var sb = new StringBuilder();
        JsonWriter.WriteString(sb, "q\"b\\t\t\u0001");
        Assert.Equal("\"q\\\"b\\\\t\\t\\u0001\"", sb.ToString());
        var v = JsonReader.Parse("{\"a\":[1,{}],\"b\":[]}");
        Assert.Equal("{\"a\":[1,{}],\"b\":[]}", JsonWriter.Write(v, false));
        // Indenting uses two spaces per level and keeps empty containers as {} and [].
        Assert.Equal("{\n  \"a\": [\n    1,\n    {}\n  ],\n  \"b\": []\n}", JsonWriter.Write(v, true));
        Assert.Equal("x", JsonReader.Parse(JsonWriter.Write(JsonValue.Str("x"), true)).AsString);
    }
}
