// Stand-in for the game's servers (REST backend, remote config, files): a plain HttpListener on 127.0.0.1.
//
// Every shard's placeholder host is redirected here (Engine.Redirect keeps the path), so one listener answers all
// of them. Paths and shapes: the table in Route's comment; test switches: the first fields below.
// The user records live in <UNITY_DATA_PATH>/server/record.json (saved after each request), so a second start
// pulls the same user. Data read from <Engine.DataFolder>: Server/remote_config.json, Server/settings.json,
// Server/notices.json, Server/downloads/**, and Resources/skinskill.json (the skins config, which is also the
// client's bundled fallback).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

namespace GameServer
{
    public static partial class StandInServer
    {
        // ---- Test switches (reset with the statics; set them after the boot) ----
        /// <summary>Path prefixes (e.g. "/config/skins", "/users") that answer 500 while listed.</summary>
        public static HashSet<string> FailPaths = new HashSet<string>();
        /// <summary>fb/3rdlogin: a new third-party id counts as linked to another account: status 1, or 2 (switch) with force.</summary>
        public static bool ThirdPartyIdOfOtherAccount;
        /// <summary>Added to the server's clock (cooldowns, daily coin cap, rentals).</summary>
        public static TimeSpan ClockOffset;
        /// <summary>Seed of the chest draws; draw n uses Seed + n, so a run's draws repeat.</summary>
        public static int Seed = 1;
        /// <summary>The remote config served (read from Server/remote_config.json at Start); tests may change it.</summary>
        public static JsonData RemoteConfig;

        /// <summary>The current user's record (user_info, user_economic_info, jwt_token, links, day coins...), null before one exists.</summary>
        public static JsonData Record { get { lock (Gate) return Current(); } }
        /// <summary>All the server's state as saved: secret, next_id, draws, current, users{id: record}, rooms.</summary>
        public static JsonData State { get { lock (Gate) return s_State; } }

        static readonly object Gate = new object();
        static HttpListener s_Listener;
        static JsonData s_State, s_Settings, s_Skins, s_Notices;
        static string s_Data, s_File;

        static DateTime Now => DateTime.UtcNow + ClockOffset;

