/*
 * Runs the test host twice in one folder. The first run must log the aim hook, the version banner
 * with its action count, and a config file holding every listed section. The second run follows an
 * edit made to that file on disk, and must show the edit was applied and kept.
 */
using System.IO;
using Xunit;

namespace LethalControls.Tests;

public class LoadTests
{
    [Fact]
    public void HostLoadsThePlugInWritesItsConfigAndReadsAnEditBack()
    {
        var folder = HostRun.NewFolder();
        var output = HostRun.RunIn(folder, "game lobby\nframes 5");
        Assert.Contains("[Info: LethalControls] aim: look hook installed (1 match)", output);
        Assert.Matches(@"\[Info: LethalControls\] LethalControls 0\.2\.8 loaded \(lc-binds v1, 25 vanilla actions\)", output);
        var cfg = Path.Combine(folder, "BepInEx", "config", "dev.valronex.LethalControls.cfg");
        var text = File.ReadAllText(cfg);
        foreach (var section in new[] { "[Import]", "[Export]", "[Layout]", "[Menu]", "[Debug]", "[Aim]", "[Terminal]" })
            Assert.Contains(section, text);

        // An edit made while the game is closed is read on the next start.
        File.WriteAllText(cfg, text.Replace("VerboseLogging = false", "VerboseLogging = true"));
        // Reusing the same folder is what lets this run read the edited file.
        var second = HostRun.RunIn(folder, "frames 1");
        Assert.Contains("[Debug: LethalControls] Applied", second);
        Assert.Contains("VerboseLogging = true", File.ReadAllText(cfg));
    }
}
