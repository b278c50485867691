// Stand-in for UnityEngine.Networking: UnityWebRequest sends real HTTP and completes on the frame
// loop; its Texture and Multimedia forms read the image size and the sound's length from the bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        internal string url;
        public DownloadHandlerTexture() { }
        /// <summary>Named after its address (as a downloaded AudioClip is), so the host can tell pictures apart.</summary>
        public Texture2D texture { get { var t = new Texture2D(1, 1) { name = url ?? "" }; t.LoadImage(m_Data); return t; } }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; }
        public bool streamAudio { get; set; }
        /// <summary>
        /// Each read builds a clip holding only the name and the length read from the header, with
        /// no decoded samples, unlike Unity, which decodes the audio into the clip.
        /// </summary>
        public AudioClip audioClip => new AudioClip { name = url, length = Art.MediaLength(m_Data) ?? 0 };
    }
    public class UploadHandler : IDisposable { internal byte[] m_Data; public string contentType { get; set; } public void Dispose() { } }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { m_Data = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success = 1, ConnectionError = 2, ProtocolError = 3 }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient http = new HttpClient();
        static List<(UnityWebRequest req, Task<(long, byte[], string)> task)> inFlight = new List<(UnityWebRequest, Task<(long, byte[], string)>)>();
        static bool hooked;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation op;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        internal static int Pending => inFlight.Count;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// Sending the same request again here starts a second request, unlike Unity, which throws
        /// InvalidOperationException when a request is sent twice.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler?.m_Data != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.m_Data);
                string ct = headers.TryGetValue("Content-Type", out var h) ? h : uploadHandler.contentType ?? "application/octet-stream";
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            foreach (var kv in headers.Where(kv => kv.Key != "Content-Type")) msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            var task = Task.Run(async () =>
            {
                try
                {
                    using (var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? timeout * 1000 : System.Threading.Timeout.Infinite))
                    using (var resp = await http.SendAsync(msg, cts.Token))
                        return ((long)resp.StatusCode, await resp.Content.ReadAsByteArrayAsync(), resp.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}");
                }
                catch (Exception e) { return (0L, (byte[])null, e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"); }
            });
            lock (inFlight) inFlight.Add((this, task));
            if (!hooked) { hooked = true; Engine.Tick += CompleteFinished; }
            return op;
        }

        /// <summary>Completes, on the frame loop, each request whose answer has arrived.</summary>
        static void CompleteFinished()
        {
            (UnityWebRequest req, Task<(long, byte[], string)> task)[] done;
            lock (inFlight)
            {
                done = inFlight.Where(f => f.task.IsCompleted).ToArray();
                foreach (var d in done) inFlight.Remove(d);
            }
            foreach (var (req, task) in done)
            {
                var (code, data, err) = task.Result;
                req.responseCode = code;
                req.error = err;
                req.result = err == null ? Result.Success : code == 0 ? Result.ConnectionError : Result.ProtocolError;
                if (req.downloadHandler != null) { req.downloadHandler.m_Data = data; req.downloadHandler.isDone = true; }
                req.isDone = true;
                try { req.op.Complete(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>
        /// Dispose does nothing here, unlike Unity, which also disposes the request's handlers.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture { url = uri }, null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
