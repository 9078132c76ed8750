/*
 * A small JSON document model in which one class holds any value, tagged by JsonKind. Only the
 * fields that belong to its kind are filled. Null, True and False are shared instances, and
 * numbers are stored as literal text and parsed only when read. Objects keep their members as an
 * ordered list of pairs, so duplicate keys and member order survive. Get scans that list backwards
 * so the last duplicate wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LethalControls.Core
{
    public enum JsonKind { Null, Bool, Number, String, Array, Object }

    /// <summary>Document-model dynamic value. Numbers keep their literal text so documents
    /// can be re-emitted without disturbing anything.</summary>
    public sealed class JsonValue
    {
        /// <summary>
        /// These shared instances have no item or member list, so calling Add or Set on them
        /// throws.
        /// </summary>
        public static readonly JsonValue Null = new JsonValue(JsonKind.Null);
        public static readonly JsonValue True = new JsonValue(JsonKind.Bool) { _bool = true };
        public static readonly JsonValue False = new JsonValue(JsonKind.Bool);
        private bool _bool;
        private string _text;
        private List<JsonValue> _items;
        private List<KeyValuePair<string, JsonValue>> _props;

        private JsonValue(JsonKind kind) { Kind = kind; }
        public JsonKind Kind { get; }

        /// <summary>
        /// A null string becomes the shared Null value rather than a string value.
        /// </summary>
        public static JsonValue Str(string s) { return s == null ? Null : new JsonValue(JsonKind.String) { _text = s }; }
        public static JsonValue Bool(bool b) { return b ? True : False; }
        public static JsonValue Num(long n) { return new JsonValue(JsonKind.Number) { _text = n.ToString(CultureInfo.InvariantCulture) }; }
        /// <summary>
        /// The literal is kept as given, so re-emitting it reproduces the original text.
        /// </summary>
        internal static JsonValue RawNumber(string literal) { return new JsonValue(JsonKind.Number) { _text = literal }; }
        public static JsonValue NewArray() { return new JsonValue(JsonKind.Array) { _items = new List<JsonValue>() }; }
        public static JsonValue NewObject() { return new JsonValue(JsonKind.Object) { _props = new List<KeyValuePair<string, JsonValue>>() }; }

        public bool IsNull { get { return Kind == JsonKind.Null; } }

        /// <summary>
        /// Non-string kinds return null rather than throwing, as the other As getters do.
        /// </summary>
        public string AsString { get { return Kind == JsonKind.String ? _text : null; } }

        public bool? AsBool { get { return Kind == JsonKind.Bool ? _bool : null; } }

        public long? AsLong
        {
            get
            {
                // Only a plain integer literal parses, so "1.5" or "1e3" gives null here while
                // AsDouble gives 1.5 or 1000.
                return Kind == JsonKind.Number && long.TryParse(_text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var n) ? n : null;
            }
        }

        public double? AsDouble
        {
            get
            {
                return Kind == JsonKind.Number && double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
            }
        }

        /// <summary>Literal text for a number (exactly as read, or the decimal form of a long).</summary>
        public string RawNumberText { get { return Kind == JsonKind.Number ? _text : null; } }

        /// <summary>
        /// Non-array kinds report an empty list instead of null.
        /// </summary>
        public IReadOnlyList<JsonValue> Items { get { return _items ?? (IReadOnlyList<JsonValue>)Array.Empty<JsonValue>(); } }

        public IReadOnlyList<KeyValuePair<string, JsonValue>> Properties
        {
            get { return _props ?? (IReadOnlyList<KeyValuePair<string, JsonValue>>)Array.Empty<KeyValuePair<string, JsonValue>>(); }
        }

        /// <summary>Object member lookup; null when absent or this is not an object. When a
        /// document repeats a key the last occurrence wins.</summary>
        public JsonValue Get(string key)
        {
            if (_props == null) return null;
            // Scanning from the end makes the last occurrence of a repeated key win.
            for (int i = _props.Count - 1; i >= 0; i--)
            {
                if (string.Equals(_props[i].Key, key, StringComparison.Ordinal)) return _props[i].Value;
            }
            return null;
        }

        public JsonValue Add(JsonValue item)
        {
            if (_items == null) throw new InvalidOperationException("not an array");
            _items.Add(item);
            return this;
        }

        public JsonValue Set(string key, JsonValue value)
        {
            if (_props == null) throw new InvalidOperationException("not an object");
            // The pair is appended, never replaced, so setting a key twice keeps both pairs and
            // Get then returns the second.
            _props.Add(new KeyValuePair<string, JsonValue>(key, value));
            return this;
        }

        public JsonValue Set(string key, string value) { return Set(key, Str(value)); }

        public override string ToString() { return JsonWriter.Write(this, false); }
    }

    /// <summary>
    /// This derives from FormatException, so handlers that catch FormatException also catch parse
    /// failures.
    /// </summary>
    public sealed class JsonParseException : FormatException
    {
        public JsonParseException(string message) : base(message) { }
    }
}
