// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service that is not rebuilt: Init calls back, log-in
// succeeds, and API calls answer success with an echo of what was asked.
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
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }

    internal class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public override string ToString() { return RawResult; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            AccessToken.CurrentAccessToken = new AccessToken { Permissions = new List<string>(permissions) };
            if (callback != null) callback(new Result { RawResult = "{\"permissions\":\"" + string.Join(",", permissions) + "\"}" });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
        {
            var echo = new StringBuilder("{\"query\":\"" + query + "\",\"method\":\"" + method + "\"");
            if (formData != null) foreach (var f in formData.Fields) echo.Append(",\"" + f.Key + "\":\"" + f.Value + "\"");
            if (callback != null) callback(new Result { RawResult = echo.Append("}").ToString() });
        }
    }
}
