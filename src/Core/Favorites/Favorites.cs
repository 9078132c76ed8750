using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalControls.Core.Favorites
{
    /// <summary>One quick-command: a typed command, or a transmit preset mapped onto ClickableTerminal's existing transmit command.</summary>
    public sealed class Favorite : IEquatable<Favorite>
    {
        public Favorite(FavoriteKind kind, string command, string label)
        {
            Kind = kind;
            Command = command;
            Label = label;
        }

        public FavoriteKind Kind { get; }

        /// <summary>The exact terminal input submitted when the favorite is used.</summary>
        public string Command { get; }

        /// <summary>How the favorite is named in settings files and on screen.</summary>
        public string Label { get; }

        public bool Equals(Favorite other) =>
            other != null && Kind == other.Kind && Command == other.Command && Label == other.Label;

        public override bool Equals(object obj) => Equals(obj as Favorite);

        /// <summary>
        /// The \x1 separator keeps ("ab","c") and ("a","bc") from joining into the same string
        /// before hashing.
        /// </summary>
        public override int GetHashCode() => (Kind + "\x1" + Command + "\x1" + Label).GetHashCode();

        public override string ToString() => Kind == FavoriteKind.Transmit ? "transmit " + Label : Command;
    }

    /// <summary>The normalized runtime view of Favorites and TransmitPresets.</summary>
    public sealed class FavoritesSet
    {
        /// <summary>Everything usable: plain commands in writing order, then presets - the radial slot order.</summary>
        public IEnumerable<Favorite> All
        {
            get { foreach (var c in Commands) yield return c; foreach (var t in Transmits) yield return t; }
        }

        /// <summary>The part that occupies the radial ring's fixed slots.</summary>
        public IReadOnlyList<Favorite> Radial
        {
            // Takes at most RadialSlots entries from All, so commands fill the ring before
            // presets.
            get { var list = new List<Favorite>(); foreach (var f in All) { list.Add(f); if (list.Count == FavoritesConfig.RadialSlots) break; } return list; }
        }

        public List<Favorite> Commands { get; } = new List<Favorite>();
        public List<Favorite> Transmits { get; } = new List<Favorite>();

        /// <summary>Ignored tokens and clamped amounts, surfaced on the favorites page.</summary>
        public List<string> Warnings { get; } = new List<string>();
    }

    /// <summary>
    /// Normalizes the two favorites settings. A favorite is ordinary terminal text by
    /// design - the player writes it exactly as they would type it.
    /// </summary>
    public static class FavoritesConfig
    {
        public const char Separator = '|';

        /// <summary>A longer command is almost certainly a typo.</summary>
        public const int MaxLength = 64;

        public const int RadialSlots = 8;

        public const string DefaultFavorites = "view monitor|scan|switch";

        public const string DefaultTransmitPresets = "GO BACK|HURRY|DANGER|LOOT SHIP";

        /// <summary>CONFIRM/DENY option names a favorite must never supply.</summary>
        public static readonly IReadOnlyList<string> PromptWords = new[] { "confirm", "deny" };

        /// <param name="quantityCap">The purchase cap applied to "buy" favorites.</param>
        public static FavoritesSet Parse(string favorites, string transmitPresets, int quantityCap = QuantityPolicy.VanillaCap)
        {
            var set = new FavoritesSet();
            // Commands and transmit commands share one seen set, so "transmit HURRY" in favorites
            // and HURRY in presets count once.
            var seen = new HashSet<string>(StringComparer.Ordinal);

            foreach (var entry in Split(favorites))
            {
                // "transmit PING" written in the favorites setting works as a preset too.
                var words = TerminalText.CollapseSpaces(entry).Split(' ');
                // Needs a second word; a bare "transmit" falls through and is normalized as a
                // plain command.
                if (words.Length >= 2 && string.Equals(words[0], TransmitPreset.Verb, StringComparison.OrdinalIgnoreCase))
                {
                    AddTransmit(set, seen, string.Join(" ", words, 1, words.Length - 1));
                    continue;
                }
                if (!TryNormalize(entry, quantityCap, out var command, out var problem, out var note))
                {
                    if (problem != null) set.Warnings.Add(problem);
                    continue;
                }
                if (note != null) set.Warnings.Add(note);
                // Duplicates after normalization are dropped silently, with no warning.
                if (seen.Add(command)) set.Commands.Add(new Favorite(FavoriteKind.Command, command, command));
            }

            foreach (var preset in Split(transmitPresets))
                AddTransmit(set, seen, preset);

            // Counted after dedupe, so duplicates never inflate the overflow warning.
            int total = set.Commands.Count + set.Transmits.Count;
            if (total > RadialSlots)
                set.Warnings.Add(total + " favorites and presets, but the radial has " + RadialSlots +
                    " slots; the last " + (total - RadialSlots) + " are only in ClickableTerminal's MODS page.");
            return set;
        }

        static void AddTransmit(FavoritesSet set, HashSet<string> seen, string raw)
        {
            if (!TransmitPreset.TryParse(raw, out var text, out var problem))
            {
                if (problem != null) set.Warnings.Add(problem);
                return;
            }
            var command = TransmitPreset.Command(text);
            // Keyed lowercase to match the lowercased plain commands; the stored command and label
            // keep the player's casing.
            if (seen.Add(command.ToLowerInvariant()))
                set.Transmits.Add(new Favorite(FavoriteKind.Transmit, command, text));
        }

        static IEnumerable<string> Split(string value) =>
            (value ?? "").Split(Separator) is var parts ? Filter(parts) : Array.Empty<string>();

        static IEnumerable<string> Filter(string[] parts)
        {
            foreach (var p in parts)
                if (p.Trim().Length != 0) yield return p.Trim();
        }

        /// <summary>One favorite, cleaned for storage; a clamped buy quantity comes back as a note.</summary>
        public static bool TryNormalize(string raw, int quantityCap,
            out string command, out string problem, out string note)
        {
            // Lowercasing here means stored commands and the dedupe key are always lowercase.
            command = TerminalText.CollapseSpaces(raw ?? "").ToLowerInvariant();
            problem = null;
            note = null;
            if (command.Length == 0) return false;
            // Labels longer than 40 are cut to 37 characters plus "...", so warnings stay at most
            // 42 characters wide with quotes.
            string label = "\"" + (command.Length > 40 ? command.Substring(0, 37) + "..." : command) + "\"";

            if (command.Length > MaxLength)
            {
                problem = "Favorite " + label + " skipped: longer than " + MaxLength + " characters.";
                return false;
            }
            // Angle brackets are refused because TextMeshPro reads them as rich-text tags.
            if (command.Any(c => char.IsControl(c) || c == '<' || c == '>'))
            {
                problem = "Favorite " + label + " skipped: it contains control characters or '<' / '>'.";
                return false;
            }
            var words = TerminalText.Words(command);
            if (words.Length == 0)
            {
                problem = "Favorite " + label + " skipped: only punctuation (the game removes it).";
                return false;
            }
            if (words.Length > TerminalText.MaxWords)
            {
                problem = "Favorite " + label + " skipped: more than " + TerminalText.MaxWords +
                    " words (the game ignores such commands).";
                return false;
            }
            // A word that is any prefix of "confirm" or "deny" (e.g. "c", "de") is rejected,
            // matching the game's prefix matching of options.
            var prompt = words.FirstOrDefault(w => PromptWords.Any(p => p.StartsWith(w, StringComparison.Ordinal)));
            if (prompt != null)
            {
                problem = "Favorite " + label + " skipped: the word \"" + prompt + "\" would answer a CONFIRM/DENY prompt; favorites never confirm.";
                return false;
            }
            // Overflow is checked before Clamp, which otherwise would leave an unparsable number
            // unchanged.
            if (TerminalText.HasNonAsciiDigit(command) || QuantityPolicy.Overflows(command))
            {
                problem = "Favorite " + label + " skipped: the game can't read its number (use 0-9, at most " + int.MaxValue + ").";
                return false;
            }
            command = QuantityPolicy.Clamp(command, quantityCap, out note);
            return true;
        }
    }
}
