/*
 * Starts the built Host.dll under dotnet in a working folder, writes a command script to its input
 * and returns everything it printed. Screens and After then cut that text at the echoed ">
 * command" lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LethalControls.Tests;

/// <summary>Runs examples/Host as a player would start it: a fresh process in its own game folder, fed commands.</summary>
internal static class HostRun
{
    internal static string NewFolder() => Directory.CreateTempSubdirectory("lc-host-").FullName;

    internal static string Run(string script, params string[] args) => RunIn(NewFolder(), script, args);

    internal static string RunIn(string folder, string script, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (var a in args) start.ArgumentList.Add(a);
        using var process = Process.Start(start)!;
        // Both streams are read before any input is written, so a full pipe cannot stall the host.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        // Carriage returns are dropped and quit is appended, so the host reads one command per
        // line and then exits.
        process.StandardInput.Write(script.Replace("\r", "") + "\nquit\n");
        process.StandardInput.Close();
        if (!process.WaitForExit(120_000))
        {
            process.Kill(true);
            throw new TimeoutException("the host did not finish:\n" + output.Result);
        }
        // Standard error follows all standard output rather than being interleaved with it.
        return output.Result + error.Result;
    }

    /// <summary>What each `screen` printed, in order.</summary>
    internal static string[] Screens(string output) =>
        System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(output.Split("> screen\n")[1..], s => s.Split("\n> ")[0]));

    /// <summary>The output after the first echo of this command line.</summary>
    internal static string After(string output, string command)
    {
        int i = output.IndexOf("> " + command + "\n", StringComparison.Ordinal);
        Assert.True(i >= 0, "no command " + command + " in:\n" + output);
        return output.Substring(i);
    }
}
