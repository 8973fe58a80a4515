// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service that is not rebuilt: Init calls back, log-in
// succeeds, and API calls answer success with an echo of what was asked; "me/invitable_friends" answers the friends
// in InvitableFriends. A shared link gets a post id, an app request answers its recipients.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IAppRequestResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public string PostId { get; set; }
        public override string ToString() { return RawResult; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object v;
            bool found = dictionary != null && dictionary.TryGetValue(key, out v) && v is T;
            value = found ? (T)dictionary[key] : default(T);
            return found;
        }
    }

    public static class FB
    {
        /// <summary>The user's friends who can be invited: id and name.</summary>
        public static readonly Dictionary<string, string> InvitableFriends = new Dictionary<string, string>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Calls onInitComplete at once on the caller's thread and never calls onHideUnity; in the
        /// real SDK, initialization completes later.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>
        /// Empty here; the real call logs an app-activation event.
        /// </summary>
        public static void ActivateApp() { }

        /// <summary>
        /// No log-in dialog and no check: every requested permission is granted, and the result
        /// never has an Error or Cancelled set.
        /// </summary>
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            AccessToken.CurrentAccessToken = new AccessToken { Permissions = new List<string>(permissions) };
            if (callback != null) callback(new Result { RawResult = "{\"permissions\":\"" + string.Join(",", permissions) + "\"}" });
        }

        /// <summary>
        /// Grants read permissions exactly as publish ones, whereas the real SDK asks for them in a
        /// separate log-in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogInWithPublishPermissions(permissions, callback);
        }

        /// <summary>
        /// Opens no dialog; every share reports post id "1" and none is cancelled.
        /// </summary>
        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            if (callback != null) callback(new Result { PostId = "1", RawResult = "{\"postId\":\"1\"}" });
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            string ids = "\"" + string.Join("\",\"", to) + "\"";
            if (callback != null) callback(new Result { RawResult = "{\"request\":\"" + data + "\",\"to\":[" + ids + "]}" });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
        {
            if (query.StartsWith("me/invitable_friends"))
            {
                var friends = new List<string>();
                foreach (var f in InvitableFriends)
                    friends.Add("{\"id\":\"" + f.Key + "\",\"name\":\"" + f.Value + "\",\"picture\":{\"data\":{\"url\":\"localhost:8080/fb/" + f.Key + ".png\"}}}");
                if (callback != null) callback(new Result { RawResult = "{\"data\":[" + string.Join(",", friends) + "]}" });
                return;
            }
            var echo = new StringBuilder("{\"query\":\"" + query + "\",\"method\":\"" + method + "\"");
            if (formData != null) foreach (var f in formData.Fields) echo.Append(",\"" + f.Key + "\":\"" + f.Value + "\"");
            if (callback != null) callback(new Result { RawResult = echo.Append("}").ToString() });
        }
    }
}

namespace Facebook.MiniJSON
{
    // The SDK's JSON reader: objects as Dictionary<string, object>, arrays as List<object>, numbers as long or double.
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // A null string throws here, whereas MiniJSON's Deserialize returns null for it.
            using (var doc = System.Text.Json.JsonDocument.Parse(json)) return Read(doc.RootElement);
        }

        static object Read(System.Text.Json.JsonElement e)
        {
            switch (e.ValueKind)
            {
                case System.Text.Json.JsonValueKind.Object:
                    var o = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = Read(p.Value);
                    return o;
                case System.Text.Json.JsonValueKind.Array:
                    var a = new List<object>();
                    foreach (var v in e.EnumerateArray()) a.Add(Read(v));
                    return a;
                case System.Text.Json.JsonValueKind.String: return e.GetString();
                case System.Text.Json.JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case System.Text.Json.JsonValueKind.True: return true;
                case System.Text.Json.JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
