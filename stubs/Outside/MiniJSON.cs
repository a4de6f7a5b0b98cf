// Working replacement for the MiniJSON library (outside code). Objects come back as
// Dictionary<string,object>, arrays as List<object>, integers as long, other numbers as double; null for
// malformed text. Parsing and writing hand on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    return convert(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = convert(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var i in e.EnumerateArray()) l.Add(convert(i));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long n;
                    if (e.TryGetInt64(out n)) return n;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    write(w, obj);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteNumberValue((double)f); return;
                case double db: w.WriteNumberValue(db); return;
                case decimal m: w.WriteNumberValue(m); return;
                // Enums are written as numbers here, where MiniJSON writes an enum's name as a
                // string.
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case ulong u: w.WriteNumberValue(u); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in dict)
                    {
                        w.WritePropertyName(kv.Key.ToString());
                        write(w, kv.Value);
                    }
                    w.WriteEndObject();
                    return;
                // Any IEnumerable becomes an array here, where MiniJSON makes arrays only of IList
                // and writes other values as their ToString text.
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var i in list) write(w, i);
                    w.WriteEndArray();
                    return;
                default: w.WriteStringValue(v.ToString()); return;
            }
        }
    }
}
