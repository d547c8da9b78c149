// Stand-in for the BestHTTP library (BestHTTP.HTTPRequest, HTTPResponse): sends through System.Net.Http on a background task and calls back on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPMethods { Get, Post, Put, Delete }

    /// <summary>
    /// BestHTTP's enum also has Queued, Aborted and ConnectionTimedOut; this stub never reports
    /// those states.
    /// </summary>
    public enum HTTPRequestStates { Initial, Processing, Finished, Error, TimedOut }

    public class HTTPRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly Uri _uri;
        private readonly HTTPMethods _method;
        private readonly OnRequestFinishedDelegate _callback;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _method = method;
            _callback = callback;
        }

        public HTTPRequestStates State { get; private set; }

        public byte[] RawData { get; set; }

        public void AddHeader(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        // Any answer, whatever its status, finishes the request; no answer is an error or a timeout. The callback
        // gets the response (null without an answer) on the main thread.
        public void Send()
        {
            State = HTTPRequestStates.Processing;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                Exception failure = null;
                try
                {
                    response = await Fetch();
                    State = HTTPRequestStates.Finished;
                }
                catch (Exception exception)
                {
                    failure = exception;
                    // Any cancellation, here mainly HttpClient's own timeout, gives TimedOut;
                    // unlike BestHTTP's request, this stub has no Timeout or ConnectTimeout
                    // settings.
                    State = exception is TaskCanceledException ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
                }
                PlayerLoop.Post(() =>
                {
                    if (failure != null)
                        Debug.LogWarning("[BestHTTP] " + _method.ToString().ToUpper() + " " + _uri + ": " + failure.Message);
                    _callback(this, response);
                });
            });
        }

        private async Task<HTTPResponse> Fetch()
        {
            using (var message = new HttpRequestMessage(new HttpMethod(_method.ToString().ToUpperInvariant()), _uri))
            {
                if (RawData != null)
                    message.Content = new ByteArrayContent(RawData);
                // Content headers such as Content-Type belong to the body.
                foreach (var header in _headers)
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var answer = await Client.SendAsync(message))
                    return new HTTPResponse(answer, await answer.Content.ReadAsByteArrayAsync());
            }
        }
    }

    public class HTTPResponse
    {
        internal HTTPResponse(HttpResponseMessage answer, byte[] data)
        {
            StatusCode = (int)answer.StatusCode;
            DataAsText = Encoding.UTF8.GetString(data);
            Headers = answer.Headers.Concat(answer.Content.Headers).ToDictionary(header => header.Key, header => header.Value.ToList());
        }

        public int StatusCode { get; private set; }

        /// <summary>
        /// Here a 304 answer counts as failure, unlike BestHTTP, where IsSuccess is also true for
        /// 304 Not Modified.
        /// </summary>
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

        public string DataAsText { get; private set; }

        public Dictionary<string, List<string>> Headers { get; private set; }
    }
}
