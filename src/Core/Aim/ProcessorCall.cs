/*
 * Holds one parsed processor: a name and its raw text parameters, read as typed values only when
 * asked. ProcessorString.TryParse builds these, and TryGetLookScale reads x, y, invertX and
 * invertY through the two getters.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LethalControls.Core.Aim
{
    /// <summary>One processor of an input processor string, with its parameters.</summary>
    public sealed class ProcessorCall
    {
        public ProcessorCall(string name, IReadOnlyDictionary<string, string> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }
        public IReadOnlyDictionary<string, string> Parameters { get; }

        /// <summary>A finite float parameter.</summary>
        public bool TryGetFloat(string key, out float value)
        {
            value = 0f;
            // Parses with the invariant culture, so "0.5" reads the same in every locale. A
            // missing key, unparsable text, NaN or infinity all give false, and the caller then
            // falls back to its own default.
            return Parameters.TryGetValue(key, out var text)
                && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>A bool parameter: true/false or 1/0.</summary>
        public bool TryGetBool(string key, out bool value)
        {
            value = false;
            if (!Parameters.TryGetValue(key, out var text)) return false;
            // bool.TryParse accepts "true" and "false" in any letter case. On top of that only the
            // exact texts "1" and "0" count, so "yes" fails.
            if (bool.TryParse(text, out value)) return true;
            if (text == "1") { value = true; return true; }
            if (text == "0") { value = false; return true; }
            return false;
        }

        /// <summary>
        /// Turns the call back into text, for example Clamp(min=0,max=1), for the ignored list.
        /// </summary>
        public override string ToString() =>
            Name + (Parameters.Count == 0 ? "" : "(" + string.Join(",", Parameters.Select(kv => kv.Key + "=" + kv.Value)) + ")");
    }
}
