// Stand-in for UnityEngine.Networking (Unity web requests): file:// and loopback http(s) are fetched for real; PNG textures get their size from the header.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// The fetch runs synchronously before this returns, and the operation it hands back is
        /// already done. In Unity the request starts here and completes on later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Fetch();
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        void Fetch()
        {
            byte[] data;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
                return;
            }
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath))
                {
                    Fail(Result.ConnectionError, "Cannot connect to destination host");
                    return;
                }
                data = File.ReadAllBytes(uri.LocalPath);
            }
            else if ((uri.Scheme == "http" || uri.Scheme == "https") && uri.IsLoopback)
            {
                try
                {
                    using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    using HttpResponseMessage response = client.GetAsync(uri).GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        Fail(Result.ProtocolError, "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                        return;
                    }
                    data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    Fail(Result.ConnectionError, "Cannot connect to destination host");
                    return;
                }
            }
            else
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
                return;
            }
            downloadHandler ??= new DownloadHandler();
            string problem = downloadHandler.Receive(data);
            if (problem != null)
            {
                Fail(Result.DataProcessingError, problem);
                return;
            }
            result = Result.Success;
        }

        void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        internal virtual string Receive(byte[] bytes) => null;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;

        /// <summary>
        /// Only width and height are read from the PNG header, and no pixels are decoded. Unity
        /// decodes the full image and also accepts JPEG data.
        /// </summary>
        internal override string Receive(byte[] bytes)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (bytes.Length < 24 || !bytes.AsSpan(0, 8).SequenceEqual(signature) || bytes[12] != 'I' || bytes[13] != 'H' || bytes[14] != 'D' || bytes[15] != 'R')
            {
                return "Failed to decompress data";
            }
            texture = new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20));
            return null;
        }

        static int BigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
