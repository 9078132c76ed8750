// The host: what BepInEx and the game do for the plug-in and no more. It sets up the config folder, loads
// LethalCompanyInputUtils, LethalControls and the mods named with --with, then plays commands one a line, from the
// file given as argument or from standard input, running frames between them.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Gamepad>();
            InputSystem.AddDevice<Mouse>();
            var game = new Game();
            game.Boot();

            string script = null;
            var assemblies = new System.Collections.Generic.List<Assembly>
            {
                typeof(LethalCompanyInputUtils.LethalCompanyInputUtilsPlugin).Assembly,
                Assembly.Load("LethalControls"),
            };
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--with" && i + 1 < args.Length) assemblies.Add(LoadMod(args[++i]));
                else script = args[i];
            }
            Chainloader.LoadPlugins(assemblies.ToArray());
            EngineLoop.Frame();

            var commands = new Commands(game);
            using var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (!commands.Run(line)) break;
            }
            return 0;
        }

        /// <summary>A mod by name (its assembly beside the host) or by the path of its assembly.</summary>
        private static Assembly LoadMod(string name) =>
            name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? Assembly.LoadFrom(Path.GetFullPath(name))
                : Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
    }
}
