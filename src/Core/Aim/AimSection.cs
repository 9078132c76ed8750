using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LethalControls.Core.Aim
{
    /// <summary>
    /// The <c>"aim"</c> JSON object: every field of <see cref="AimProfile"/> under its catalog key, each a JSON
    /// number / bool / string. Unknown keys are skipped with a warning (a newer exporter wrote them), values are
    /// clamped to their range, enum spellings are accepted case-insensitively.
    /// </summary>
    public static class AimSection
    {
        public const string Key = "aim";

        /// <summary>An aim section has at most this many keys.</summary>
        public const int MaxKeys = 200;

        /// <summary>The section as a JSON object.</summary>
        public static JsonValue ToJson(AimProfile p)
        {
            // The output is built from the catalog alone, so a setting missing from the catalog is
            // never exported.
            var o = JsonValue.NewObject();
            foreach (var s in AimProfile.Settings)
            {
                var v = s.Get(p);
                switch (s.Kind)
                {
                    case AimValueKind.Bool:  o.Set(s.Key, JsonValue.Bool((bool)v)); break;
                    case AimValueKind.Float:
                    {
                        var f = (float)v;
                        // JSON has no NaN or Infinity, so the default is written in place of a
                        // non-finite float to keep the output parseable.
                        if (float.IsNaN(f) || float.IsInfinity(f)) f = (float)s.Default;
                        // A raw number uses the "R" format, so the float reads back bit-for-bit on
                        // import.
                        o.Set(s.Key, JsonValue.RawNumber(AimProfile.FormatFloat(f)));
                        break;
                    }
                    // Enums are written by name, which is the form TryConvert accepts back.
                    default: o.Set(s.Key, JsonValue.Str(v.ToString())); break;
                }
            }
            return o;
        }

        /// <summary>
        /// Read the section into a copy of <paramref name="current"/>. A missing key keeps the current value; a
        /// missing or non-object section gives <paramref name="current"/>. Every change and every discarded or
        /// clamped value gets a line in the import report.
        /// </summary>
        public static AimImport Read(JsonValue aim, AimProfile current)
        {
            // The import always works on a clone, so current is never modified and can serve as
            // the "before" side of the change list.
            var import = new AimImport(current.Clone());
            if (aim == null) return import;

            if (aim.Kind != JsonKind.Object)
            {
                import.Warnings.Add("The \"aim\" section is not an object; ignored.");
                return import;
            }

            // Counting caps the work on a huge or hostile object. The 201st key stops the loop
            // without being read.
            var count = 0;
            foreach (var kv in aim.Properties)
            {
                if (++count > MaxKeys)
                {
                    import.Warnings.Add($"The \"aim\" section has more than {MaxKeys} keys; the rest were ignored.");
                    break;
                }

                // Key lookup is ordinal and case-sensitive, so "sensx" is reported as an unknown
                // key.
                var setting = AimProfile.Find(kv.Key);
                if (setting == null)
                {
                    import.Warnings.Add($"Unknown aim setting \"{Clip(kv.Key)}\" skipped (made by a newer LethalControls?).");
                    continue;
                }

                // A rejected value leaves the current value in place. A clamped value is set and
                // also gives a warning.
                if (TryConvert(setting, kv.Value, out var value, out var warning))
                    setting.Set(import.Result, value);
                if (warning != null) import.Warnings.Add(warning);
            }

            // Out-of-range values and the deadzone pair go through the profile's own clamp.
            import.Warnings.AddRange(import.Result.Clamp());

            // Changes are computed against the clamped result, so a value that clamps back to the
            // current one is not reported.
            foreach (var s in AimProfile.Settings)
            {
                var before = s.Get(current);
                var after = s.Get(import.Result);
                if (!AimProfile.SameValue(s, before, after))
                    import.Changes.Add(new AimChange(s.Key, s.Format(before), s.Format(after)));
            }

            return import;
        }

        /// <summary>One value, or <c>false</c> with a warning when the JSON cannot be that kind of setting.</summary>
        private static bool TryConvert(AimSetting s, JsonValue json, out object value, out string warning)
        {
            value = null;
            warning = null;
            switch (s.Kind)
            {
                case AimValueKind.Bool:
                    if (json.AsBool != null) { value = json.AsBool.Value; return true; }
                    warning = $"{s.Key} must be true or false; skipped.";
                    return false;

                case AimValueKind.Float:
                    if (json.AsDouble == null) { warning = $"{s.Key} must be a number; skipped."; return false; }
                    var dv = json.AsDouble.Value;
                    // The comparison is done in double, so a value such as 1e40 clamps to Max
                    // instead of overflowing to infinity when cast to float.
                    var clamped = Math.Max((double)s.Min, Math.Min((double)s.Max, double.IsNaN(dv) ? (float)s.Default : dv));
                    // A value exactly at a bound gives no warning. A value that float precision
                    // rounds onto a bound is still compared as a double.
                    if (clamped != dv)
                        warning = $"{s.Key} = {json.RawNumberText ?? "?"} is out of range ({AimProfile.FormatFloat(s.Min)} to {AimProfile.FormatFloat(s.Max)}); using {AimProfile.FormatFloat((float)clamped)}.";
                    value = (float)clamped;
                    return true;

                default:
                    var text = json.AsString;
                    // Only names are matched, so a numeric string like "1" is rejected even though
                    // Enum.Parse would take it. Surrounding whitespace is ignored.
                    var named = text == null ? null : Enum.GetNames(s.EnumType).FirstOrDefault(n => string.Equals(n, text.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (named == null)
                    {
                        warning = $"{s.Key} must be one of {string.Join(", ", Enum.GetNames(s.EnumType))}; skipped.";
                        return false;
                    }
                    value = Enum.Parse(s.EnumType, named);
                    return true;
            }
        }

        /// <summary>
        /// Long unknown keys are cut to 40 characters in the warning: 37 characters plus "...".
        /// </summary>
        private static string Clip(string s) => s.Length <= 40 ? s : s.Substring(0, 37) + "...";

        /// <summary>"3 settings change" / "no change" for the end of the import report.</summary>
        public static string Summary(AimImport import) => import.Changes.Count switch
        {
            0 => "no change",
            1 => "1 setting changes",
            var n => n.ToString(CultureInfo.InvariantCulture) + " settings change",
        };
    }
}
