using System;

namespace LethalControls.Core.Favorites
{
    /// <summary>
    /// Purchase quantity checks for "buy" favorites: the number must parse, and it is
    /// clamped to the cap.
    /// </summary>
    public static class QuantityPolicy
    {
        /// <summary>The default purchase cap.</summary>
        public const int VanillaCap = 10;

        /// <summary>The highest cap a configured limit may raise to.</summary>
        public const int MaxCap = 100;

        /// <summary>Only "buy" commands are clamped.</summary>
        public const string BuyVerb = "buy";

        /// <summary>
        /// The purchase cap: a configured limit clamped to VanillaCap..MaxCap, or
        /// VanillaCap when there is none.
        /// </summary>
        public static int Cap(int? generalImprovementsLimit) =>
            generalImprovementsLimit is int g ? Math.Max(VanillaCap, Math.Min(MaxCap, g)) : VanillaCap;

        /// <summary>First digit run in a sentence, without culture-dependent digit classes.</summary>
        public static bool TryFindNumber(string command, out int start, out int length)
        {
            start = -1;
            for (int i = 0; i < command.Length; i++)
            {
                // Only ASCII 0-9 counts, so other Unicode digits are never picked as the number.
                if (command[i] < '0' || command[i] > '9') continue;
                start = i;
                int j = i; while (j < command.Length && command[j] >= '0' && command[j] <= '9') j++;
                length = j - i;
                return true;
            }
            length = 0;
            return false;
        }

        /// <summary>True when the first digit run does not fit an int.</summary>
        public static bool Overflows(string command) =>
            TryFindNumber(command, out var start, out var length)
            && !int.TryParse(command.Substring(start, length),
                System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out _);

        /// <summary>
        /// Clamps a "buy" command's number to the cap; a note says what happened.
        /// </summary>
        public static string Clamp(string command, int cap, out string note)
        {
            note = null;
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Words are split on spaces only and compared to lowercase "buy", so callers pass
            // lowercased text.
            if (words.Length == 0 || words[0] != BuyVerb) return command;
            if (!TryFindNumber(command, out var start, out var length)) return command;
            if (!int.TryParse(command.Substring(start, length),
                    System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var qty))
                return command;
            // Zero and amounts at or below the cap pass unchanged; only the first digit run is
            // replaced. Example: "buy 25 shovel", cap 10, gives "buy 10 shovel".
            if (qty <= cap) return command;
            note = "\"" + command + "\": the game buys at most " + cap + " per command; using " + cap + ".";
            return command.Substring(0, start) + cap.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                   command.Substring(start + length);
        }
    }
}
