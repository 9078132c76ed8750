/*
 * Reads an input processor string left to right into calls, each a name with an optional
 * parenthesised list of key=value parameters, with the calls separated by commas. TryParse stops
 * at the first syntax error and reports the character index where it stopped. TryGetLookScale
 * parses first, then folds the calls into one per-axis scale. It multiplies ScaleVector2 factors
 * and flips signs for InvertVector2 in order, and lists every other processor as ignored rather
 * than failing.
 */
using System;
using System.Collections.Generic;

namespace LethalControls.Core.Aim
{
    /// <summary>Parses input processor strings such as <c>ScaleVector2(x=2,y=1),InvertVector2</c>.</summary>
    public static class ProcessorString
    {
        /// <summary>Split the text into calls; an empty text is no calls.</summary>
        public static bool TryParse(string text, out List<ProcessorCall> calls, out string error)
        {
            calls = new List<ProcessorCall>();
            error = null;
            // Null, empty or all-whitespace text is a valid empty list, so TryGetLookScale then
            // gives the neutral scale (1, 1).
            if (string.IsNullOrWhiteSpace(text)) return true;

            var i = 0;
            while (i < text.Length)
            {
                SkipSpace(text, ref i);
                if (i >= text.Length) break;

                var start = i;
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                // A name may hold letters, digits, '_' and '.'. Any other character where a name
                // should start, such as the second comma in "A,,B", leaves the name empty.
                var name = text.Substring(start, i - start);
                if (name.Length == 0)
                {
                    error = $"expected a processor name at {start}";
                    return false;
                }

                var parameters = new Dictionary<string, string>(StringComparer.Ordinal);
                SkipSpace(text, ref i);
                if (i < text.Length && text[i] == '(')
                {
                    // The first ')' after '(' closes the list. A value containing ')' ends the
                    // list early, and the remaining text then fails the ',' check.
                    var close = text.IndexOf(')', i);
                    if (close < 0)
                    {
                        error = $"missing ')' after {name}";
                        return false;
                    }

                    foreach (var part in text.Substring(i + 1, close - i - 1).Split(','))
                    {
                        // An empty piece, as in "(x=2,)", is skipped. A piece without '=', or one
                        // that starts with '=', is an error.
                        if (part.Trim().Length == 0) continue;
                        var eq = part.IndexOf('=');
                        if (eq <= 0)
                        {
                            error = $"parameter '{part.Trim()}' of {name} has no '='";
                            return false;
                        }
                        // A repeated key keeps its last value.
                        parameters[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                    }
                    i = close + 1;
                }

                calls.Add(new ProcessorCall(name, parameters));
                SkipSpace(text, ref i);
                // Each call must be followed by ',' or the end of the text. A trailing comma, as
                // in "A,", ends the loop without an error.
                if (i < text.Length)
                {
                    if (text[i] != ',')
                    {
                        error = $"expected ',' after {name} at {i}";
                        return false;
                    }
                    i++;
                }
            }
            return true;
        }

        /// <summary>
        /// The per-axis look scale of a processor string: <c>ScaleVector2</c> multiplies, <c>InvertVector2</c> flips
        /// the sign; every other processor is listed in <paramref name="ignored"/>.
        /// </summary>
        public static bool TryGetLookScale(string processors, out Vector2f scale, out List<string> ignored, out string error)
        {
            // Starts out neutral, so even a failed parse leaves (1, 1) in scale.
            scale = new Vector2f(1f, 1f);
            ignored = new List<string>();
            if (!TryParse(processors, out var calls, out error)) return false;

            var x = 1f;
            var y = 1f;
            foreach (var call in calls)
            {
                switch (call.Name)
                {
                    case "ScaleVector2":
                        // A missing or unusable x or y counts as 1, so ScaleVector2(x=2) gives (2,
                        // 1). Two ScaleVector2 calls multiply their factors.
                        x *= call.TryGetFloat("x", out var sx) ? sx : 1f;
                        y *= call.TryGetFloat("y", out var sy) ? sy : 1f;
                        break;
                    case "InvertVector2":
                        // Without parameters, InvertVector2 flips both axes. For example,
                        // ScaleVector2(x=2,y=1),InvertVector2(invertX=0) gives x = 2, y = -1.
                        if (!call.TryGetBool("invertX", out var invertX)) invertX = true;
                        if (!call.TryGetBool("invertY", out var invertY)) invertY = true;
                        if (invertX) x = -x;
                        if (invertY) y = -y;
                        break;
                    default:
                        ignored.Add(call.ToString());
                        break;
                }
            }

            scale = new Vector2f(x, y);
            return true;
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }
    }
}
