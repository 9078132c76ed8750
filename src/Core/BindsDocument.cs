/*
 * Converts a binds document between its in-memory values and a JSON tree. Parse checks the root's
 * format and version, reads the metadata, include, contexts and aim sections, then loads every set
 * under size limits. Soft problems go into Warnings; hard ones throw BindsFormatException. ToJson
 * writes the values back with a fixed key and set order, and Serialize turns that tree into text.
 * Parse fills sets through GetOrAddSet, and ToJson writes a mod's info only when a set with the
 * same id exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LethalControls.Core
{
    /// <summary>
    /// An in-memory lc-binds document: the value layer between the game and the JSON text.
    /// A loaded document keeps the file's raw values (including labels this game version does not know).
    /// </summary>
    public sealed class BindsDocument
    {
        /// <summary>
        /// Parse requires exactly this value in "format", and ToJson always writes it.
        /// </summary>
        public const string FormatName = "lc-binds";
        /// <summary>
        /// Parse rejects any "v" above this, so raising it is what lets newer files load.
        /// </summary>
        public const int CurrentVersion = 1;
        /// <summary>Safety backstop against hostile files.</summary>
        public const int MaxEntries = 20_000;
        /// <summary>
        /// Applies to every set id and to each of an entry's five string fields; Clip separately
        /// shortens values to 60 characters for error messages.
        /// </summary>
        public const int MaxStringLength = 1024;

        /// <summary>
        /// An empty string means absent: ToJson omits the key, and Parse turns a missing key into
        /// "" through Str, so both cases round-trip the same way.
        /// </summary>
        public string Created { get; set; } = "";
        public string Game { get; set; } = "";
        public string InputUtils { get; set; } = "";
        public string Generator { get; set; } = "";
        /// <summary>
        /// Parse overwrites this only when "include" is an array, so a file without one loads as
        /// Both.
        /// </summary>
        public DeviceSet Include { get; set; } = DeviceSet.Both;
        public List<string> Contexts { get; } = new();
        /// <summary>The raw "aim" object when the file has one; null otherwise.</summary>
        public JsonValue? Aim { get; set; }

        /// <summary>Set id ("vanilla"/mod guid/"fixed") → entries. Dictionary key order is not serialized; Serialize() sorts with a stable rule.</summary>
        public Dictionary<string, List<BindEntry>> Sets { get; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Keyed like Sets, so ToJson can match each mod to the set it describes.
        /// </summary>
        public Dictionary<string, ModInfo> Mods { get; } = new(StringComparer.Ordinal);
        /// <summary>Human-readable problems found while loading (unknown include values, a non-object aim, duplicate entries).</summary>
        public List<string> Warnings { get; } = new();

        /// <summary>
        /// Sums across all sets, e.g. sets of 3 and 2 entries give 5.
        /// </summary>
        public int EntryCount => Sets.Values.Sum(s => s.Count);

        /// <summary>The entry list for a set, creating it when missing.</summary>
        public List<BindEntry> GetOrAddSet(string setId)
        {
            // On a miss this stores the new list and also hands it back, so the caller always gets
            // the list that lives in Sets.
            if (!Sets.TryGetValue(setId, out var list))
                Sets[setId] = list = new List<BindEntry>();
            return list;
        }

        /// <summary>UTC ISO-8601 with a literal T and a literal Z, formatted with the invariant culture.</summary>
        public static string FormatTimestamp(DateTime utc)
            => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        /// <summary>Set ids in the deterministic serialization order: "vanilla" first, then mod guids and "fixed" ordinal.</summary>
        public IEnumerable<string> OrderedSetIds()
            => Sets.Keys.OrderBy(k => k == BindRow.VanillaSetId ? 0 : 1).ThenBy(k => k, StringComparer.Ordinal);

        /// <summary>The document tree with a deterministic key order.</summary>
        public JsonValue ToJson()
        {
            // "format" and "v" come first, then the optional metadata in a fixed order.
            var root = JsonValue.NewObject()
                .Set("format", FormatName).Set("v", JsonValue.Num(CurrentVersion));
            if (Created.Length > 0) root.Set("created", Created);
            if (Generator.Length > 0) root.Set("generator", Generator);
            if (Game.Length > 0) root.Set("game", Game);
            if (InputUtils.Length > 0) root.Set("inpututils", InputUtils);

            // Written as kbm then gamepad. A None value writes an empty array, which Parse reads
            // back as Both.
            var include = JsonValue.NewArray();
            if (DeviceSets.Contains(Include, DeviceKind.Kbm)) include.Add(JsonValue.Str("kbm"));
            if (DeviceSets.Contains(Include, DeviceKind.Pad)) include.Add(JsonValue.Str("gamepad"));
            root.Set("include", include);

            // Omitted when empty; Parse then leaves Contexts empty, so the round trip holds.
            if (Contexts.Count > 0)
            {
                var cs = JsonValue.NewArray();
                foreach (var c in Contexts) cs.Add(JsonValue.Str(c));
                root.Set("contexts", cs);
            }

            if (Aim != null) root.Set("aim", Aim);

            var sets = JsonValue.NewObject();
            foreach (var id in OrderedSetIds())
            {
                var arr = JsonValue.NewArray();
                foreach (var e in Sets[id])
                {
                    var o = JsonValue.NewObject().Set("a", e.Action);
                    // "part" is written only when it is non-empty. "orig", "path" and "g" are
                    // always written, even as "", which Parse accepts as strings.
                    if (e.Part.Length > 0) o.Set("part", e.Part);
                    o.Set("orig", e.Orig).Set("path", e.Path).Set("g", e.Group);
                    arr.Add(o);
                }
                sets.Set(id, arr);
            }
            root.Set("sets", sets);

            var mods = JsonValue.NewObject();
            foreach (var kv in Mods.OrderBy(k => k.Key, StringComparer.Ordinal))
                if (Sets.ContainsKey(kv.Key)) // only sections we actually wrote (probe-only Mods entries are not a source of truth)
                    mods.Set(kv.Key, JsonValue.NewObject()
                        .Set("guid", kv.Value.Guid).Set("name", kv.Value.Name).Set("ver", kv.Value.Version));
            // The whole "mods" key is left out when no mod matched a written set.
            if (mods.Properties.Count > 0) root.Set("mods", mods);

            return root;
        }

        /// <summary>Serialized text; pretty output ends with one trailing LF.</summary>
        public string Serialize(bool pretty = true) => JsonWriter.Write(ToJson(), pretty) + (pretty ? "\n" : "");

        public static BindsDocument Parse(string text)
        {
            // Rejects empty or whitespace-only text before the JSON reader sees it.
            if (string.IsNullOrWhiteSpace(text)) throw new BindsFormatException("The binds file is empty.");
            JsonValue root;
            // JSON errors are rewrapped, so callers catch a single exception type.
            try { root = JsonReader.Parse(text); }
            catch (JsonParseException e) { throw new BindsFormatException("Not valid JSON: " + e.Message); }
            if (root.Kind != JsonKind.Object)
                throw new BindsFormatException("Not an lc-binds document (expected a JSON object).");
            if (root.Get("format")?.AsString != FormatName)
                throw new BindsFormatException("Not an lc-binds document (\"format\" must be \"lc-binds\").");
            var version = root.Get("v")?.AsLong;
            // A missing "v" fails here, and so do 0 and negative values; for example, 2 passes
            // this check but fails the next one while CurrentVersion is 1.
            if (version is null or < 1)
                throw new BindsFormatException("Invalid lc-binds version (\"v\" must be a positive integer).");
            if (version > CurrentVersion)
                throw new BindsFormatException("This binds file uses format v" + version
                    + ", made by a newer LethalControls. Update the mod to import it.");

            var doc = new BindsDocument
            {
                Created = Str(root, "created"),
                Generator = Str(root, "generator"),
                Game = Str(root, "game"),
                InputUtils = Str(root, "inpututils"),
            };

            // include: case-sensitive "kbm"/"gamepad" members; an empty array means Both (DeviceSet.None is never written).
            var include = root.Get("include");
            // The check is case-sensitive. ["kbm","x"] gives Kbm plus one warning; [] and ["x"]
            // both end up as Both, since None is mapped to Both.
            if (include is { Kind: JsonKind.Array })
            {
                var ds = DeviceSet.None;
                foreach (var v in include.Items)
                    switch (v.AsString)
                    {
                        case "kbm": ds |= DeviceSet.Kbm; break;
                        case "gamepad": ds |= DeviceSet.Pad; break;
                        default: doc.Warnings.Add("Unknown \"include\" value " + v + " ignored."); break;
                    }
                doc.Include = ds == DeviceSet.None ? DeviceSet.Both : ds;
            }

            var contexts = root.Get("contexts");
            // Items with no string value are skipped without a warning.
            if (contexts is { Kind: JsonKind.Array })
                foreach (var c in contexts.Items)
                    if (c.AsString != null) doc.Contexts.Add(c.AsString);

            var aim = root.Get("aim");
            if (aim != null)
            {
                // A JSON null "aim" counts as absent and gives no warning; any other non-object
                // gets one.
                if (aim.Kind == JsonKind.Object) doc.Aim = aim;
                else if (!aim.IsNull) doc.Warnings.Add("The \"aim\" section is not an object; ignored.");
            }

            var sets = root.Get("sets");
            // "sets" is the only required section besides "format" and "v".
            if (sets is not { Kind: JsonKind.Object })
                throw new BindsFormatException("The binds file has no \"sets\" object.");

            // This counter runs across all sets, so the MaxEntries cap applies to the whole
            // document, not to each set.
            int total = 0;
            foreach (var kv in sets.Properties)
            {
                var id = kv.Key;
                // Empty ids are rejected as well as over-long ones.
                if (id.Length == 0 || id.Length > MaxStringLength)
                    throw new BindsFormatException("Invalid set id \"" + Clip(id) + "\".");
                if (kv.Value.Kind != JsonKind.Array)
                    throw new BindsFormatException("Set \"" + Clip(id) + "\" must be an array.");
                var list = doc.GetOrAddSet(id);
                int idx = 0;
                foreach (var item in kv.Value.Items)
                {
                    // idx is 1-based and used only in messages. total is raised before the item's
                    // type is checked, so malformed items also count toward the cap.
                    idx++;
                    if (++total > MaxEntries)
                        throw new BindsFormatException("The binds file has more than " + MaxEntries + " entries.");
                    if (item.Kind != JsonKind.Object)
                        throw new BindsFormatException("Entry " + idx + " of set \"" + Clip(id) + "\" is not an object.");
                    var a = item.Get("a")?.AsString;
                    if (string.IsNullOrEmpty(a))
                        throw new BindsFormatException("Entry " + idx + " of set \"" + Clip(id) + "\" has no action name (\"a\").");
                    var orig = item.Get("orig");
                    // Because && binds tighter than ||, this throws when "orig" is missing, or
                    // when it is neither a string nor null. A JSON null orig becomes "".
                    if (orig == null || orig.Kind != JsonKind.String && !orig.IsNull)
                        throw new BindsFormatException("Entry " + idx + " (" + Clip(a) + ") of set \"" + Clip(id) + "\" has no \"orig\" path.");
                    var path = item.Get("path");
                    // Unlike "orig", "path" may be missing or null; both become "".
                    if (path != null && path.Kind != JsonKind.String && !path.IsNull)
                        throw new BindsFormatException("Entry " + idx + " (" + Clip(a) + ") of set \"" + Clip(id) + "\": \"path\" must be a string.");

                    var entry = new BindEntry(a, item.Get("part")?.AsString ?? "",
                        orig.AsString ?? "", path?.AsString ?? "", item.Get("g")?.AsString ?? "");
                    // Lengths are checked on the values as read, after the defaults for missing
                    // fields.
                    if (entry.Action.Length > MaxStringLength || entry.Orig.Length > MaxStringLength
                        || entry.Path.Length > MaxStringLength || entry.Part.Length > MaxStringLength || entry.Group.Length > MaxStringLength)
                        throw new BindsFormatException("Entry " + idx + " of set \"" + Clip(id) + "\" has an over-long value.");

                    // The search is linear, so loading one set is quadratic in its size, bounded
                    // by MaxEntries. A duplicate keeps the earlier entry's position but takes the
                    // later entry's values.
                    int dupIdx = list.FindIndex(x => x.SameIdentity(entry));
                    if (dupIdx >= 0)
                    {
                        doc.Warnings.Add("Duplicate entry " + entry.Action + " in \"" + id + "\": the later one wins.");
                        list[dupIdx] = entry;
                    }
                    else list.Add(entry);
                }
            }

            var mods = root.Get("mods");
            // "mods" is optional; members that are not objects are skipped silently.
            if (mods is { Kind: JsonKind.Object })
                foreach (var kv in mods.Properties)
                    if (kv.Value.Kind == JsonKind.Object)
                        doc.Mods[kv.Key] = new ModInfo(Str(kv.Value, "guid"), Str(kv.Value, "name"), Str(kv.Value, "ver"));

            return doc;
        }

        /// <summary>
        /// Turns a missing key into "", which is how absent metadata becomes the empty default.
        /// </summary>
        private static string Str(JsonValue obj, string key) => obj.Get(key)?.AsString ?? "";

        /// <summary>Keeps a hostile 1 KB set id from ballooning a warning line.</summary>
        private static string Clip(string s) => s.Length <= 60 ? s : s[..57] + "...";
    }
}
