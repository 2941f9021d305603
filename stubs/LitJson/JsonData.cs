// Stand-in for LitJson (the game's non-stock build): JsonData reads a missing key as null and has ValueAs* accessors; parsing and writing go through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    /// <summary>A JSON value. Objects keep their keys in insertion order; a JSON null is stored as a C# null.</summary>
    public class JsonData : IEnumerable
    {
        JsonType type;
        object scalar;
        OrderedDictionary<string, JsonData> obj;
        List<JsonData> arr;

        public JsonData() { }
        public JsonData(string v) { type = JsonType.String; scalar = v; }
        public JsonData(int v) { type = JsonType.Int; scalar = v; }
        public JsonData(long v) { type = JsonType.Long; scalar = v; }
        public JsonData(double v) { type = JsonType.Double; scalar = v; }
        public JsonData(bool v) { type = JsonType.Boolean; scalar = v; }
        /// <summary>
        /// Stock LitJson's object constructor wraps only bool, double, int, long and string and
        /// throws ArgumentException for anything else. This stub also takes float, decimal, the
        /// small and unsigned integer types, and another JsonData, whose object or array it shares
        /// rather than copies.
        /// </summary>
        public JsonData(object v)
        {
            switch (v)
            {
                case null: break;
                case string s: type = JsonType.String; scalar = s; break;
                case int i: type = JsonType.Int; scalar = i; break;
                case long l: type = JsonType.Long; scalar = l; break;
                case bool b: type = JsonType.Boolean; scalar = b; break;
                case JsonData d: type = d.type; scalar = d.scalar; obj = d.obj; arr = d.arr; break;
                case IConvertible c when v is double || v is float || v is decimal: type = JsonType.Double; scalar = c.ToDouble(CultureInfo.InvariantCulture); break;
                case IConvertible c when v is short || v is byte || v is sbyte || v is ushort: type = JsonType.Int; scalar = c.ToInt32(CultureInfo.InvariantCulture); break;
                case IConvertible c when v is uint || v is ulong: type = JsonType.Long; scalar = c.ToInt64(CultureInfo.InvariantCulture); break;
                default: throw new ArgumentException("Unable to wrap " + v.GetType() + " in a JsonData");
            }
        }

        public bool IsObject => type == JsonType.Object;
        public bool IsArray => type == JsonType.Array;
        public bool IsString => type == JsonType.String;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsDouble => type == JsonType.Double;
        public bool IsBoolean => type == JsonType.Boolean;
        public JsonType GetJsonType() => type;

        OrderedDictionary<string, JsonData> AsObject()
        {
            if (type == JsonType.None) { type = JsonType.Object; obj = new OrderedDictionary<string, JsonData>(); }
            if (type != JsonType.Object) throw new InvalidOperationException("JsonData is a " + type + ", not an object");
            return obj;
        }

        List<JsonData> AsList()
        {
            if (type == JsonType.None) { type = JsonType.Array; arr = new List<JsonData>(); }
            if (type != JsonType.Array) throw new InvalidOperationException("JsonData is a " + type + ", not an array");
            return arr;
        }

        /// <summary>The value under key, or null when the key is missing or this is not an object.</summary>
        public JsonData this[string key]
        {
            get { JsonData v; return type == JsonType.Object && obj.TryGetValue(key, out v) ? v : null; }
            set { AsObject()[key] = value; }
        }

        public JsonData this[int index]
        {
            get { return type == JsonType.Object ? obj.GetAt(index).Value : AsList()[index]; }
            set { AsList()[index] = value; }
        }

        /// <summary>
        /// Stock LitJson throws InvalidOperationException when Count is read on a value that is
        /// neither an array nor an object. This stub gives 0 instead.
        /// </summary>
        public int Count => type == JsonType.Object ? obj.Count : type == JsonType.Array ? arr.Count : 0;
        public ICollection<string> Keys => type == JsonType.Object ? obj.Keys : (ICollection<string>)Array.Empty<string>();
        public bool ContainsKey(string key) => type == JsonType.Object && obj.ContainsKey(key);

        public int Add(object value)
        {
            var list = AsList();
            list.Add(value == null ? null : value as JsonData ?? new JsonData(value));
            return list.Count - 1;
        }

        public void Clear()
        {
            if (type == JsonType.Object) obj.Clear();
            else if (type == JsonType.Array) arr.Clear();
        }

        /// <summary>Arrays enumerate their elements, objects their values.</summary>
        public IEnumerator GetEnumerator()
        {
            if (type == JsonType.Object) return obj.Values.GetEnumerator();
            if (type == JsonType.Array) return arr.GetEnumerator();
            return Array.Empty<JsonData>().GetEnumerator();
        }

        // Lenient accessors: numbers, numeric strings and booleans convert into one another.
        public IDictionary<string, JsonData> ValueAsObject() => type == JsonType.Object ? obj : null;
        public IList<JsonData> ValueAsArray() => type == JsonType.Array ? arr : null;

        public string ValueAsString()
        {
            switch (type)
            {
                case JsonType.String: return (string)scalar;
                case JsonType.Int: case JsonType.Long: return Convert.ToString(scalar, CultureInfo.InvariantCulture);
                case JsonType.Double: return ((double)scalar).ToString("R", CultureInfo.InvariantCulture);
                case JsonType.Boolean: return (bool)scalar ? "true" : "false";
                case JsonType.None: return null;
                default: return ToJson();
            }
        }

        public double ValueAsDouble()
        {
            switch (type)
            {
                case JsonType.Int: return (int)scalar;
                case JsonType.Long: return (long)scalar;
                case JsonType.Double: return (double)scalar;
                case JsonType.Boolean: return (bool)scalar ? 1 : 0;
                case JsonType.String:
                    double d;
                    return double.TryParse(((string)scalar).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
                default: return 0;
            }
        }

        public long ValueAsLong()
        {
            switch (type)
            {
                case JsonType.Int: return (int)scalar;
                case JsonType.Long: return (long)scalar;
                case JsonType.String:
                    long l;
                    if (long.TryParse(((string)scalar).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                    return (long)ValueAsDouble();
                default: return (long)ValueAsDouble();
            }
        }

        public int ValueAsInt() => (int)ValueAsLong();

        public bool ValueAsBoolean()
        {
            switch (type)
            {
                case JsonType.Boolean: return (bool)scalar;
                case JsonType.String:
                    var s = ((string)scalar).Trim();
                    bool b;
                    if (bool.TryParse(s, out b)) return b;
                    return ValueAsDouble() != 0;
                default: return ValueAsDouble() != 0;
            }
        }

        /// <summary>
        /// A null string converts to a null reference here, whereas stock LitJson wraps it in a
        /// string-typed JsonData.
        /// </summary>
        public static implicit operator JsonData(string v) => v == null ? null : new JsonData(v);
        public static implicit operator JsonData(int v) => new JsonData(v);
        public static implicit operator JsonData(long v) => new JsonData(v);
        public static implicit operator JsonData(double v) => new JsonData(v);
        public static implicit operator JsonData(bool v) => new JsonData(v);

        public static explicit operator string(JsonData d) => d == null ? null : d.ValueAsString();
        /// <summary>
        /// Stock LitJson's explicit casts throw InvalidCastException unless the value already holds
        /// that exact type. These casts convert leniently through the ValueAs* accessors instead,
        /// so a string "12" casts to 12 and a boolean true casts to 1.
        /// </summary>
        public static explicit operator int(JsonData d) => d.ValueAsInt();
        public static explicit operator long(JsonData d) => d.ValueAsLong();
        public static explicit operator double(JsonData d) => d.ValueAsDouble();
        public static explicit operator bool(JsonData d) => d.ValueAsBoolean();

        public string ToJson()
        {
            if (type == JsonType.None) return "{}";
            return JsonMapper.Write(w => Write(w, this));
        }

        public override string ToString() => type == JsonType.String ? (string)scalar : ToJson();

        internal static void Write(Utf8JsonWriter w, JsonData d)
        {
            if (d == null) { w.WriteNullValue(); return; }
            switch (d.type)
            {
                case JsonType.None: w.WriteStartObject(); w.WriteEndObject(); break;
                case JsonType.String: w.WriteStringValue((string)d.scalar); break;
                case JsonType.Int: w.WriteNumberValue((int)d.scalar); break;
                case JsonType.Long: w.WriteNumberValue((long)d.scalar); break;
                case JsonType.Double: w.WriteNumberValue((double)d.scalar); break;
                case JsonType.Boolean: w.WriteBooleanValue((bool)d.scalar); break;
                case JsonType.Array:
                    w.WriteStartArray();
                    foreach (var e in d.arr) Write(w, e);
                    w.WriteEndArray();
                    break;
                case JsonType.Object:
                    w.WriteStartObject();
                    foreach (var kv in d.obj) { w.WritePropertyName(kv.Key); Write(w, kv.Value); }
                    w.WriteEndObject();
                    break;
            }
        }

        internal static JsonData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonData();
                    var dict = o.AsObject();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonData();
                    var list = a.AsList();
                    foreach (var x in e.EnumerateArray()) list.Add(FromElement(x));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    int i; long l;
                    if (e.TryGetInt32(out i)) return new JsonData(i);
                    if (e.TryGetInt64(out l)) return new JsonData(l);
                    return new JsonData(e.GetDouble());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                default: return null;
            }
        }
    }
}
