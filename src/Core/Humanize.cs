/*
 * Turns action identifiers and input-system control paths into readable labels. Words splits an
 * identifier into word pieces, and Action rebuilds them as a sentence-case label. Control sorts a
 * path into gamepad, mouse or keyboard using BindingPaths. It then looks the control up in the
 * fixed name tables below and falls back to Action when nothing matches. All three tables compare
 * keys case-insensitively, so "LeftShift" and "leftShift" give the same label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LethalControls.Core
{
    /// <summary>Readable names for actions and control paths.</summary>
    public static class Humanize
    {
        /// <summary>Splits an identifier into words at separators, case changes and
        /// letter/digit borders.</summary>
        public static IEnumerable<string> Words(string identifier)
        {
            // A null or empty identifier yields no words at all.
            if (string.IsNullOrEmpty(identifier)) yield break;
            var sb = new StringBuilder();
            for (int i = 0; i < identifier.Length; i++)
            {
                char c = identifier[i];
                // Any character that is not a letter or digit is a separator. It ends the current
                // word and is dropped, so "move_left" gives "move" and "left".
                if (!char.IsLetterOrDigit(c))
                {
                    if (sb.Length > 0)
                    {
                        yield return sb.ToString();
                        sb.Clear();
                    }
                    continue;
                }
                if (sb.Length > 0)
                {
                    // Reading prev is in bounds here, because a non-empty buffer means at least
                    // one earlier character was kept.
                    char prev = identifier[i - 1];
                    // The '\0' sentinel past the end is neither lower nor upper case, so the last
                    // character of a capital run never counts as starting a word.
                    char next = i + 1 < identifier.Length ? identifier[i + 1] : '\0';
                    // The second clause ends an acronym before its last capital when a lower-case
                    // letter follows. "UIMenuKey" splits into "UI", "Menu", "Key" rather than
                    // "UIM", "enu", "Key".
                    bool split = (char.IsUpper(c) && char.IsLower(prev))
                        || (char.IsUpper(c) && char.IsUpper(prev) && char.IsLower(next))
                        || (char.IsDigit(c) && char.IsLetter(prev))
                        || (char.IsLetter(c) && char.IsDigit(prev));
                    if (split)
                    {
                        yield return sb.ToString();
                        sb.Clear();
                    }
                }
                // The current character always joins the buffer: after a split it starts the next
                // word, otherwise it extends the current one.
                sb.Append(c);
            }
            if (sb.Length > 0) yield return sb.ToString();
        }

        public static string Action(string name)
        {
            List<string> words = Words(name).ToList();
            // A trailing "Key" is dropped only when other words remain, so "JumpKey" becomes
            // "Jump" but "Key" alone stays.
            if (words.Count > 1 && string.Equals(words[words.Count - 1], "Key", StringComparison.Ordinal)) words.RemoveAt(words.Count - 1);
            // The name comes back unchanged (null included) when it held no letters or digits.
            if (words.Count == 0) return name;
            for (int i = 0; i < words.Count; i++)
            {
                string w = words[i];
                // All-capital or digit runs longer than one character keep their case. Tracing
                // "UIMenuKey": "UI" is kept, "Key" was removed, "Menu" is lower-cased, giving "UI
                // menu".
                bool acronym = w.Length > 1 && w.All(ch => char.IsUpper(ch) || char.IsDigit(ch));
                if (acronym) continue;
                // Only the first word is capitalised; later words are lower-cased, producing
                // sentence case such as "Open door".
                words[i] = i == 0 ? char.ToUpperInvariant(w[0]).ToString() + w.Substring(1).ToLowerInvariant() : w.ToLowerInvariant();
            }
            return string.Join(" ", words);
        }

        public static string Control(string path, GlyphStyle style = GlyphStyle.Xbox)
        {
            if (BindingPaths.IsUnbound(path)) return "Unbound";
            DeviceKind? device = BindingPaths.DeviceOfPath(path);
            string control = BindingPaths.ControlOf(path);

            if (device == DeviceKind.Pad)
            {
                // Gamepad lookups use the canonical form of the path, so different spellings of
                // the same pad control reach the same table entry.
                string padControl = BindingPaths.ControlOf(BindingPaths.Canonical(path));
                // Only GlyphStyle.PlayStation picks the second name; every other style gets the
                // Xbox name.
                if (PadNames.TryGetValue(padControl, out var names)) return style == GlyphStyle.PlayStation ? names.PlayStation : names.Xbox;
                foreach (string stick in new[] { "leftStick", "rightStick" })
                {
                    // Sub-controls of a stick are labelled as the stick name plus the remainder,
                    // so "leftStick/up" gives "Left stick up".
                    if (padControl.StartsWith(stick + "/", StringComparison.OrdinalIgnoreCase))
                        return PadNames[stick].Xbox + " " + padControl.Substring(stick.Length + 1);
                }
                return Action(padControl.Replace('/', ' '));
            }

            string layout = BindingPaths.LayoutOf(path);
            // Any layout containing "Mouse", or exactly "Pointer", is treated as a mouse.
            if (layout.IndexOf("Mouse", StringComparison.OrdinalIgnoreCase) >= 0 || layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase))
            {
                // Unknown mouse controls get a lower-cased "Mouse" label, so "scroll/x" becomes
                // "Mouse scroll x".
                return MouseNames.TryGetValue(control, out var mouseName) ? mouseName : "Mouse " + Action(control.Replace('/', ' ')).ToLowerInvariant();
            }

            // The table is checked first, so "numpadEnter" is answered here before the numpad rule
            // further down.
            if (KeyboardNames.TryGetValue(control, out var keyName)) return keyName;
            // Single-character keys are simply upper-cased, so "q" gives "Q".
            if (control.Length == 1) return control.ToUpperInvariant();
            if (control.StartsWith("numpad", StringComparison.OrdinalIgnoreCase))
                return "Numpad " + control.Substring(6).Replace("Plus", "+").Replace("Minus", "-").Replace("Multiply", "*").Replace("Divide", "/");
            // Handles function keys, an "f" followed only by digits, so "f12" becomes "F12".
            if (control.Length >= 2 && (control[0] == 'f' || control[0] == 'F') && control.Skip(1).All(char.IsDigit))
                return "F" + control.Substring(1);
            // Controls written as "#(x)" show just the upper-cased text inside the brackets, so
            // "#(a)" gives "A".
            if (control.StartsWith("#(", StringComparison.Ordinal) && control.EndsWith(")", StringComparison.Ordinal))
                return control.Substring(2, control.Length - 3).ToUpper(CultureInfo.InvariantCulture);
            return Action(control);
        }

        /// <summary>
        /// Keyboard control names mapped to fixed labels.
        /// </summary>
        private static readonly Dictionary<string, string> KeyboardNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["space"] = "Space",
            ["enter"] = "Enter",
            ["numpadEnter"] = "Numpad Enter",
            ["escape"] = "Esc",
            ["tab"] = "Tab",
            ["backspace"] = "Backspace",
            ["delete"] = "Delete",
            ["insert"] = "Insert",
            ["home"] = "Home",
            ["end"] = "End",
            ["pageUp"] = "Page Up",
            ["pageDown"] = "Page Down",
            ["capsLock"] = "Caps Lock",
            ["shift"] = "Shift",
            ["leftShift"] = "Left Shift",
            ["rightShift"] = "Right Shift",
            ["ctrl"] = "Ctrl",
            ["leftCtrl"] = "Left Ctrl",
            ["rightCtrl"] = "Right Ctrl",
            ["alt"] = "Alt",
            ["leftAlt"] = "Left Alt",
            ["rightAlt"] = "Right Alt",
            ["leftMeta"] = "Left Win",
            ["rightMeta"] = "Right Win",
            ["upArrow"] = "Up",
            ["downArrow"] = "Down",
            ["leftArrow"] = "Left",
            ["rightArrow"] = "Right",
            ["slash"] = "/",
            ["backslash"] = "\\",
            ["period"] = ".",
            ["comma"] = ",",
            ["semicolon"] = ";",
            ["quote"] = "'",
            ["backquote"] = "`",
            ["minus"] = "-",
            ["equals"] = "=",
            ["leftBracket"] = "[",
            ["rightBracket"] = "]",
            ["anyKey"] = "Any key",
            ["printScreen"] = "Print Screen",
            ["scrollLock"] = "Scroll Lock",
            ["pause"] = "Pause",
        };

        /// <summary>
        /// Mouse control names mapped to fixed labels. Keys may include a sub-path such as
        /// "scroll/up", because the whole control part of the path is looked up.
        /// </summary>
        private static readonly Dictionary<string, string> MouseNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["leftButton"] = "Left mouse",
            ["rightButton"] = "Right mouse",
            ["middleButton"] = "Middle mouse",
            ["forwardButton"] = "Mouse forward",
            ["backButton"] = "Mouse back",
            ["scroll/up"] = "Scroll up",
            ["scroll/down"] = "Scroll down",
            ["scroll/left"] = "Scroll left",
            ["scroll/right"] = "Scroll right",
            ["scroll"] = "Scroll wheel",
            ["scroll/y"] = "Scroll wheel",
            ["delta"] = "Mouse move",
            ["position"] = "Mouse position",
        };

        /// <summary>Gamepad names as (Xbox, PlayStation).</summary>
        private static readonly Dictionary<string, (string Xbox, string PlayStation)> PadNames = new Dictionary<string, (string Xbox, string PlayStation)>(StringComparer.OrdinalIgnoreCase)
        {
            // Keys are pad control names after canonicalisation; "leftStick" and "rightStick" also
            // supply the prefix for stick sub-controls.
            ["buttonSouth"] = ("A", "Cross"),
            ["buttonEast"] = ("B", "Circle"),
            ["buttonWest"] = ("X", "Square"),
            ["buttonNorth"] = ("Y", "Triangle"),
            ["leftShoulder"] = ("LB", "L1"),
            ["rightShoulder"] = ("RB", "R1"),
            ["leftTrigger"] = ("LT", "L2"),
            ["rightTrigger"] = ("RT", "R2"),
            ["leftStick"] = ("Left stick", "Left stick"),
            ["rightStick"] = ("Right stick", "Right stick"),
            ["leftStickPress"] = ("LS click", "L3"),
            ["rightStickPress"] = ("RS click", "R3"),
            ["start"] = ("Menu", "Options"),
            ["select"] = ("View", "Create"),
            ["dpad"] = ("D-pad", "D-pad"),
            ["dpad/up"] = ("D-pad up", "D-pad up"),
            ["dpad/down"] = ("D-pad down", "D-pad down"),
            ["dpad/left"] = ("D-pad left", "D-pad left"),
            ["dpad/right"] = ("D-pad right", "D-pad right"),
            ["touchpadButton"] = ("Touchpad", "Touchpad"),
            ["systemButton"] = ("Guide", "PS"),
        };
    }
}
