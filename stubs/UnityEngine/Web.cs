// Stand-in for the Unity engine's WWW and WWWForm: real HTTP through HttpClient, finished in the background; a
// coroutine that yields the WWW waits until it is done. A URL without a scheme gets http:// as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<Tuple<string, byte[], string>> _files = new List<Tuple<string, byte[], string>>();
        private readonly string _boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { _files.Add(Tuple.Create(fieldName, contents, fileName)); }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", _files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + _boundary + "\"" } };
            }
        }

        public byte[] data
        {
            get
            {
                if (_files.Count == 0)
                {
                    var parts = new List<string>();
                    foreach (var f in _fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var body = new MemoryStream();
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
                foreach (var f in _fields)
                    write("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in _files)
                {
                    write("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    body.Write(f.Item2, 0, f.Item2.Length);
                    write("\r\n");
                }
                write("--" + _boundary + "--\r\n");
                return body.ToArray();
            }
        }

        /// <summary>The text fields, for a stand-in that reads the form.</summary>
        public IEnumerable<KeyValuePair<string, string>> Fields { get { return _fields; } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Task _task;
        private byte[] _bytes = new byte[0];

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url.Contains("://") ? url : "http://" + url;
            _task = Task.Run(() => Fetch(postData, headers));
        }

        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get; private set; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        /// <summary>
        /// Gives an empty AssetBundle whenever the request had no error, without reading the
        /// downloaded bytes, unlike Unity, which builds the bundle from the downloaded data.
        /// </summary>
        public AssetBundle assetBundle { get { return error == null ? new AssetBundle() : null; } }

        // No image is decoded: the texture is blank, sized from a PNG header when there is one.
        public Texture2D texture
        {
            get
            {
                bool png = _bytes.Length > 24 && _bytes[1] == 'P' && _bytes[2] == 'N' && _bytes[3] == 'G';
                return png ? new Texture2D(ReadInt(16), ReadInt(20)) : new Texture2D(8, 8);
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so each call downloads anew, unlike Unity,
        /// which keeps a cached copy per version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        /// <summary>
        /// Does nothing, unlike Unity, where Dispose aborts a download still in progress and frees
        /// its data.
        /// </summary>
        public void Dispose() { }

        private int ReadInt(int at) { return _bytes[at] << 24 | _bytes[at + 1] << 16 | _bytes[at + 2] << 8 | _bytes[at + 3]; }

        private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                string contentType = null;
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                if (request.Content != null)
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                using (HttpResponseMessage response = await _client.SendAsync(request))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// An empty class, unlike Unity's EventSystem, which dispatches input events to UI objects.
    /// </summary>
    public class EventSystem : Behaviour { }
}

namespace UnityEngine.Analytics
{
    public static class Analytics { }
}
