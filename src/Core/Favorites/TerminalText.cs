using System;
using System.Linq;
using System.Text;

namespace LethalControls.Core.Favorites
{
    /// <summary>
    /// The game's command cleanup, reproduced so favorites can be judged here with the same
    /// words the game will see: punctuation is removed outright and the rest is lowercased.
    /// </summary>
    public static class TerminalText
    {
        /// <summary>Commands with more words are ignored by the game.</summary>
        public const int MaxWords = 5;

        public static string RemovePunctuation(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
                if (!char.IsPunctuation(c)) sb.Append(c);
            return sb.ToString().ToLowerInvariant();
        }

        /// <summary>The words the game parses; what remains of a command after punctuation removal.</summary>
        public static string[] Words(string sentence) =>
            RemovePunctuation(sentence).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Trim and collapse internal whitespace runs to single spaces.</summary>
        public static string CollapseSpaces(string s) =>
            string.Join(" ", s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>A digit outside 0-9, which the game's quantity parsing cannot read.</summary>
        public static bool HasNonAsciiDigit(string s) =>
            s.Any(c => char.IsDigit(c) && (c < '0' || c > '9'));
    }

    /// <summary>
    /// A transmit preset is ordinary "transmit &lt;text&gt;" command text; only nine
    /// characters reach the crew, the game cuts the rest on receipt.
    /// </summary>
    public static class TransmitPreset
    {
        public const string Verb = "transmit";
        public const int MaxChars = 9;
        public const float CooldownSeconds = 8f;

        /// <summary>What SendTextChat shows in the chat history and log.</summary>
        public static string Received(string command)
        {
            var parsed = TerminalText.RemovePunctuation(command);
            string[] words = parsed.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[0] != Verb) return null;
            // The text keeps its leading space, so up to MaxChars + 1 characters are returned: the
            // space plus nine.
            var text = parsed.Substring(Verb.Length);
            return text.Length == 0 ? null : text.Substring(0, Math.Min(text.Length, MaxChars + 1));
        }

        /// <summary>The 8 s gate: a transmit within CooldownSeconds of the last one is held back.</summary>
        public static bool IsCoolingDown(float now, float lastUse) => !(now - lastUse > CooldownSeconds);

        /// <summary>One preset, cleaned for storage; false (with a reason) when the game would render it wrong.</summary>
        public static bool TryParse(string raw, out string text, out string problem)
        {
            text = TerminalText.CollapseSpaces(raw ?? "");
            problem = null;
            if (text.Length == 0) return false;
            string label = "\"" + Clip(text) + "\"";
            // char.IsLetterOrDigit accepts non-Latin letters; only punctuation, symbols and other
            // whitespace are refused.
            if (text.Any(c => !char.IsLetterOrDigit(c) && c != ' '))
            {
                problem = "Transmit preset " + label + " skipped: use letters, digits and spaces only (the game removes punctuation).";
                return false;
            }
            if (TerminalText.HasNonAsciiDigit(text))
            {
                problem = "Transmit preset " + label + " skipped: only the digits 0-9 work.";
                return false;
            }
            // Checked after space collapsing, so "LOOT  SHIP" counts as 9 and passes.
            if (text.Length > MaxChars)
            {
                problem = "Transmit preset " + label + " skipped: " + text.Length + " characters, but only " + MaxChars + " reach the crew (the game cuts the rest).";
                return false;
            }
            return true;
        }

        public static string Command(string text) => Verb + " " + text;

        static string Clip(string s) => s.Length > 24 ? s.Substring(0, 21) + "..." : s;
    }
}
