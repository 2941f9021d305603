// Stand-in for ShareSDK's MiniJSON (cn.sharesdk.unity3d.MiniJSON): jsonEncode of Hashtables, lists and scalars through System.Text.Json.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace cn.sharesdk.unity3d
{
    public static class MiniJSON
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string jsonEncode(object json) => JsonSerializer.Serialize(json, Options);
    }
}
