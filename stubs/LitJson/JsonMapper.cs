// Stand-in for LitJson's JsonMapper: text to JsonData and objects to JSON text, through System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        /// <summary>Parses JSON text; throws on anything that is not JSON.</summary>
        public static JsonData ToObject(string json)
        {
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                return JsonData.FromElement(doc.RootElement);
        }

        /// <summary>Writes JsonData, dictionaries, lists, scalars and plain objects (their public fields and properties).</summary>
        public static string ToJson(object obj) => Write(w => WriteValue(w, obj, 0));

        internal static string Write(Action<Utf8JsonWriter> body)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    body(w);
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void WriteValue(Utf8JsonWriter w, object v, int depth)
        {
            if (depth > 64) throw new JsonException("Max allowed object depth reached while trying to export from type " + v.GetType());
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case JsonData d: JsonData.Write(w, d); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e, CultureInfo.InvariantCulture)); return;
                case int or long or short or byte or sbyte or ushort or uint: w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case ulong u: w.WriteNumberValue(u); return;
                case float or double or decimal: w.WriteNumberValue(Convert.ToDouble(v, CultureInfo.InvariantCulture)); return;
                case DateTime dt: w.WriteStringValue(dt.ToString("s", CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in dict) { w.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture)); WriteValue(w, kv.Value, depth + 1); }
                    w.WriteEndObject();
                    return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (var x in list) WriteValue(w, x, depth + 1);
                    w.WriteEndArray();
                    return;
            }
            w.WriteStartObject();
            foreach (var f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(v), depth + 1); }
            foreach (var p in v.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.GetIndexParameters().Length == 0) { w.WritePropertyName(p.Name); WriteValue(w, p.GetValue(v), depth + 1); }
            w.WriteEndObject();
        }
    }
}
