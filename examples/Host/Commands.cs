// The host's commands: frames, keys, pad buttons and sticks, mouse movement, clicks, what the screen shows, the game's actions,
// config edits, rebinds and the last camera turn.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using LethalCompanyInputUtils.Api;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Runs script commands as writes to the input devices, submits on UI buttons and toggles,
    /// config and binding changes, or game steps, then runs frames when a step needs the engine to
    /// react.
    /// </summary>
    public sealed class Commands
    {
        /// <summary>
        /// Only the game and look commands use this.
        /// </summary>
        private readonly Game _game;

        public Commands(Game game) { _game = game; }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Run(string line)
        {
            // A quoted run becomes one word without its quotes and anything else splits on
            // whitespace, so `click "< Back"` gives ["click", "< Back"]; Program skips blank
            // lines, so words[0] exists.
            var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            switch (words[0])
            {
                // Zero or a negative count runs no frame.
                case "frames": Frames(int.Parse(words[1], CultureInfo.InvariantCulture)); break;
                case "key": Press(Keyboard.current, words); break;
                case "pad": Press(Gamepad.current, words); break;
                case "stick":
                    // Any word other than "left" picks the right stick.
                    var stick = words[1] == "left" ? Gamepad.current.leftStick : Gamepad.current.rightStick;
                    stick.SetRaw(new Vector2(Float(words[2]), Float(words[3])));
                    break;
                case "mouse":
                    // This command runs no frame itself, so the delta is left for whatever frames
                    // come next.
                    Mouse.current.delta.SetRaw(new Vector2(Float(words[1]), Float(words[2])));
                    break;
                // The rest is rejoined with single spaces, so `click Open chat` looks for "Open
                // chat" without quotes.
                case "click": Click(string.Join(" ", words.Skip(1))); break;
                case "screen": Screen(); break;
                // One frame lets the game react to the changed state.
                case "game": _game.Do(words[1]); Frames(1); break;
                case "config": Config(words[1], words[2], string.Join(" ", words.Skip(3))); break;
                case "bind": Bind(words[1], words[2]); break;
                case "look":
                    // Falls back to zero when there is no local player, so look also works in the
                    // main menu.
                    var turn = _game.Player != null ? _game.Player.lastLookTurn : Vector2.zero;
                    Console.WriteLine("look: yaw " + turn.x.ToString("0.####", CultureInfo.InvariantCulture) + " pitch " + turn.y.ToString("0.####", CultureInfo.InvariantCulture));
                    break;
                // Program stops reading commands when it gets false.
                case "quit": return false;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
            return true;
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same under any system locale.
        /// </summary>
        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineLoop.Frame();
        }

        /// <summary>down / up hold or release the control; no word is a press and a release, a frame each.</summary>
        private static void Press(InputDevice device, string[] words)
        {
            // Stick or axis paths are not ButtonControls and end up here as null, like unknown
            // names.
            var control = device.TryGetChildControl(words[1]) as ButtonControl;
            if (control == null) { Console.WriteLine("no control " + words[1]); return; }
            // Any third word but "down" releases, and no frame runs, so the state lasts into later
            // commands.
            if (words.Length > 2) { control.SetHeld(words[2] == "down"); return; }
            // A tap holds for one frame and releases for another, so the game sees both the press
            // and the release.
            control.SetHeld(true);
            Frames(1);
            control.SetHeld(false);
            Frames(1);
        }

        /// <summary>Clicks the first active button or toggle with this object name or caption.</summary>
        private static void Click(string name)
        {
            // FindObjectsOfType skips inactive objects, and a match is by object name or by
            // caption.
            var target = UnityEngine.Object.FindObjectsOfType<Selectable>()
                .Where(s => s is Button || s is Toggle)
                .FirstOrDefault(s => s.gameObject.name == name || Caption(s.gameObject) == name);
            if (target == null) { Console.WriteLine("click: nothing named " + name); return; }
            // Goes through the submit handling a keyboard or pad press uses, rather than calling
            // the click listeners directly.
            if (target is Button b) b.OnSubmit(null);
            else ((Toggle)target).OnSubmit(null);
            Frames(1);
        }

        /// <summary>
        /// Empty when the object has no text below it.
        /// </summary>
        private static string Caption(GameObject go) => Plain(go.GetComponentInChildren<TMP_Text>()?.text ?? "").Trim();

        /// <summary>
        /// Every non-blank line of every text below, e.g. texts "Jump" and "Space" give "Jump |
        /// Space".
        /// </summary>
        private static string Texts(GameObject go) => string.Join(" | ", go.GetComponentsInChildren<TMP_Text>()
            .SelectMany(t => Plain(t.text).Split('\n')).Select(l => l.Trim()).Where(l => l.Length > 0));

        /// <summary>
        /// Drops anything between angle brackets, e.g. "&lt;b&gt;Jump&lt;/b&gt;" becomes "Jump",
        /// while "&lt; Back" stays because it has no closing bracket.
        /// </summary>
        private static string Plain(string text) => Regex.Replace(text, "<[^>]*>", "").Replace("\u200b", "");

        /// <summary>The texts of every open canvas and of the keybind menu, in tree order; toggles with their state.</summary>
        private static void Screen()
        {
            // Only top-level objects that are active, so the keybind panel is listed only while it
            // is open.
            foreach (var root in UnityEngine.Object.FindObjectsOfType<GameObject>()
                         .Where(g => g.transform.parent == null && (g.GetComponent<Canvas>() != null || g.GetComponent<KepRemapPanel>() != null)))
            {
                Console.WriteLine("== " + root.name);
                Print(root);
            }
        }

        /// <summary>
        /// Walks depth-first and stops at inactive objects, so hidden branches print nothing.
        /// </summary>
        private static void Print(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            var toggle = go.GetComponent<Toggle>();
            // A toggle is one line with its state, and its children are not walked.
            if (toggle != null) { Console.WriteLine((toggle.isOn ? "[x] " : "[ ] ") + Caption(go)); return; }
            var button = go.GetComponent<Button>();
            // A button without a caption is not printed as a button and falls through to its
            // children.
            if (button != null && Caption(go).Length > 0) { Console.WriteLine("(" + Texts(go) + ")" + (button.interactable ? "" : " disabled")); return; }
            if (go.name == "Callout")
            {
                // A callout of the pad picture: which side of the picture it stands on, and its lines.
                var rt = (RectTransform)go.transform;
                // Compares the anchored x with half the parent's width, e.g. x 120 in a parent 800
                // wide gives "left".
                var side = rt.anchoredPosition.x < ((RectTransform)rt.parent).rect.width / 2f ? "left" : "right";
                Console.WriteLine("callout " + side + ": " + Texts(go));
                return;
            }
            var text = go.GetComponent<TMP_Text>();
            if (text != null)
                foreach (var l in Plain(text.text).Split('\n'))
                    if (l.Trim().Length > 0) Console.WriteLine(l.TrimEnd());
            // Children in sibling order give tree order.
            for (int i = 0; i < go.transform.childCount; i++) Print(go.transform.GetChild(i).gameObject);
        }

        /// <summary>What a config editor does: the entry of the first plugin (LethalControls first) that has it.</summary>
        private static void Config(string section, string key, string value)
        {
            // OrderBy is stable, so other plugins keep their load order after LethalControls, and
            // Keys is checked first so the indexer runs only for an existing entry.
            var entry = Chainloader.PluginInfos.Values.OrderBy(p => p.Metadata.GUID == "dev.valronex.LethalControls" ? 0 : 1)
                .Select(p => p.Instance.Config)
                .Select(c => c.Keys.Any(k => k.Section == section && k.Key == key) ? c[section, key] : null)
                .FirstOrDefault(e => e != null);
            if (entry == null) { Console.WriteLine("config: no entry [" + section + "] " + key); return; }
            // The value goes in as text, just as a config file holds it, and the echo reads it
            // back after parsing.
            entry.SetSerializedValue(value);
            Console.WriteLine("config: [" + section + "] " + key + " = " + entry.GetSerializedValue());
        }

        /// <summary>What a rebind in the keybind menu does: the action's binding for PATH's device takes PATH.</summary>
        private static void Bind(string actionName, string path)
        {
            // Decided by the path alone, e.g. "<Gamepad>/buttonSouth" is a pad path and
            // "<Keyboard>/space" is not.
            bool pad = path.IndexOf("Gamepad", StringComparison.OrdinalIgnoreCase) >= 0;
            // The player's own asset comes first, then every other loaded asset, including ones no
            // scene object holds.
            var assets = new[] { IngamePlayerSettings.Instance.playerInput.actions }
                .Concat(Resources.FindObjectsOfTypeAll<InputActionAsset>().Where(a => a != IngamePlayerSettings.Instance.playerInput.actions));
            foreach (var asset in assets)
            {
                var action = asset.FindAction(actionName);
                if (action == null) continue;
                var bindings = action.bindings;
                for (int i = 0; i < bindings.Count; i++)
                {
                    // Only composite heads are skipped, so their parts can still match.
                    if (bindings[i].isComposite) continue;
                    // The groups count too, so a binding in a Gamepad group counts as pad even
                    // with a generic path.
                    bool bindingPad = (bindings[i].path + bindings[i].groups).IndexOf("Gamepad", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (bindingPad != pad) continue;
                    // Only the first matching binding is overridden, and the search stops there.
                    action.ApplyBindingOverride(i, path);
                    Console.WriteLine("bind: " + asset.name + "/" + action.name + " #" + i + " -> " + path);
                    return;
                }
            }
            Console.WriteLine("bind: no " + (pad ? "gamepad" : "keyboard/mouse") + " binding of " + actionName);
        }
    }
}
