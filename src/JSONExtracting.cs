// The game's typed reads of JSONObject fields, each with the fallback the caller gives.
using System;
using System.Globalization;
using System.Text.Json;
using Big;

namespace JSON
{
    /// <summary>
    /// Reads a field as a given kind. The fallback gives the value when the field is absent, null
    /// or of another kind; toError makes a fallback that throws instead. Without a fallback such a
    /// field reads as the kind's default (null, 0, false), and asJSONObject as an empty object.
    /// Numbers written as text ("12", "1.5E+400") read as numbers.
    /// </summary>
    public static class JSONExtracting
    {
        /// <summary>A required field is absent or unreadable.</summary>
        public class FieldException : Exception
        {
            public readonly string Key;

            public FieldException(JSONObject json, string key)
                : base("JSON field " + (key == null ? "" : "'" + key + "' ") + "missing or invalid in " + Excerpt(json))
            {
                Key = key;
            }

            static string Excerpt(JSONObject json)
            {
                var text = json == null ? "null" : json.ToString();
                return text.Length > 300 ? text.Substring(0, 300) + "…" : text;
            }
        }

        public static string asString(this JSONObject j, string key, Func<string> fallback = null) =>
            read(j, key, text, fallback);

        public static int asInt(this JSONObject j, string key, Func<int> fallback = null) =>
            read(j, key, f => f.type == JSONObject.Type.NUMBER ? (f.useInt ? checked((int)f.i) : checked((int)f.n))
                : int.Parse(text(f), NumberStyles.Integer, CultureInfo.InvariantCulture), fallback);

        public static long asLong(this JSONObject j, string key, Func<long> fallback = null) =>
            read(j, key, f => f.type == JSONObject.Type.NUMBER ? (f.useInt ? f.i : checked((long)f.n))
                : long.Parse(text(f), NumberStyles.Integer, CultureInfo.InvariantCulture), fallback);

        public static float asFloat(this JSONObject j, string key, Func<float> fallback = null) =>
            read(j, key, f => f.type == JSONObject.Type.NUMBER ? (float)f.n
                : float.Parse(text(f), NumberStyles.Float, CultureInfo.InvariantCulture), fallback);

        public static bool asBool(this JSONObject j, string key, Func<bool> fallback = null) =>
            read(j, key, f => f.type == JSONObject.Type.BOOL ? f.b : bool.Parse(text(f)), fallback);

        public static BigDouble asBigDouble(this JSONObject j, string key, Func<BigDouble> fallback = null) =>
            read(j, key, f => f.type == JSONObject.Type.NUMBER ? (f.useInt ? new BigDouble(f.i) : new BigDouble(f.n))
                : BigDouble.Parse(text(f)), fallback);

        /// <summary>The field, whatever its kind; an empty NULL object when it is absent.</summary>
        public static JSONObject asJSONObject(this JSONObject j, string key) =>
            j?.GetField(key) ?? JSONObject.Create();

        /// <summary>The field if it is of that kind, else an empty object of that kind.</summary>
        public static JSONObject asJSONObject(this JSONObject j, string key, JSONObject.Type type)
        {
            var field = j?.GetField(key);
            return field != null && field.type == type ? field : JSONObject.Create(type);
        }

        /// <summary>The field turned into a T by parse; the fallback when the field is absent or null.</summary>
        public static T asCustom<T>(this JSONObject j, string key, Func<JSONObject, T> parse, Func<T> fallback = null)
        {
            var field = j?.GetField(key);
            if (field != null && field.type != JSONObject.Type.NULL) return parse(field);
            return orElse(j, key, fallback);
        }

        /// <summary>A fallback that throws, naming the field and the object it is missing from.</summary>
        public static Func<T> toError<T>(this JSONObject j) => () => throw new FieldException(j, null);

        /// <summary>
        /// Decodes a JSON-escaped text (a JSON document that was stored as a string value and
        /// still carries its escapes, such as {\"a\":1}); text that is not escaped is returned as it is.
        /// </summary>
        public static string JSONUnescape(this string s)
        {
            if (s == null || s.IndexOf('\\') < 0) return s;
            try
            {
                using (var doc = JsonDocument.Parse("\"" + s + "\"")) return doc.RootElement.GetString();
            }
            catch (JsonException)
            {
                return s;
            }
        }

        /// <summary>
        /// Adds to target, under key, the document that PlayFab user data holds for that key
        /// (serverData[key].Value, a JSON text), when it is of the given kind. Returns target.
        /// </summary>
        public static JSONObject PopulateUserDataField(this JSONObject target, JSONObject serverData, string key, JSONObject.Type type)
        {
            var value = serverData.asJSONObject(key).GetField("Value");
            var data = value != null && value.type == JSONObject.Type.STRING ? JSONObject.Create(value.str.JSONUnescape()) : value;
            if (data != null && data.type == type) target.AddField(key, data);
            return target;
        }

        static string text(JSONObject f) => f.type == JSONObject.Type.STRING ? f.str : throw new InvalidCastException();

        static T read<T>(JSONObject j, string key, Func<JSONObject, T> convert, Func<T> fallback)
        {
            var field = j?.GetField(key);
            if (field != null && field.type != JSONObject.Type.NULL)
            {
                try { return convert(field); }
                catch (InvalidCastException) { }
                catch (FormatException) { }
                catch (OverflowException) { }
                catch (ArgumentNullException) { }
            }
            return orElse(j, key, fallback);
        }

        static T orElse<T>(JSONObject j, string key, Func<T> fallback)
        {
            if (fallback == null) return default;
            try
            {
                return fallback();
            }
            catch (FieldException e) when (e.Key == null)
            {
                throw new FieldException(j, key);
            }
        }
    }
}
