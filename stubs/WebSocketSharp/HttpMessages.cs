// Stand-in for websocket-sharp's HTTP message helpers (WebSocketSharp.HttpRequest, WebSocketSharp.HttpResponse), which the served package keeps internal: plain working versions of the members the app calls.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace WebSocketSharp
{
    public class HttpRequest
    {
        private readonly string _method;
        private readonly Uri _uri;

        private HttpRequest(string method, Uri uri)
        {
            _method = method;
            _uri = uri;
        }

        public static HttpRequest CreateRequest(string method, Uri uri)
        {
            return new HttpRequest(method, uri);
        }

        // The request line and the Host header, then the blank line that ends a request without a body.
        public byte[] ToByteArray()
        {
            return Encoding.UTF8.GetBytes(_method + " " + _uri.PathAndQuery + " HTTP/1.1\r\nHost: " + _uri.Authority + "\r\n\r\n");
        }
    }

    public class HttpResponse
    {
        public string StatusCode { get; private set; }
        public string Reason { get; private set; }
        public NameValueCollection Headers { get; private set; }
        public byte[] EntityBodyRaw { get; private set; }

        // Reads one response: the status line, the headers up to the blank line, then the rest of the stream as the body.
        // A malformed message throws.
        public static HttpResponse Read(Stream stream, int millisecondsTimeout)
        {
            if (stream.CanTimeout)
                stream.ReadTimeout = millisecondsTimeout;

            var status = ReadLine(stream).Split(new[] { ' ' }, 3);
            var response = new HttpResponse { StatusCode = status[1], Reason = status.Length > 2 ? status[2] : string.Empty, Headers = new NameValueCollection() };

            for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
            {
                var colon = line.IndexOf(':');
                response.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }

            var body = new MemoryStream();
            stream.CopyTo(body);
            response.EntityBodyRaw = body.ToArray();
            return response;
        }

        // One header line without its CRLF; empty at the end of the stream.
        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != -1 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
