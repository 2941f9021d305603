// Stand-in for the Facebook SDK (Facebook.Unity): logs in as one stand-in account and answers the Graph paths the game calls from that account's own data; nothing leaves this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IGraphResult : IResult { }

    public class ResultBase : IResult
    {
        public string Error { get; internal set; }
        public bool Cancelled { get; internal set; }
        public IDictionary<string, object> ResultDictionary { get; internal set; }
        public string RawResult { get; internal set; }

        internal ResultBase(Dictionary<string, object> body, string error)
        {
            ResultDictionary = body;
            RawResult = JsonSerializer.Serialize(body, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            Error = error;
        }
    }
    public class LoginResult : ResultBase, ILoginResult
    {
        public AccessToken AccessToken { get; internal set; }
        internal LoginResult(Dictionary<string, object> body, AccessToken token) : base(body, null) { AccessToken = token; }
    }
    public class ShareResult : ResultBase, IShareResult
    {
        public string PostId { get; internal set; }
        internal ShareResult(Dictionary<string, object> body, string postId) : base(body, null) { PostId = postId; }
    }
    public class GraphResult : ResultBase, IGraphResult
    {
        internal GraphResult(Dictionary<string, object> body, string error) : base(body, error) { }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        internal AccessToken(string token, string userId, DateTime expiration, IEnumerable<string> permissions)
        {
            TokenString = token; UserId = userId; ExpirationTime = expiration; Permissions = permissions.ToList();
        }
    }

    public static class Utilities
    {
        public static long TotalSeconds(this DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }

    /// <summary>
    /// The SDK. The stand-in account (id, name, e-mail) is fixed; each login makes a new token, valid
    /// for 60 days, carrying the granted permissions. Graph calls take the token from the query
    /// ("access_token"), the form data or the current login.
    /// </summary>
    public static class FB
    {
        public const string StandInUserId = "100000000000001";
        public const string StandInUserName = "Stand-in Player";
        public const string StandInUserEmail = "standin.player@example.com";
        const string TokenPrefix = "EAAStandIn";

        static readonly HashSet<string> granted = new HashSet<string> { "public_profile" };
        static readonly HashSet<string> revokedTokens = new HashSet<string>();
        static long idCounter = DateTime.UtcNow.Ticks / 10000;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { var t = AccessToken.CurrentAccessToken; return t != null && t.ExpirationTime > DateTime.UtcNow; }
        }

        /// <summary>
        /// This only sets the flag and calls back at once. Nothing here checks IsInitialized,
        /// whereas the real SDK throws when login, share or Graph calls come before FB.Init.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            Debug.Log("[Facebook stand-in] Init");
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { Debug.Log("[Facebook stand-in] ActivateApp"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) { LogIn(permissions, callback); }

        /// <summary>
        /// Every permission asked for is added to the shared granted set, and the login always
        /// succeeds, never Cancelled and never with an Error. The real SDK shows a dialog in which
        /// the user can cancel or decline permissions.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (permissions != null) foreach (var p in permissions) granted.Add(p);
            var bytes = new byte[16];
            RandomNumberGenerator.Fill(bytes);
            var token = new AccessToken(TokenPrefix + Convert.ToHexString(bytes), StandInUserId, DateTime.UtcNow.AddDays(60), granted);
            AccessToken.CurrentAccessToken = token;
            Debug.Log("[Facebook stand-in] logged in as " + StandInUserName + " (" + StandInUserId + ") with " + string.Join(",", granted));
            var body = new Dictionary<string, object> {
                { "access_token", token.TokenString }, { "user_id", token.UserId },
                { "expiration_timestamp", token.ExpirationTime.TotalSeconds().ToString(CultureInfo.InvariantCulture) },
                { "granted_permissions", string.Join(",", granted) } };
            if (callback != null) callback(new LoginResult(body, token));
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook stand-in] LogOut");
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// No share dialog is shown: each call succeeds at once with a new post id and is never
        /// cancelled, unlike the real SDK's dialog.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            string postId = StandInUserId + "_" + NextId();
            Debug.Log("[Facebook stand-in] ShareLink " + contentURL + " \"" + contentTitle + "\" \"" + contentDescription + "\" " + photoURL + " -> post " + postId);
            if (callback != null) callback(new ShareResult(new Dictionary<string, object> { { "postId", postId } }, postId));
        }

        /// <summary>
        /// The callback runs before API returns, on the caller's thread, whereas the real SDK
        /// answers only after a network round trip to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var result = Graph(query, method, formData);
            Debug.Log("[Facebook stand-in] " + method + " " + query + " -> " + result.RawResult);
            if (callback != null) callback(result);
        }

        static string NextId() { return (++idCounter).ToString(CultureInfo.InvariantCulture); }

        static GraphResult Fail(string message, string type, int code)
        {
            var error = new Dictionary<string, object> { { "message", message }, { "type", type }, { "code", (long)code } };
            return new GraphResult(new Dictionary<string, object> { { "error", error } }, message);
        }

        static GraphResult Ok(Dictionary<string, object> body) { return new GraphResult(body, null); }

        static GraphResult Graph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            string path = query ?? string.Empty;
            var args = new Dictionary<string, string>();
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                foreach (var pair in path.Substring(q + 1).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    args[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
                path = path.Substring(0, q);
            }
            if (formData != null) foreach (var kv in formData) args[kv.Key] = kv.Value;
            var parts = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            string token;
            if (!args.TryGetValue("access_token", out token))
            {
                if (!IsLoggedIn) return Fail("An active access token must be used to query information about the current user.", "OAuthException", 2500);
                token = AccessToken.CurrentAccessToken.TokenString;
            }
            if (token == null || !token.StartsWith(TokenPrefix, StringComparison.Ordinal) || revokedTokens.Contains(token))
                return Fail("Invalid OAuth access token.", "OAuthException", 190);
            if (parts.Length == 0 || (parts[0] != "me" && parts[0] != StandInUserId) || parts.Length > 2)
                return Fail("Unsupported " + method.ToString().ToLowerInvariant() + " request.", "GraphMethodException", 100);

            string edge = parts.Length > 1 ? parts[1] : null;
            if (edge == null && method == HttpMethod.GET)
            {
                string fields;
                if (!args.TryGetValue("fields", out fields)) fields = "id,name";
                var body = new Dictionary<string, object>();
                foreach (var f in fields.Split(','))
                {
                    switch (f.Trim())
                    {
                        case "id": body["id"] = StandInUserId; break;
                        case "name": body["name"] = StandInUserName; break;
                        // Permission checks here, for email and publish_actions, read the
                        // process-wide granted set, not the permissions of the token in the
                        // request, while the Graph API judges by the token used.
                        case "email": if (granted.Contains("email")) body["email"] = StandInUserEmail; break;
                        case "picture": body["picture"] = Picture(50, 50); break;
                    }
                }
                return Ok(body);
            }
            if (edge == "picture" && method == HttpMethod.GET)
            {
                int w, h;
                if (!args.ContainsKey("width") || !int.TryParse(args["width"], out w)) w = 50;
                if (!args.ContainsKey("height") || !int.TryParse(args["height"], out h)) h = 50;
                return Ok(Picture(w, h));
            }
            // Both edges always give an empty data list here, unlike the Graph API, which lists
            // the account's friends that match the edge.
            if ((edge == "friends" || edge == "invitable_friends") && method == HttpMethod.GET)
                return Ok(new Dictionary<string, object> { { "data", new List<object>() } });
            if (edge == "permissions" && method == HttpMethod.GET)
            {
                var data = granted.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }).ToList();
                return Ok(new Dictionary<string, object> { { "data", data } });
            }
            if (edge == "permissions" && method == HttpMethod.DELETE)
            {
                revokedTokens.Add(token);
                granted.Clear();
                granted.Add("public_profile");
                if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.TokenString == token) AccessToken.CurrentAccessToken = null;
                return Ok(new Dictionary<string, object> { { "success", true } });
            }
            if (edge == "photos" && method == HttpMethod.POST)
            {
                if (!granted.Contains("publish_actions")) return Fail("(#200) Requires publish_actions permission.", "OAuthException", 200);
                string url;
                if (!args.TryGetValue("url", out url) || string.IsNullOrEmpty(url)) return Fail("(#324) Requires upload file", "OAuthException", 324);
                string photoId = NextId();
                return Ok(new Dictionary<string, object> { { "id", photoId }, { "post_id", StandInUserId + "_" + NextId() } });
            }
            return Fail("Unsupported " + method.ToString().ToLowerInvariant() + " request.", "GraphMethodException", 100);
        }

        static Dictionary<string, object> Picture(int w, int h)
        {
            var data = new Dictionary<string, object> {
                { "height", (long)h }, { "width", (long)w }, { "is_silhouette", false },
                { "url", "https://graph.facebook.com/" + StandInUserId + "/picture?type=square&width=" + w + "&height=" + h } };
            return new Dictionary<string, object> { { "data", data } };
        }
    }
}
