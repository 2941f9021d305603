// Stand-in for the global JSON helper class (MiniJSON-style JsonDecode) that 002_simpleWWW calls: System.Text.Json into plain objects.
using System.Collections;
using System.Text.Json;

public class JSON
{
    /// <summary>Objects become Hashtable, arrays ArrayList, numbers double, plus string, bool and null; bad input gives null.</summary>
    public static object JsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
        }
        catch (JsonException) { return null; }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var h = new Hashtable();
                foreach (var p in e.EnumerateObject()) h[p.Name] = Convert(p.Value);
                return h;
            case JsonValueKind.Array:
                var a = new ArrayList();
                foreach (var x in e.EnumerateArray()) a.Add(Convert(x));
                return a;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }
}
