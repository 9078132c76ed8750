// Stand-in for the ClickableTerminal mod: clickable buttons over the terminal while it is in use. TRANSMIT opens a
// window, MONITOR opens a page that takes typed text, MODS lists the commands other mods added, MENU goes back;
// CONFIRM and DENY answer the terminal's question.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal
{
    [BepInPlugin("dev.valronex.ClickableTerminal", "ClickableTerminal", "1.3.0")]
    public class ClickableTerminalPlugin : BaseUnityPlugin
    {
        private GameObject _canvas;

        private void Awake()
        {
            Settings.OwnPages = Config.Bind("General", "OwnPages", true, "Show ClickableTerminal's own pages over the terminal.");
        }

        private void Update()
        {
            var terminal = FindObjectOfType<Terminal>();
            bool inUse = terminal != null && terminal.terminalInUse;
            if (inUse && _canvas == null) _canvas = Build(terminal);
            if (!inUse && _canvas != null)
            {
                Destroy(_canvas);
                _canvas = null;
                Window.Open = null;
                Navigator.Current = null;
            }
        }

        private static GameObject Build(Terminal terminal)
        {
            var canvas = new GameObject("ClickableTerminal", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            Button(canvas, "TRANSMIT", () => Window.Show(canvas, "TRANSMIT"));
            Button(canvas, "MONITOR", () => Navigator.Current = new View { Page = new MenuPage { Send = text => Commands.Submit(terminal, text) } });
            Button(canvas, "MODS", () => Navigator.Current = new View { Page = new MenuPage() });
            Button(canvas, "MENU", () => Navigator.Current = null);
            Button(canvas, "CONFIRM", () => Commands.Submit(terminal, "confirm"));
            Button(canvas, "DENY", () => Commands.Submit(terminal, "deny"));
            foreach (var entry in Api.TerminalMenu.Entries)
                Button(canvas, entry.Text, () => Commands.Submit(terminal, entry.Command));
            return canvas;
        }

        internal static GameObject Button(GameObject parent, string caption, Action onClick)
        {
            var go = new GameObject("CT_" + caption, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<Button>().onClick.AddListener(() => onClick());
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(go.transform, false);
            label.AddComponent<TextMeshProUGUI>().text = caption;
            return go;
        }
    }

    public static class Settings
    {
        public static ConfigEntry<bool> OwnPages;
    }

    /// <summary>The window over the pages; non-null Open while one is showing.</summary>
    public sealed class Window
    {
        public static Window Open { get; internal set; }
        public string Title { get; private set; }

        internal static void Show(GameObject canvas, string title)
        {
            var window = new Window { Title = title };
            GameObject close = null;
            close = ClickableTerminalPlugin.Button(canvas, "Close " + title, () =>
            {
                Open = null;
                UnityEngine.Object.Destroy(close);
            });
            Open = window;
        }
    }

    public static class Navigator
    {
        /// <summary>The page view shown over the terminal; null on the menu.</summary>
        public static View Current { get; internal set; }
    }

    public sealed class View
    {
        public MenuPage Page;
    }

    public sealed class MenuPage
    {
        /// <summary>Set on pages that take typed text: where that text goes.</summary>
        public Action<string> Send;
    }

    public static class Commands
    {
        /// <summary>Types the command into the terminal and submits it, as the player's typing would.</summary>
        public static void Submit(Terminal terminal, string command)
        {
            Debug.Log("[ClickableTerminal] submit: " + command);
            terminal.screenText.text += command;
            terminal.OnSubmit();
        }
    }
}

namespace ClickableTerminal.Api
{
    public static class TerminalMenu
    {
        internal static readonly List<(string Text, string Command, string Description)> Entries = new List<(string, string, string)>();

        /// <summary>Adds a button to the MODS page that runs the command.</summary>
        public static void AddCommand(string text, string command, string description)
        {
            Entries.Add((text, command, description));
            Debug.Log("[ClickableTerminal] MODS page: " + text + " -> " + command + " (" + Entries.Count + " entries)");
        }
    }
}
