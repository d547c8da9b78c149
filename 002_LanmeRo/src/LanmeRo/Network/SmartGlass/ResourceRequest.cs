/*
 * Fetches a resource from a console by sending an HTTP GET through the client for a host and
 * waiting for the matching binary reply. Each message is a 4-byte big-endian request ID followed
 * by raw HTTP bytes, and replies carrying another ID are ignored. The outcome lands in Error, or
 * in Body and ContentType. OnFinished fires on a matching reply, on a closed connection, or when
 * Start runs while disconnected. Dispose detaches the handlers and releases the host's client.
 */
using System;
using System.IO;
using System.Net;
using WebSocketSharp;
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ResourceRequest : IDisposable
    {
        public string Error { get; private set; }
        public byte[] Body { get; private set; }
        public string ContentType { get; private set; }
        public EventHandler OnFinished;

        private Client _client;
        private string _host;
        private string _uri;
        private uint _requestID;

        public ResourceRequest(string host, string uri)
        {
            _host = host;
            _uri = uri;
            _client = ApplicationContext.Instance.createClient(host);
            _client.OnBinaryMessage += HandleMessageReceived;
            _client.OnClose += HandleClientClose;
            // This ID is what ties a reply on the client to this request.
            _requestID = ApplicationContext.Instance.GenerateRequestID();
        }

        public void Start()
        {
            // If the client is connected, send the GET request
            if (_client.IsOpen)
            {
                WebSocketSharp.HttpRequest request = WebSocketSharp.HttpRequest.CreateRequest("GET", new Uri("http://smartglass" + _uri));
                using (var outMemStream = new MemoryStream())
                using (BinaryWriter outWriter = new BinaryWriter(outMemStream))
                {
                    // TCP header uses network order encoding (big-endian)
                    uint msg = (uint)IPAddress.HostToNetworkOrder((int)_requestID);
                    outWriter.Write(msg);
                    outWriter.Write(request.ToByteArray());
                    // Send the request
                    _client.sendAsync(outMemStream.ToArray());
                }
            }
            // Otherwise abort the GET request
            else
            {
                Error = "Request failed because client is not connected to the server";
                TriggerOnFinishedEvent();
            }
        }

        public void Dispose()
        {
            _client.OnClose -= HandleClientClose;
            _client.OnBinaryMessage -= HandleMessageReceived;
            ApplicationContext.Instance.disposeClient(_host);
            _client = null;
        }

        private void HandleMessageReceived(object sender, BinaryMessageEventArgs e)
        {
            // A message needs more than the 4 ID bytes; shorter or empty messages are ignored.
            if (e.Data != null && e.Data.Length > 4)
            {
                bool validResponse = false;
                using (var inMemStream = new MemoryStream(e.Data, false))
                using (BinaryReader inReader = new BinaryReader(inMemStream))
                {
                    // TCP header uses network order encoding (big-endian)
                    var responseID = (uint)IPAddress.NetworkToHostOrder(inReader.ReadInt32());
                    validResponse = (responseID == _requestID);
                }

                if (validResponse)
                {
                    using (var inMemStream = new MemoryStream(e.Data, 4, e.Data.Length - 4))
                    {
                        try
                        {
                            // Waits up to 15000 ms for a response; any exception while reading,
                            // such as a malformed response, is stored in Error.
                            var response = WebSocketSharp.HttpResponse.Read(inMemStream, 15000);

                            // Only status 200 counts as success; any other status, such as 404,
                            // leaves Body null and sets Error to the code and reason.
                            if (response.StatusCode == "200")
                            {
                                ContentType = response.Headers["Content-Type"];
                                Body = response.EntityBodyRaw;
                            }
                            else
                            {
                                Error = response.StatusCode + " " + response.Reason;
                            }
                        }
                        catch (Exception ex)
                        {
                            Error = ex.ToString();
                        }
                    }

                    // Fires for every reply with this ID, whether it succeeded or not.
                    TriggerOnFinishedEvent();
                }
            }
        }    
        
        private void TriggerOnFinishedEvent()
        {
            if (OnFinished != null)
            {
                OnFinished(this, null);
            }
        }

        private void HandleClientClose(object sender, CloseEventArgs e)
        {
            Error = "Request failed because connection closed (code: " + e.Code + ", reason: " + e.Reason + ")";
            TriggerOnFinishedEvent();
        }
    }
}
