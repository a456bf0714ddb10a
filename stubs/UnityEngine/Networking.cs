// Stand-in for UnityEngine.Networking (the Unity engine's web requests). A request completes when sent:
// it really reads a file:// URL (or a plain path) and fetches from a loopback address; any other host
// fails cleanly with a connection error.
using System;
using System.IO;
using System.Net.Http;
using UnityEngine;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        public string text => m_Data == null ? null : System.Text.Encoding.UTF8.GetString(m_Data);
        internal virtual void Received() { }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public Texture2D texture => m_Texture;
        internal override void Received()
        {
            m_Texture = new Texture2D(2, 2);
            if (!m_Texture.LoadImage(m_Data)) m_Texture = null;
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        public AudioClip audioClip { get; private set; }
        internal override void Received() => audioClip = new AudioClip();
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        public const string kHttpVerbGET = "GET";
        static readonly HttpClient s_Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler) : this(url, method) { this.downloadHandler = downloadHandler; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) => new(uri, kHttpVerbGET, new DownloadHandlerBuffer());

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            try
            {
                var data = Fetch();
                if (data != null)
                {
                    downloadHandler ??= new DownloadHandlerBuffer();
                    downloadHandler.m_Data = data;
                    downloadHandler.Received();
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            isDone = true;
            op.Complete();
            return op;
        }

        byte[] Fetch()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return Fail(Result.ConnectionError, "Cannot resolve destination host");
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath)) return Fail(Result.ConnectionError, "Cannot connect to destination host");
                result = Result.Success;
                return File.ReadAllBytes(uri.LocalPath);
            }
            if ((uri.Scheme != "http" && uri.Scheme != "https") || !uri.IsLoopback)
                return Fail(Result.ConnectionError, "Cannot connect to destination host");
            using var response = s_Http.Send(new HttpRequestMessage(new HttpMethod(method), uri));
            var bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode) { result = Result.ProtocolError; error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}"; }
            else result = Result.Success;
            return bytes;
        }

        byte[] Fail(Result r, string message) { result = r; error = message; return null; }

        public void Dispose() => downloadHandler?.Dispose();
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip());
    }
}
