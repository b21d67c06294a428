// Stand-in for UnityEngine.Networking (UnityWebRequest, WWWForm, download handlers): real HTTP through one shared HttpClient, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        // url-encoded when there is no binary data, multipart otherwise, as Unity sends it.
        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var m = new MultipartFormDataContent();
            foreach (var f in fields) m.Add(new StringContent(f.value, Encoding.UTF8), f.name);
            foreach (var f in files)
            {
                var c = new ByteArrayContent(f.data);
                c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                m.Add(c, f.name, f.file);
            }
            return m;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal string fileName;

        /// <summary>The bundle the host sent: one asset named by the "X-Asset-File" header; null when the header is missing.</summary>
        public static AssetBundle GetContent(UnityWebRequest www) =>
            www.downloadHandler is DownloadHandlerAssetBundle h && h.fileName != null && h.data != null ? AssetBundle.FromFile(h.fileName, h.data) : null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();
        readonly HttpContent content;
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isError { get; private set; }
        public string error { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null, HttpContent content = null)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.content = content;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), formData.Content());
        /// <summary>
        /// The version and crc are ignored here; Unity uses the version for its bundle cache and
        /// checks a nonzero crc against the downloaded bundle.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle());

        /// <summary>Starts the request; the operation is done when the reply (or the failure) is in.</summary>
        public AsyncOperation Send()
        {
            // A second call returns the first operation here; Unity throws an
            // InvalidOperationException when a request that was already sent is sent again.
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation { webRequest = this, task = Run() };
            Host.TrackIO(operation.task);
            return operation;
        }

        async Task Run()
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
                using var response = await client.SendAsync(request).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadedBytes = (ulong)body.Length;
                if (downloadHandler != null) downloadHandler.data = body;
                if (downloadHandler is DownloadHandlerAssetBundle bundle && response.Headers.TryGetValues("X-Asset-File", out var names))
                    bundle.fileName = names.First();
                if (responseCode >= 400) { isError = true; error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; }
            }
            catch (Exception e)
            {
                isError = true;
                error = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
            }
        }

    }
}
