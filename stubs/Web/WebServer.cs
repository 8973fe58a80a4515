// Stand-in of the game's web servers: the social REST API (/social/...) and the error report (/zenriro.vn/rest/action/error_report).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace WebStandIn
{
    public class WebServer
    {
        class User
        {
            public string UserId, Username, DisplayName, Avatar;
            public double BalanceKMK, BalanceKMS;
        }

        readonly object gate = new object();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, int> states = new Dictionary<string, int>();
        // relations[a][b] = type as seen from a (0 friend, 1 request await, 2 accept await)
        readonly Dictionary<string, Dictionary<string, int>> relations = new Dictionary<string, Dictionary<string, int>>();
        readonly List<string> messages = new List<string>();
        readonly List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();
        HttpListener listener;

        public static WebServer Start(int port = 8080)
        {
            var server = new WebServer();
            server.listener = new HttpListener();
            server.listener.Prefixes.Add("http://localhost:" + port + "/");
            server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { listener.Close(); } catch (Exception) { }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; } // listener stopped
                _ = Task.Run(() => Handle(ctx));
            }
        }

        // ---- store API for the host and tests ----
        public void AddUser(string userId, string username, string displayName, int state = 1, double balanceKMK = 0, double balanceKMS = 0, string avatar = "1")
        {
            lock (gate)
            {
                users[userId] = new User { UserId = userId, Username = username, DisplayName = displayName, Avatar = avatar, BalanceKMK = balanceKMK, BalanceKMS = balanceKMS };
                states[userId] = state;
            }
        }

        public int Relation(string userId, string partnerUserId)
        {
            lock (gate)
                return relations.TryGetValue(userId, out var m) && m.TryGetValue(partnerUserId, out var t) ? t : -1;
        }

        public void SetRelation(string userId, string partnerUserId, int type)
        {
            lock (gate)
            {
                if (type < 0 || type > 2)
                {
                    if (relations.TryGetValue(userId, out var a)) a.Remove(partnerUserId);
                    if (relations.TryGetValue(partnerUserId, out var b)) b.Remove(userId);
                    return;
                }
                Side(userId)[partnerUserId] = type;
                Side(partnerUserId)[userId] = type == 0 ? 0 : 3 - type;
            }
        }

        Dictionary<string, int> Side(string userId)
        {
            if (!relations.TryGetValue(userId, out var m)) relations[userId] = m = new Dictionary<string, int>();
            return m;
        }

        public int State(string userId)
        {
            lock (gate) return states.TryGetValue(userId, out var s) ? s : 0;
        }

        public List<string> Messages { get { lock (gate) return new List<string>(messages); } }

        public List<Dictionary<string, string>> Reports
        {
            get { lock (gate) return reports.ConvertAll(r => new Dictionary<string, string>(r)); }
        }

        // ---- HTTP ----
        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string reply;
            try
            {
                var req = ctx.Request;
                string path = req.Url.AbsolutePath;
                string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                if (path == "/zenriro.vn/rest/action/error_report" && req.HttpMethod == "POST")
                    reply = ErrorReport(req.ContentType, body);
                else if (path.StartsWith("/social/"))
                    reply = Social(req.HttpMethod, path.Substring("/social/".Length), req.QueryString["userId"], body, ref status);
                else { status = 404; reply = "{\"status\":false,\"error\":\"not found\"}"; }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException || e is KeyNotFoundException)
            {
                status = 400;
                reply = JsonSerializer.Serialize(new Dictionary<string, object> { ["status"] = false, ["error"] = e.Message });
            }
            catch (Exception e)
            {
                status = 500;
                reply = JsonSerializer.Serialize(new Dictionary<string, object> { ["status"] = false, ["error"] = e.Message });
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        const string Ok = "{\"status\":true}";

        string Social(string method, string action, string queryUserId, string body, ref int status)
        {
            if (method == "GET" && action == "list-friend")
                return ListFriends(queryUserId ?? "");
            if (method == "GET" && action.StartsWith("user-info/"))
            {
                string id = Uri.UnescapeDataString(action.Substring("user-info/".Length));
                lock (gate)
                {
                    if (users.ContainsKey(id)) return UserJson(id);
                }
                status = 404;
                return "{\"status\":false,\"error\":\"user not found\"}";
            }
            if (method != "POST")
            {
                status = 404;
                return "{\"status\":false,\"error\":\"not found\"}";
            }
            using (JsonDocument doc = JsonDocument.Parse(body))
            {
                JsonElement root = doc.RootElement;
                switch (action)
                {
                    case "add-friend":
                        string from = root.GetProperty("from").GetProperty("userId").GetString();
                        foreach (JsonElement to in root.GetProperty("to").EnumerateArray())
                            SetRelation(from, to.GetProperty("userId").GetString(), 1);
                        return Ok;
                    case "change-rel-state":
                        string me = root.GetProperty("userId").GetString(), partner = root.GetProperty("partnerUserId").GetString();
                        int act = root.GetProperty("action").GetInt32();
                        if (act < -1 || act > 1) throw new FormatException("action must be -1, 0 or 1");
                        SetRelation(me, partner, act == 1 ? 0 : -1);
                        return Ok;
                    case "update-user-state":
                        string uid = root.GetProperty("userId").GetString();
                        int st = root.GetProperty("state").GetInt32();
                        lock (gate) states[uid] = st;
                        return Ok;
                    case "post-user-message":
                        lock (gate) messages.Add(body);
                        return Ok;
                }
            }
            status = 404;
            return "{\"status\":false,\"error\":\"not found\"}";
        }

        string ListFriends(string userId)
        {
            lock (gate)
            {
                var lists = new[] { new List<string>(), new List<string>(), new List<string>() };
                if (relations.TryGetValue(userId, out var m))
                    foreach (var pair in m) lists[pair.Value].Add(UserJson(pair.Key));
                return "{\"buddies\":[" + string.Join(",", lists[0]) + "],\"await1\":[" + string.Join(",", lists[1])
                    + "],\"await2\":[" + string.Join(",", lists[2]) + "]}";
            }
        }

        // USER object; a partner never added with AddUser is written with its id and plain defaults. Caller holds the lock.
        string UserJson(string userId)
        {
            users.TryGetValue(userId, out User u);
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                w.WriteString("userId", userId);
                w.WriteString("username", u?.Username ?? "");
                w.WriteString("displayName", u?.DisplayName ?? "");
                w.WriteNumber("star", 0);
                w.WriteNumber("level", 0);
                w.WriteNumber("sex", 0);
                w.WriteString("vipName", "");
                w.WriteNumber("vipId", 0);
                w.WriteString("avatar", u?.Avatar ?? "1");
                w.WriteString("avatarType", "");
                w.WriteString("tel", "");
                w.WriteNumber("exp", 0);
                w.WriteString("email", "");
                w.WriteNumber("state", states.TryGetValue(userId, out int s) ? s : 0);
                w.WriteStartObject("balances");
                w.WriteNumber("KMK", u?.BalanceKMK ?? 0);
                w.WriteNumber("KMS", u?.BalanceKMS ?? 0);
                w.WriteEndObject();
                w.WriteEndObject();
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        string ErrorReport(string contentType, string body)
        {
            var fields = new Dictionary<string, string>();
            if (contentType != null && contentType.StartsWith("multipart/form-data"))
            {
                // text parts only: --boundary CRLF headers CRLF CRLF value CRLF
                string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
                foreach (string part in body.Split(boundary))
                {
                    int head = part.IndexOf("\r\n\r\n"), n = part.IndexOf("name=");
                    if (head < 0 || n < 0 || n > head) continue;
                    int end = part.IndexOfAny(new[] { ';', '\r' }, n);
                    string name = part.Substring(n + 5, end - n - 5).Trim().Trim('"');
                    string value = part.Substring(head + 4);
                    fields[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                }
            }
            else
            {
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    fields[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            if (!fields.ContainsKey("user_id")) throw new FormatException("error report without user_id");
            lock (gate) reports.Add(fields);
            return Ok;
        }
    }
}
