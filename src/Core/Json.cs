/*
 * Reads and writes JSON through a JsonValue tree. The reader is a recursive-descent scanner over
 * one string with a single cursor: each method consumes its token and leaves the cursor just past
 * it, and each skips leading whitespace itself. The writer walks the tree back into text. Numbers
 * travel as their literal text, so a parsed number is written back exactly as it was read.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Lc.Common;
using UnityEngine;

namespace LethalControls.Core;

public enum MissingReason { SetHasNoSuchAction, NoMatchingBinding, AmbiguousMatch }

/// <summary>Reads JSON text into a <see cref="JsonValue"/> tree: objects keep their key order and repeated keys,
/// numbers keep their literal text.</summary>
public static class JsonReader
{
    /// <summary>
    /// Null text is read as empty, which fails with "expected a value". After one value only
    /// whitespace may remain, so "1 2" throws at the 2.
    /// </summary>
    public static JsonValue Parse(string text)
    {
        var reader = new Reader(text ?? "");
        var value = reader.Value();
        reader.SkipSpace();
        if (!reader.AtEnd) throw reader.Error("the end of the text");
        return value;
    }

    private sealed class Reader
    {
        private readonly string _s;
        private int _i;

        internal Reader(string s) { _s = s; }

        internal bool AtEnd => _i >= _s.Length;

        /// <summary>An ASCII digit next: JSON numbers have no other digits.</summary>
        private bool AtDigit => !AtEnd && _s[_i] >= '0' && _s[_i] <= '9';

        /// <summary>
        /// Only the four JSON whitespace characters are skipped. Any other space character makes
        /// the next token fail.
        /// </summary>
        internal void SkipSpace()
        {
            while (_i < _s.Length && (_s[_i] == ' ' || _s[_i] == '\t' || _s[_i] == '\n' || _s[_i] == '\r')) _i++;
        }

        internal JsonParseException Error(string expected)
        {
            int line = 1, column = 1;
            for (int k = 0; k < _i && k < _s.Length; k++)
            {
                if (_s[k] == '\n') { line++; column = 1; }
                else column++;
            }
            var found = AtEnd ? "end of text" : "'" + _s[_i] + "'";
            return new JsonParseException("expected " + expected + " at position " + _i + " (line " + line + ", column " + column + "), found " + found);
        }

        /// <summary>
        /// Dispatches on the first non-space character. A 't', 'f' or 'n' commits to that literal,
        /// so "nul" fails inside Literal rather than here.
        /// </summary>
        internal JsonValue Value()
        {
            SkipSpace();
            if (AtEnd) throw Error("a value");
            switch (_s[_i])
            {
                case '{': return Object();
                case '[': return Array();
                case '"': return JsonValue.Str(String());
                case 't': Literal("true"); return JsonValue.True;
                case 'f': Literal("false"); return JsonValue.False;
                case 'n': Literal("null"); return JsonValue.Null;
                default:
                    // A leading '+' or '.' does not start a number and fails here.
                    if (_s[_i] == '-' || AtDigit) return Number();
                    throw Error("a value");
            }
        }

        /// <summary>
        /// Entered on '{'. An empty object is accepted only directly after the brace, so a trailing
        /// comma as in {"a":1,} fails at '}' expecting a property name.
        /// </summary>
        private JsonValue Object()
        {
            var obj = JsonValue.NewObject();
            _i++;
            SkipSpace();
            if (!AtEnd && _s[_i] == '}') { _i++; return obj; }
            while (true)
            {
                SkipSpace();
                if (AtEnd || _s[_i] != '"') throw Error("a property name in double quotes");
                var key = String();
                SkipSpace();
                Expect(':');
                obj.Set(key, Value());
                SkipSpace();
                if (!AtEnd && _s[_i] == ',') { _i++; continue; }
                if (!AtEnd && _s[_i] == '}') { _i++; return obj; }
                throw Error("',' or '}'");
            }
        }

        /// <summary>
        /// Entered on '['. As in Object, "[1,]" fails: after the comma, Value meets ']' and throws
        /// expecting a value.
        /// </summary>
        private JsonValue Array()
        {
            var arr = JsonValue.NewArray();
            _i++;
            SkipSpace();
            if (!AtEnd && _s[_i] == ']') { _i++; return arr; }
            while (true)
            {
                arr.Add(Value());
                SkipSpace();
                if (!AtEnd && _s[_i] == ',') { _i++; continue; }
                if (!AtEnd && _s[_i] == ']') { _i++; return arr; }
                throw Error("',' or ']'");
            }
        }

        private void Expect(char c)
        {
            if (AtEnd || _s[_i] != c) throw Error("'" + c + "'");
            _i++;
        }

        private void Literal(string word)
        {
            // Only the word itself is checked. A following letter, as in "truex", is rejected
            // later by the caller, which expects a separator or the end.
            if (string.CompareOrdinal(_s, _i, word, 0, word.Length) != 0) throw Error("'" + word + "'");
            _i += word.Length;
        }

        private string String()
        {
            _i++;
            var sb = new StringBuilder();
            while (true)
            {
                if (AtEnd) throw Error("a closing '\"'");
                char c = _s[_i];
                if (c == '"') { _i++; return sb.ToString(); }
                if (c < 0x20) throw Error("an escaped control character");
                if (c != '\\') { sb.Append(c); _i++; continue; }
                _i++;
                if (AtEnd) throw Error("an escape character");
                switch (_s[_i])
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        // The bound check also requires at least one character after the four
                        // digits, which an unterminated string could not supply anyway.
                        if (_i + 4 >= _s.Length || !int.TryParse(_s.Substring(_i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var code))
                            throw Error("four hex digits after \\u");
                        sb.Append((char)code);
                        _i += 4;
                        break;
                    default: throw Error("a valid escape character after a backslash");
                }
                _i++;
            }
        }

        /// <summary>
        /// Follows the JSON number grammar: an optional minus, then either a single 0 or a run of
        /// digits, then an optional fraction and an optional exponent. A leading zero is consumed
        /// alone, so in "01" the '1' is left for the caller, which then fails. A slice such as
        /// "-1.5e+3" is stored unconverted.
        /// </summary>
        private JsonValue Number()
        {
            int start = _i;
            if (_s[_i] == '-') _i++;
            if (!AtDigit) throw Error("a digit");
            if (_s[_i] == '0') _i++;
            else Digits();
            if (!AtEnd && _s[_i] == '.')
            {
                _i++;
                if (!AtDigit) throw Error("a digit after '.'");
                Digits();
            }
            if (!AtEnd && (_s[_i] == 'e' || _s[_i] == 'E'))
            {
                _i++;
                if (!AtEnd && (_s[_i] == '+' || _s[_i] == '-')) _i++;
                if (!AtDigit) throw Error("a digit in the exponent");
                Digits();
            }
            return JsonValue.RawNumber(_s.Substring(start, _i - start));
        }

        private void Digits()
        {
            while (AtDigit) _i++;
        }
    }
}

/// <summary>Writes a <see cref="JsonValue"/> tree as JSON text, compact or indented by two spaces.</summary>
public static class JsonWriter
{
    public static string Write(JsonValue value, bool pretty)
    {
        var sb = new StringBuilder();
        Write(sb, value, pretty, 0);
        return sb.ToString();
    }

    /// <summary>A JSON string literal: quotes, backslashes and control characters escaped.</summary>
    public static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    /// <summary>
    /// Any kind other than the five named cases falls through to the object branch.
    /// </summary>
    private static void Write(StringBuilder sb, JsonValue v, bool pretty, int depth)
    {
        switch (v.Kind)
        {
            case JsonKind.Null: sb.Append("null"); break;
            // Anything other than an AsBool of true is written as false.
            case JsonKind.Bool: sb.Append(v.AsBool == true ? "true" : "false"); break;
            case JsonKind.Number: sb.Append(v.RawNumberText); break;
            case JsonKind.String: WriteString(sb, v.AsString); break;
            case JsonKind.Array:
                Container(sb, '[', ']', v.Items.Count, pretty, depth, i => Write(sb, v.Items[i], pretty, depth + 1));
                break;
            default:
                Container(sb, '{', '}', v.Properties.Count, pretty, depth, i =>
                {
                    WriteString(sb, v.Properties[i].Key);
                    sb.Append(pretty ? ": " : ":");
                    Write(sb, v.Properties[i].Value, pretty, depth + 1);
                });
                break;
        }
    }

    /// <summary>
    /// Pretty output puts each item on its own line, indented two spaces per level below the
    /// container, and puts the closing bracket back at the container's own level. Empty containers
    /// stay as [] or {} with no newline. For example, [1,2] at depth 0 prints "[", "\n  1", ",",
    /// "\n  2", "\n]".
    /// </summary>
    private static void Container(StringBuilder sb, char open, char close, int count, bool pretty, int depth, Action<int> item)
    {
        sb.Append(open);
        for (int i = 0; i < count; i++)
        {
            if (i > 0) sb.Append(',');
            if (pretty) sb.Append('\n').Append(' ', (depth + 1) * 2);
            item(i);
        }
        if (pretty && count > 0) sb.Append('\n').Append(' ', depth * 2);
        sb.Append(close);
    }
}
