// Stand-in for the Unity engine API (UnityEngine.WWW, WWWForm): real HTTP through System.Net.Http, started at construction on a background task; a file:// URL reads the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();

        private volatile bool _isDone;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        // A body makes it a POST, as in the engine.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(postData, headers));
        }

        public string url { get; private set; }
        public bool isDone { get { return _isDone; } }
        // Null on a 2xx answer; else "<status> <reason>", or the failure's message.
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        // Header names upper-cased, as the engine gives them.
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); } }

        // A new texture on each read; null when the bytes are no image the stand-in decodes.
        public Texture2D texture
        {
            get
            {
                Texture2D texture = new Texture2D(2, 2);
                return texture.LoadImage(bytes) ? texture : null;
            }
        }

        public override bool keepWaiting { get { return !_isDone; } }

        /// <summary>
        /// An empty body: a fetch that is still running goes on and later fills bytes, error and
        /// isDone, unlike Unity, whose Dispose aborts the request.
        /// </summary>
        public void Dispose()
        {
        }

        private async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = File.ReadAllBytes(url.Substring("file://".Length));
                }
                else
                {
                    HttpRequestMessage request = new HttpRequestMessage(postData == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, url);
                    if (postData != null)
                        request.Content = new ByteArrayContent(postData);
                    if (headers != null)
                    {
                        foreach (var pair in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(pair.Key, pair.Value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                        }
                    }

                    using (HttpResponseMessage response = await _client.SendAsync(request))
                    {
                        bytes = await response.Content.ReadAsByteArrayAsync();
                        // No STATUS entry with the status line is added, unlike Unity's
                        // responseHeaders, so code that reads that key finds nothing.
                        foreach (var header in response.Headers.Concat(response.Content.Headers))
                            responseHeaders[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        if (!response.IsSuccessStatusCode)
                            error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            _isDone = true;
        }
    }

    // Fields go out as multipart/form-data.
    public class WWWForm
    {
        private readonly string _boundary = "----WWWForm" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream _body = new MemoryStream();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            AddPart("Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + mimeType + "\r\n", contents);
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=" + _boundary } }; }
        }

        public byte[] data
        {
            get
            {
                byte[] end = Encoding.UTF8.GetBytes("--" + _boundary + "--\r\n");
                return _body.ToArray().Concat(end).ToArray();
            }
        }

        private void AddPart(string partHeaders, byte[] contents)
        {
            byte[] head = Encoding.UTF8.GetBytes("--" + _boundary + "\r\n" + partHeaders + "\r\n");
            _body.Write(head, 0, head.Length);
            _body.Write(contents, 0, contents.Length);
            _body.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
        }
    }
}
