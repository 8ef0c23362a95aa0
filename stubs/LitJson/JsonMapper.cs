// Stand-in for LitJson's JsonMapper (JSON text to JsonData trees, parsed on System.Text.Json), written from the scripts' calls.
using System;
using System.Globalization;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        private static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        public static T ToObject<T>(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            json = json.TrimStart('\uFEFF');
            if (json.Trim().Length == 0) return default(T);
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, Options); }
            catch (System.Text.Json.JsonException e) { throw new JsonException("Invalid JSON text: " + e.Message, e); }
            using (doc)
            {
                var root = doc.RootElement;
                if (typeof(T) == typeof(JsonData) || typeof(T) == typeof(IJsonWrapper) || typeof(T) == typeof(object))
                    return (T)(object)Read(root);
                if (typeof(T) == typeof(JsonData[]))
                {
                    if (root.ValueKind == JsonValueKind.Null) return default(T);
                    if (root.ValueKind != JsonValueKind.Array) throw new JsonException("Can't read a " + root.ValueKind + " as JsonData[]");
                    var result = new JsonData[root.GetArrayLength()];
                    int n = 0;
                    foreach (var item in root.EnumerateArray()) result[n++] = Read(item);
                    return (T)(object)result;
                }
                // Real LitJson maps JSON onto any class by reflection. This stub supports only
                // JsonData and JsonData[], and throws NotSupportedException for every other type.
                throw new NotSupportedException("This LitJson stand-in maps only to JsonData and JsonData[], not " + typeof(T));
            }
        }

        private static JsonData Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = JsonData.NewObject();
                    var dict = (System.Collections.IDictionary)o;
                    foreach (var p in e.EnumerateObject())
                    {
                        if (dict.Contains(p.Name)) throw new JsonException("Duplicate key '" + p.Name + "' in a JSON object");
                        dict.Add(p.Name, Read(p.Value));
                    }
                    return o;
                case JsonValueKind.Array:
                    var a = JsonData.NewArray();
                    foreach (var item in e.EnumerateArray()) a.Add(Read(item));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                case JsonValueKind.Number: return Number(e.GetRawText());
                default: return null;
            }
        }

        // LitJson's reader: a number with '.', 'e' or 'E' is a double, otherwise an int, else a long.
        private static JsonData Number(string text)
        {
            if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
            {
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return new JsonData(i);
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return new JsonData(l);
            }
            return new JsonData(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
