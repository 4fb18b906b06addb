// Stand-in for MiniJSON (class MiniJSON.Json), handing on to System.Text.Json: Deserialize gives
// Dictionary<string,object>, List<object>, string, long (integers), double (fractions), bool and
// null; Serialize writes them back, whole-valued floats without a fraction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
                using var doc = JsonDocument.Parse(json);
                return Read(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out var l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case IDictionary d:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in d) { w.WritePropertyName(kv.Key.ToString()); Write(w, kv.Value); }
                    w.WriteEndObject();
                    break;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var x in list) Write(w, x);
                    w.WriteEndArray();
                    break;
                case float f when f != Math.Floor(f): w.WriteNumberValue(f); break;
                case float f: WriteNumber(w, f); break;
                case double d: WriteNumber(w, d); break;
                case decimal m: WriteNumber(w, (double)m); break;
                // Enums are written here as their numeric value. MiniJSON has no enum case and
                // writes them as the string of their name.
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); break;
                case char c: w.WriteStringValue(c.ToString()); break;
                default:
                    if (v.GetType().IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
                    else w.WriteStringValue(v.ToString());
                    break;
            }
        }

        static void WriteNumber(Utf8JsonWriter w, double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15) w.WriteNumberValue((long)d);
            else w.WriteNumberValue(d);
        }
    }
}
