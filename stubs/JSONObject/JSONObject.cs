// Stand-in for the "JSONObject" Unity library (here in namespace JSON), parsed and printed with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JSON
{
    /// <summary>A JSON value the game builds and reads field by field. Strings hold their decoded text;
    /// whole numbers keep every digit (i), as DateTime ticks need.</summary>
    public class JSONObject
    {
        public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

        public Type type = Type.NULL;
        /// <summary>The values of an OBJECT (in the order of keys) or of an ARRAY.</summary>
        public List<JSONObject> list = new List<JSONObject>();
        /// <summary>The field names of an OBJECT.</summary>
        public List<string> keys = new List<string>();
        public string str;
        public double n;
        /// <summary>A whole NUMBER, exact (n holds the same value as a double).</summary>
        public long i;
        /// <summary>True when the NUMBER is whole and i holds it exactly.</summary>
        public bool useInt;
        public bool b;

        public JSONObject() { }

        public JSONObject(Type t) { type = t; }

        public JSONObject(JSONObject[] objs)
        {
            type = Type.ARRAY;
            list.AddRange(objs);
        }

        /// <summary>Parses the text; text that is not JSON gives a NULL object.</summary>
        public JSONObject(string json) { Absorb(Parse(json)); }

        public static JSONObject obj => new JSONObject(Type.OBJECT);

        public static JSONObject Create() => new JSONObject();

        public static JSONObject Create(Type t) => new JSONObject(t);

        /// <summary>
        /// Parses the text (depth limits are not applied; the game never asks for strict). Empty text,
        /// or text that is not JSON, gives a NULL object.
        /// </summary>
        public static JSONObject Create(string val, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false) => Parse(val);

        public static JSONObject CreateStringObject(string val) => new JSONObject(Type.STRING) { str = val };

        public float f => (float)n;

        public int Count => list.Count;

        public JSONObject this[int index] => list[index];

        public JSONObject this[string key] => GetField(key);

        public bool HasField(string name) => keys.Contains(name);

        /// <summary>The first field of that name, or null.</summary>
        public JSONObject GetField(string name)
        {
            if (type != Type.OBJECT) return null;
            int index = keys.IndexOf(name);
            return index < 0 ? null : list[index];
        }

        /// <summary>Appends a value; a NULL or OBJECT becomes an ARRAY.</summary>
        public void Add(JSONObject obj)
        {
            if (type != Type.ARRAY)
            {
                type = Type.ARRAY;
                keys.Clear();
            }
            list.Add(obj ?? new JSONObject());
        }

        /// <summary>Appends a field; a NULL becomes an OBJECT (an ARRAY too, its items keyed by index).</summary>
        public void AddField(string name, JSONObject obj)
        {
            if (type != Type.OBJECT)
            {
                if (type != Type.ARRAY) list.Clear();
                keys.Clear();
                for (int k = 0; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
                type = Type.OBJECT;
            }
            keys.Add(name);
            list.Add(obj ?? new JSONObject());
        }

        public void AddField(string name, string val) => AddField(name, val == null ? new JSONObject() : CreateStringObject(val));

        public void AddField(string name, bool val) => AddField(name, new JSONObject(Type.BOOL) { b = val });

        public void AddField(string name, long val) => AddField(name, new JSONObject(Type.NUMBER) { i = val, n = val, useInt = true });

        /// <summary>Kept as the float's shortest text, so 0.1f prints as 0.1.</summary>
        public void AddField(string name, float val) =>
            AddField(name, new JSONObject(Type.NUMBER) { n = double.Parse(val.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), i = (long)val });

        /// <summary>Copies the other object's fields in: its values win, nested objects merge.</summary>
        public void Merge(JSONObject other)
        {
            if (other == null) return;
            if (type == Type.NULL) { Absorb(other); return; }
            if (type != Type.OBJECT || other.type != Type.OBJECT) return;
            for (int k = 0; k < other.keys.Count; k++)
            {
                var value = other.list[k];
                int index = keys.IndexOf(other.keys[k]);
                if (index < 0) AddField(other.keys[k], value);
                else if (list[index].type == Type.OBJECT && value.type == Type.OBJECT) list[index].Merge(value);
                else list[index] = value;
            }
        }

        void Absorb(JSONObject other)
        {
            type = other.type;
            list = new List<JSONObject>(other.list);
            keys = new List<string>(other.keys);
            str = other.str;
            n = other.n;
            i = other.i;
            useInt = other.useInt;
            b = other.b;
        }

        // ---- text ----

        static JSONObject Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JSONObject();
            try
            {
                var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (var doc = JsonDocument.Parse(text, options)) return FromElement(doc.RootElement);
            }
            catch (JsonException)
            {
                return new JSONObject();
            }
        }

        static JSONObject FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject(Type.OBJECT);
                    foreach (var p in e.EnumerateObject()) o.AddField(p.Name, FromElement(p.Value));
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONObject(Type.ARRAY);
                    foreach (var item in e.EnumerateArray()) a.list.Add(FromElement(item));
                    return a;
                case JsonValueKind.String:
                    return CreateStringObject(e.GetString());
                case JsonValueKind.Number:
                    var num = new JSONObject(Type.NUMBER) { n = double.Parse(e.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture) };
                    if (e.TryGetInt64(out var whole)) { num.i = whole; num.useInt = true; }
                    else num.i = (long)num.n;
                    return num;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONObject(Type.BOOL) { b = e.GetBoolean() };
                default:
                    return new JSONObject();
            }
        }

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        void Write(Utf8JsonWriter w)
        {
            switch (type)
            {
                case Type.OBJECT:
                    w.WriteStartObject();
                    for (int k = 0; k < list.Count; k++)
                    {
                        w.WritePropertyName(keys[k]);
                        list[k].Write(w);
                    }
                    w.WriteEndObject();
                    break;
                case Type.ARRAY:
                    w.WriteStartArray();
                    foreach (var item in list) item.Write(w);
                    w.WriteEndArray();
                    break;
                case Type.STRING:
                    if (str == null) w.WriteNullValue(); else w.WriteStringValue(str);
                    break;
                case Type.NUMBER:
                    if (useInt) w.WriteNumberValue(i);
                    else if (double.IsNaN(n) || double.IsInfinity(n)) w.WriteNullValue();
                    else w.WriteNumberValue(n);
                    break;
                case Type.BOOL:
                    w.WriteBooleanValue(b);
                    break;
                default:
                    w.WriteNullValue();
                    break;
            }
        }
    }
}
