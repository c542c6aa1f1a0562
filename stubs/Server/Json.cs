// Stand-in for the back end: small helpers for reading the JSON store (System.Text.Json.Nodes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public static class Json
    {
        /// <summary>Replies keep the property names as written (PascalCase, like the app's DTOs).</summary>
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static string Serialize(object value) => JsonSerializer.Serialize(value, Options);

        /// <summary>The value under key as text: strings as they are, numbers and bools in invariant form, null if absent.</summary>
        public static string Str(this JsonNode node, string key)
        {
            var value = node?[key];
            if (value == null) return null;
            if (value is JsonValue v)
            {
                if (v.TryGetValue(out string s)) return s;
                if (v.TryGetValue(out bool b)) return b ? "true" : "false";
                if (v.TryGetValue(out double d)) return d.ToString(CultureInfo.InvariantCulture);
            }
            return value.ToJsonString();
        }

        public static bool Bool(this JsonNode node, string key)
        {
            var value = node?[key] as JsonValue;
            if (value == null) return false;
            if (value.TryGetValue(out bool b)) return b;
            if (value.TryGetValue(out string s)) return s == "true" || s == "True" || s == "Y" || s == "1";
            return false;
        }

        public static double? Num(this JsonNode node, string key)
        {
            var value = node?[key] as JsonValue;
            if (value == null) return null;
            if (value.TryGetValue(out double d)) return d;
            if (value.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return null;
        }

        public static IEnumerable<JsonObject> Objects(this JsonNode array)
        {
            return (array as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
        }

        /// <summary>The strings of a JSON array (e.g. a user's "Sites").</summary>
        public static List<string> Strings(this JsonNode array)
        {
            return (array as JsonArray)?.Select(x => x is JsonValue v && v.TryGetValue(out string s) ? s : x?.ToJsonString()).ToList()
                   ?? new List<string>();
        }

        public static JsonObject Copy(this JsonObject node) => (JsonObject)node.DeepClone();

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