        /// <summary>Starts on a free port of 127.0.0.1, points GAME_SERVER_URL at it, and returns its base URL.</summary>
        public static string Start()
        {
            Stop();
            s_Data = Engine.DataFolder ?? throw new InvalidOperationException("GameServer: no 001_JumpBall/Data folder found (set JUMPBALL_DATA)");
            RemoteConfig = ReadJson("Server/remote_config.json");
            s_Settings = ReadJson("Server/settings.json");
            s_Skins = ReadJson("Resources/skinskill.json");
            s_Notices = ReadJson("Server/notices.json");
            s_File = Path.Combine(Application.dataRoot, "server", "record.json");
            s_State = File.Exists(s_File) ? JsonMapper.ToObject(File.ReadAllText(s_File)) : null;
            if (s_State == null)
            {
                s_State = new JsonData();
                s_State["secret"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                s_State["next_id"] = 1;
                s_State["draws"] = 0;
                s_State["current"] = "";
                s_State["users"] = JsonMapper.ToObject("{}");
                s_State["rooms"] = JsonMapper.ToObject("{}");
            }

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            s_Listener = listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { break; }
                    _ = Task.Run(() => Serve(ctx));
                }
            });
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", url.TrimEnd('/'));
            return url;
        }

        public static void Stop()
        {
            var l = s_Listener;
            s_Listener = null;
            if (l != null) { try { l.Close(); } catch { } }
        }

        static JsonData ReadJson(string relative) => JsonMapper.ToObject(File.ReadAllText(Path.Combine(s_Data, relative)));

        /// <summary>An error reply: HTTP status, the body's error_code and a message.</summary>
        class Fail : Exception
        {
            public readonly int Status, Code;
            public Fail(int status, int code, string message) : base(message) { Status = status; Code = code; }
        }

        static void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath, method = req.HttpMethod, body;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            int status = 200;
            byte[] reply;
            string type = "application/json";
            lock (Gate)
            {
                try
                {
                    bool fail;
                    lock (FailPaths) fail = FailPaths.Any(p => path.StartsWith(p, StringComparison.Ordinal));
                    if (fail) throw new Fail(500, 500, "failure switched on for " + path);
                    if (method == "GET" && path.StartsWith("/downloads/", StringComparison.Ordinal))
                    {
                        reply = Download(path.Substring("/downloads/".Length));
                        type = "application/octet-stream";
                    }
                    else
                    {
                        string auth = req.Headers["Authorization"];
                        JsonData data = string.IsNullOrWhiteSpace(body) ? new JsonData() : JsonMapper.ToObject(body);
                        reply = Encoding.UTF8.GetBytes(Route(method, path.Trim('/').Split('/'), data, auth).ToJson());
                    }
                    Save();
                }
                catch (Exception e)
                {
                    var f = e as Fail ?? new Fail(e is System.Text.Json.JsonException || e is FormatException ? 400 : 500, 0, e.Message);
                    status = f.Status;
                    var err = new JsonData();
                    err["status"] = f.Status; err["error_code"] = f.Code; err["error"] = f.Message;
                    reply = Encoding.UTF8.GetBytes(err.ToJson());
                }
            }
            Console.WriteLine("[game server] " + method + " " + path + " -> " + status);
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = reply.Length;
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            File.WriteAllText(s_File, s_State.ToJson());
        }

        /// <summary>
        /// GET  /ping                                         {status:0, time}
        /// GET  /jumpball-conf/{ver}/{platform}_conf.json, /chinapublish/android_conf.json   RemoteConfig
        /// GET  /config/skins                                 the skins config, next_update_available_item_time computed
        /// GET  /notices/{uid}/{platform}/{lang}/{region}/{ver}  {notices[]} in that language (else en)
        /// PUT  /users                                        create: {status, user_info, user_economic_info, jwt_token}
        /// GET  /users/{id}                                   {status, user_info, user_economic_info}
        /// POST /users/{id}                                   fields set; reply user_info (taken name: 409, error_code 1001)
        /// POST /users/{id}/fb, /3rdlogin                     {status 0 | 1 | 2 (+user_info, user_economic_info, jwt_token)}
        /// PUT  /users/{id}/offline, /ad/game, /ad/lottery    econ
        /// POST /users/{id}/skins|tiles|items/{itemId}        econ
        /// POST /users/{id}/treasure[/{type}]                 {status, treasures{...}}
        /// POST /users/{id}/iap                               {status, user_economic_info}
        /// GET  /users/{id}/games/{gameId}/coins              {coins:"n"}
        /// POST /photon-server/{ver}[/named-rooms/{code}]     {domain}
        /// POST /photon-server/{ver}/ar-named-rooms           {room_name, create_time}
        /// </summary>
        static JsonData Route(string method, string[] s, JsonData body, string auth)
        {
            string top = s[0];
            if (top == "ping") { Authorize(auth, null, false); return Ok("time", Ms(Now)); }
            if ((top == "jumpball-conf" || top == "chinapublish") && s[s.Length - 1].EndsWith("_conf.json") && method == "GET") return RemoteConfig;
            if (top == "config" && s.Length == 2 && s[1] == "skins" && method == "GET") return SkinsConfig();
            if (top == "notices" && s.Length == 6 && method == "GET") return Notices(s[3]);
            if (top == "photon-server" && method == "POST") { Authorize(auth, null, false); return Photon(s, body); }
            if (top != "users") throw new Fail(404, 404, "no such path");
            if (s.Length == 1 && method == "PUT") return Create(body);
            JsonData user = Authorize(auth, s[1], true);
            string sub = s.Length > 2 ? s[2] : "";
            switch (method + " " + sub)
            {
                case "GET ": return Ok("user_info", user["user_info"], "user_economic_info", Econ(user));
                case "POST ": return Update(user, body);
                case "POST fb": return Link(user, "facebook:" + Str(body, "facebook_id"), Bool(body, "force"));
                case "POST 3rdlogin": return Link(user, Str(body, "platform") + ":" + Str(body, "uid"), Bool(body, "force"));
                case "PUT offline": return Offline(user, Int(body, "coin_count"));
                case "PUT ad": return s.Length == 4 && s[3] == "game" ? AdGame(user) : s.Length == 4 && s[3] == "lottery" ? AdLottery(user) : throw new Fail(404, 404, "no such path");
                case "POST skins": case "POST tiles": case "POST items": return Shop(user, sub, s.Length > 3 ? s[3] : "", body);
                case "POST treasure": return Treasure(user, s.Length > 3 ? s[3] : null, body);
                case "POST iap": return Iap(user, body);
                case "GET games":
                    if (s.Length != 5 || s[4] != "coins") break;
                    return Ok("game_id", s[3], "coins", Int(user, "last_game_coins").ToString());
            }
            throw new Fail(404, 404, "no such path");
        }

        // ---- Users ----

        static JsonData Current()
        {
            string id = Str(s_State, "current");
            return string.IsNullOrEmpty(id) ? null : s_State["users"][id];
        }

        /// <summary>The user of a valid "Bearer" token (it must be the path's user when one is named); a missing token passes only when not required.</summary>
        static JsonData Authorize(string header, string pathUserId, bool required)
        {
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Bearer ", StringComparison.Ordinal))
            {
                if (required) throw new Fail(401, 401, "no token");
                return null;
            }
            string token = header.Substring(7).Trim();
            string[] parts = token.Split('.');
            if (parts.Length != 3 || parts[2] != Sign(parts[0] + "." + parts[1])) throw new Fail(401, 401, "bad token");
            string id = Str(JsonMapper.ToObject(Encoding.UTF8.GetString(B64Decode(parts[1]))), "user_id");
            JsonData user = s_State["users"][id];
            if (user == null || Str(user, "jwt_token") != token) throw new Fail(401, 401, "token not issued to a known user");
            if (pathUserId != null && pathUserId != id) throw new Fail(403, 403, "token of another user");
            s_State["current"] = id;
            return user;
        }

        static string Token(string id)
        {
            var payload = new JsonData();
            payload["user_id"] = id;
            payload["iat"] = (long)(Now - DateTime.UnixEpoch).TotalSeconds;
            string unsigned = B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + B64(payload.ToJson());
            return unsigned + "." + Sign(unsigned);
        }

        static string Sign(string text) =>
            B64(HMACSHA256.HashData(Convert.FromBase64String(Str(s_State, "secret")), Encoding.UTF8.GetBytes(text)));
        static string B64(string text) => B64(Encoding.UTF8.GetBytes(text));
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] B64Decode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        /// <summary>A new user: id 10000 + 16n (shard remainder 0), the settings' starting money, gems and items, the config's default skins and tiles.</summary>
        static JsonData NewUser(string name, string platform)
        {
            int n = Int(s_State, "next_id");
            s_State["next_id"] = n + 1;
            string id = (10000 + 16 * n).ToString();
            var start = s_Settings["start"];
            var info = new JsonData();
            info["user_id"] = id;
            info["user_name"] = string.IsNullOrEmpty(name) ? "Player" + id : name;
            info["avatar_url"] = "";
            info["platform"] = platform ?? "";
            var econ = new JsonData();
            econ["money"] = Int(start, "money");
            econ["gems"] = Int(start, "gems");
            econ["items"] = JsonMapper.ToObject(start["items"].ToJson());
            econ["skins"] = Array(s_Skins["skins"].ValueAsArray().Where(e => Bool(e, "default")).Select(e => Str(e, "id")));
            econ["tiles"] = Array(s_Skins["tiles"].ValueAsArray().Where(e => Bool(e, "default")).Select(e => Str(e, "id")));
            econ["rentals"] = JsonMapper.ToObject("{}");
            econ["skin_ad_views"] = JsonMapper.ToObject("{}");
            econ["remove_ads"] = false;
            econ["subscribed"] = false;
            econ["lottery_cooldown_time"] = "";
            var user = new JsonData();
            user["user_info"] = info;
            user["user_economic_info"] = econ;
            user["jwt_token"] = Token(id);
            user["links"] = Array(new string[0]);
            user["day"] = -1;
            user["day_coins"] = 0;
            user["last_game_coins"] = 0;
            user["newbie_done"] = false;
            user["transactions"] = Array(new string[0]);
            s_State["users"][id] = user;
            s_State["current"] = id;
            return user;
        }

        static JsonData Create(JsonData body)
        {
            string name = Str(body, "user_name");
            if (name != null) CheckName(name, null);
            var user = NewUser(name, Str(body, "platform"));
            return Ok("user_info", user["user_info"], "user_economic_info", Econ(user), "jwt_token", user["jwt_token"]);
        }

        /// <summary>A nickname must not be blank, and no other account (nor the settings' reserved list) may hold it, case aside.</summary>
        static void CheckName(string name, string ownId)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new Fail(400, 1002, "empty name");
            string n = name.Trim();
            bool taken = s_Settings["reserved_names"].ValueAsArray().Any(r => string.Equals(r.ValueAsString(), n, StringComparison.OrdinalIgnoreCase))
                || s_State["users"].ValueAsObject().Any(kv => kv.Key != ownId && string.Equals(Str(kv.Value["user_info"], "user_name"), n, StringComparison.OrdinalIgnoreCase));
            if (taken) throw new Fail(409, 1001, "name taken");
        }

        static JsonData Update(JsonData user, JsonData body)
        {
            JsonData info = user["user_info"];
            foreach (string key in new[] { "user_name", "avatar_url", "endpoint_id", "region_code", "language_code", "platform" })
            {
                string v = Str(body, key);
                if (v == null) continue;
                if (key == "user_name") CheckName(v, Str(info, "user_id"));
                info[key] = key == "user_name" ? v.Trim() : v;
            }
            return info;
        }

        /// <summary>Links a third-party id; an id linked to another account gives status 1, or with force switches to it (status 2).</summary>
        static JsonData Link(JsonData user, string key, bool force)
        {
            JsonData owner = s_State["users"].ValueAsObject().Values.FirstOrDefault(u => u["links"].ValueAsArray().Any(l => l.ValueAsString() == key));
            string me = Str(user["user_info"], "user_id");
            if (owner == null && ThirdPartyIdOfOtherAccount)
            {
                owner = NewUser(null, Str(user["user_info"], "platform"));
                owner["links"].Add(key);
                s_State["current"] = me;
            }
            if (owner == null || owner == user)
            {
                if (owner == null) user["links"].Add(key);
                return Ok("user_info", user["user_info"]);
            }
            if (!force) return Status(1);
            owner["jwt_token"] = Token(Str(owner["user_info"], "user_id"));
            s_State["current"] = Str(owner["user_info"], "user_id");
            var r = Status(2);
            r["user_info"] = owner["user_info"]; r["user_economic_info"] = Econ(owner); r["jwt_token"] = owner["jwt_token"];
            return r;
        }

        // ---- Config, notices, files, Photon ----

        /// <summary>The skins config; the next daily refresh is computed from the day anchor max_coins_one_day_last_update_time_utc_iso.</summary>
        static JsonData SkinsConfig()
        {
            DateTime next = DayStart(Day() + 1);
            s_Skins["next_update_available_item_time"] = Ms(next);
            s_Skins["next_update_available_item_time_utc_iso"] = Iso(next);
            return s_Skins;
        }

        static DateTime Anchor() => DateTime.Parse(Str(s_Skins, "max_coins_one_day_last_update_time_utc_iso"), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        static long Day() => (long)Math.Floor((Now - Anchor()).TotalDays);
        static DateTime DayStart(long day) => Anchor().AddDays(day);

        static JsonData Notices(string lang)
        {
            var list = JsonMapper.ToObject("[]");
            foreach (JsonData n in s_Notices["notices"].ValueAsArray())
            {
                JsonData texts = n["lang"][lang.ToLowerInvariant()] ?? n["lang"]["en"];
                if (texts == null) continue;
                var e = JsonMapper.ToObject(n.ToJson());
                e["lang"] = texts;
                list.Add(e);
            }
            return Ok("notices", list);
        }

        static byte[] Download(string relative)
        {
            string root = Path.GetFullPath(Path.Combine(s_Data, "Server", "downloads")) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(relative)));
            if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file)) throw new Fail(404, 404, "no such file");
            return File.ReadAllBytes(file);
        }

        /// <summary>The Photon address (the settings' photon_domain); AR rooms: the oldest room known among the names, else the first name, registered now.</summary>
        static JsonData Photon(string[] s, JsonData body)
        {
            string domain = Str(s_Settings, "photon_domain");
            if (s.Length == 2) return Ok("domain", domain);
            if (s.Length == 4 && s[2] == "named-rooms") return Ok("domain", domain, "room_name", s[3]);
            if (s.Length != 3 || s[2] != "ar-named-rooms") throw new Fail(404, 404, "no such path");
            var names = body["room_names"]?.ValueAsArray()?.Select(n => n.ValueAsString()).ToList();
            if (names == null || names.Count == 0) throw new Fail(400, 400, "room_names missing");
            JsonData rooms = s_State["rooms"];
            string best = names.Where(n => rooms[n] != null).OrderBy(n => rooms[n].ValueAsLong()).FirstOrDefault();
            if (best == null) { best = names[0]; rooms[best] = Ms(Now); }
            return Ok("domain", domain, "room_name", best, "create_time", rooms[best].ValueAsLong());
        }

        // ---- JSON helpers ----

        static JsonData Status(int status) { var r = new JsonData(); r["status"] = status; return r; }

        static JsonData Ok(params object[] kv)
        {
            var r = Status(0);
            for (int i = 0; i < kv.Length; i += 2) r[(string)kv[i]] = kv[i + 1] as JsonData ?? new JsonData(kv[i + 1]);
            return r;
        }

        static JsonData Array(IEnumerable<string> items)
        {
            var a = JsonMapper.ToObject("[]");
            foreach (var i in items) a.Add(i);
            return a;
        }

        static string Str(JsonData d, string key) => d?[key]?.ValueAsString();
        static int Int(JsonData d, string key) => d?[key]?.ValueAsInt() ?? 0;
        static bool Bool(JsonData d, string key) => d?[key]?.ValueAsBoolean() ?? false;
        static long Ms(DateTime t) => (long)(t - DateTime.UnixEpoch).TotalMilliseconds;
        static string Iso(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
    }
}
