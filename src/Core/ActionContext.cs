using System;
using System.Collections.Generic;

namespace LethalControls.Core
{
    /// <summary>Stable IDs for the actionable contexts, shared by parsing (ContextTable) and selection (ControlRows).</summary>
    public static class ContextIds
    {
        public const string OnFoot = "OnFoot";
        public const string Cruiser = "Cruiser";
        public const string Spectating = "Spectating";
        public const string BuildMode = "BuildMode";
        public const string Terminal = "Terminal";
        public const string Emotes = "Emotes";

        /// <summary>Fixed presentation order of the actionable contexts.</summary>
        public static readonly IReadOnlyList<string> All = new[] { OnFoot, Cruiser, Spectating, BuildMode, Terminal, Emotes };

        /// <summary>Friendly display names for the contexts; unknown ids fall back to the raw id.</summary>
        public static string DisplayName(string id) => id switch
        {
            OnFoot => "On foot",
            Cruiser => "Cruiser (driving)",
            Spectating => Spectating,
            BuildMode => "Ship build mode",
            Terminal => Terminal,
            Emotes => Emotes,
            _ => id,
        };

        /// <summary>
        /// Keys ignore case and Resolve trims input first, so " Car " resolves to Cruiser; inner
        /// spaces must match exactly, as in "on foot".
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
        {
            ["onfoot"] = OnFoot, ["foot"] = OnFoot, ["on foot"] = OnFoot, ["walking"] = OnFoot, ["player"] = OnFoot,
            ["cruiser"] = Cruiser, ["vehicle"] = Cruiser, ["car"] = Cruiser, ["driving"] = Cruiser, ["drive"] = Cruiser,
            ["spectating"] = Spectating, ["spectate"] = Spectating, ["dead"] = Spectating,
            ["buildmode"] = BuildMode, ["build"] = BuildMode, ["build mode"] = BuildMode, ["ship build mode"] = BuildMode,
            ["terminal"] = Terminal, ["emotes"] = Emotes, ["emote"] = Emotes,
        };

        /// <summary>Resolves a user-typed context name to its canonical id ("cruiser" → Cruiser); null if unknown.</summary>
        public static string? Resolve(string? name)
            => name != null && Aliases.TryGetValue(name.Trim(), out var id) ? id : null;
    }

    /// <summary>
    /// One context a binding is active in. OverlapControl, when set, is the path it overlaps on
    /// instead of the row's own path.
    /// </summary>
    public readonly struct ContextUse : IEquatable<ContextUse>
    {
        public ContextUse(string context, string? label, string? overlapControl = null, bool guessed = false)
        {
            Context = context;
            Label = label;
            OverlapControl = overlapControl;
            Guessed = guessed;
        }

        public string Context { get; }
        public string? Label { get; }
        public string? OverlapControl { get; }

        /// <summary>
        /// This use came from a context guess rather than proven usage. Only ever downgrades
        /// conflicts it is part of: a pair that overlaps while one side is a guess becomes Possible
        /// (review-marked, never blocking) instead of a definite Conflict. See ConflictDetector.
        /// </summary>
        public bool Guessed { get; }

        public bool Equals(ContextUse other)
            => Context == other.Context && Label == other.Label && OverlapControl == other.OverlapControl && Guessed == other.Guessed;

        public override bool Equals(object? obj) => obj is ContextUse other && Equals(other);
        /// <summary>
        /// The hash joins the same four fields that Equals compares, so equal values always hash
        /// alike; a null Label or OverlapControl joins as an empty string.
        /// </summary>
        public override int GetHashCode() => (Context + "|" + Label + "|" + OverlapControl + "|" + Guessed).GetHashCode();
        public override string ToString() => Context + ":" + Label + (OverlapControl != null ? " @" + OverlapControl : "") + (Guessed ? " (guessed)" : "");
    }
}
