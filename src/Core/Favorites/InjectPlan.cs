using System;
using System.Collections.Generic;

namespace LethalControls.Core.Favorites
{
    public readonly struct InjectResult
    {
        public InjectResult(string text, int textAdded) { Text = text; TextAdded = textAdded; }
        public string Text { get; }
        public int TextAdded { get; }
    }

    /// <summary>
    /// The bar injection path: a favorite replaces the most recently typed span at the
    /// end of the screen text, so the submit then sees a normal typed command.
    /// </summary>
    public static class InjectPlan
    {
        /// <param name="screenText">TerminalScreen.textBox.text now.</param>
        /// <param name="textAdded">The game's public TerminalScreen.textAdded.</param>
        public static InjectResult Plan(string screenText, int textAdded, string command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            var text = screenText ?? "";
            // textAdded is clamped to 0..length, so a stale or negative count never makes
            // Substring throw. Example: "abc>sc", 2, "scan" gives "abc>scan".
            int tail = Math.Max(0, Math.Min(textAdded, text.Length));
            // TextAdded becomes the command length so the game treats the whole command as typed
            // input.
            return new InjectResult(text.Substring(0, text.Length - tail) + command, command.Length);
        }

        /// <summary>The prompt option that some prefix of one of the command's words would answer, or null.</summary>
        public static string WouldAnswerPrompt(string command, IReadOnlyList<string> optionWords)
        {
            foreach (var word in TerminalText.Words(command))
                foreach (var option in optionWords)
                    for (int len = word.Length; len > 0; len--)
                        if (option.StartsWith(word.Substring(0, len), StringComparison.Ordinal))
                            return option;
            return null;
        }
    }
}
