/*
 * Converts between a list of override entries and JSON text of the form
 * {"overrides":[{"action","origPath","path","groups"}, ...]}. Serialize writes that text directly
 * into a StringBuilder. Parse reads it through JsonReader, checks the shape and throws
 * JsonParseException at the first thing that does not fit. ParseOrEmpty wraps Parse so that blank
 * input and a parse failure both give an empty list; a failure also puts its message in the out
 * parameter.
 */
using System.Collections.Generic;
using System.Text;

namespace LethalControls.Core;

/// <summary>Reads and writes InputUtils' binding-overrides.json.</summary>
public static class BindingOverridesJson
{
    public static string Serialize(IEnumerable<OverrideEntry> entries)
    {
        var sb = new StringBuilder("{\"overrides\":[");
        // Cleared after the first entry so commas go only between objects; with no entries the
        // result is {"overrides":[]}.
        var first = true;
        foreach (var e in entries)
        {
            if (!first) sb.Append(',');
            first = false;
            sb.Append("{\"action\":");
            // A null field is written as JSON null, so Parse gives it back as null rather than "".
            WriteNullable(sb, e.Action);
            sb.Append(",\"origPath\":");
            WriteNullable(sb, e.OrigPath);
            sb.Append(",\"path\":");
            WriteNullable(sb, e.Path);
            sb.Append(",\"groups\":");
            WriteNullable(sb, e.Groups);
            sb.Append('}');
        }
        return sb.Append("]}").ToString();
    }

    public static List<OverrideEntry> Parse(string json)
    {
        var root = JsonReader.Parse(json);
        if (root.Kind != JsonKind.Object)
            throw new JsonParseException("override file is not a JSON object");
        // Any other top-level keys are ignored; only this array is read.
        var arr = root.Get("overrides");
        if (arr == null || arr.Kind != JsonKind.Array)
            throw new JsonParseException("override file has no \"overrides\" array");

        var list = new List<OverrideEntry>(arr.Items.Count);
        foreach (var item in arr.Items)
        {
            // One malformed entry rejects the whole file instead of being skipped.
            if (item.Kind != JsonKind.Object)
                throw new JsonParseException("override entry is not an object");
            list.Add(new OverrideEntry(
                Field(item, "action"),
                Field(item, "origPath"),
                Field(item, "path"),
                Field(item, "groups")));
        }
        return list;
    }

    /// <summary>Parse, but a missing file (null/empty) means no overrides, and a bad file
    /// yields an error message plus no overrides.</summary>
    public static List<OverrideEntry> ParseOrEmpty(string? json, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(json)) return new List<OverrideEntry>();
        // Only JsonParseException is caught here; any other exception from Parse reaches the
        // caller.
        try { return Parse(json!); }
        catch (JsonParseException e) { error = e.Message; return new List<OverrideEntry>(); }
    }

    private static string? Field(JsonValue obj, string key)
    {
        var v = obj.Get(key);
        // A missing key and an explicit null both give null; a number, boolean, array or object
        // throws.
        if (v == null || v.IsNull) return null;
        if (v.Kind != JsonKind.String)
            throw new JsonParseException("override field \"" + key + "\" must be a string or null");
        return v.AsString;
    }

    private static void WriteNullable(StringBuilder sb, string? s)
    {
        if (s is null) { sb.Append("null"); return; }
        JsonWriter.WriteString(sb, s);
    }
}
