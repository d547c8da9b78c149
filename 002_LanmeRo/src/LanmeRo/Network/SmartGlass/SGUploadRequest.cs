/*
 * Posts form data to a console through the client for a host, framing each message as a 4-byte
 * big-endian request ID followed by an HTTP request. Init must run before Post, because it creates
 * the client, hooks the handlers and assigns the ID. Replies with another ID are ignored. A
 * matching reply, a closed connection, or a Post while disconnected ends in the callback, where
 * success means errorMessage is still null.
 */
using LanmeRo.Network;
using System;
using System.IO;
using System.Text;
using System.Net;
using WebSocketSharp;
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class SGUploadRequest : UploadRequest, IDisposable
    {
        private Client _client;
        private string _host;
        private uint _requestID;

        public void Init(string host, string uri, WWWForm formData)
        {
            Init(uri, formData);
            _host = host;
            _client = ApplicationContext.Instance.createClient(host);
            _client.OnBinaryMessage += HandleMessageReceived;
            _client.OnClose += HandleClientClose;
            _requestID = ApplicationContext.Instance.GenerateRequestID();
        }

        public override void Post()
        {
            // If the client is connected, send the POST request
            if (_client.IsOpen)
            {
                StringBuilder outStringBuilder = new StringBuilder();
                // Headers come only from the form. The body is the raw form data written right
                // after the blank line. As for a GET, only the path and query reach the console.
                outStringBuilder.Append("POST " + new Uri(_uri).PathAndQuery + " HTTP/1.1\r\n");
                // Every form header is copied as "Key: Value" with CRLF, and the empty line after
                // them ends the header block.
                foreach( var pair in _formData.headers )
                {
                    outStringBuilder.Append(pair.Key + ": " + pair.Value + "\r\n");
                }
                outStringBuilder.Append("\r\n");

                // Only the header text is UTF-8 encoded; the form body bytes are written unchanged
                // after it.
                var headerBytes = Encoding.UTF8.GetBytes(outStringBuilder.ToString());

                using (var outMemStream = new MemoryStream())
                using (BinaryWriter outWriter = new BinaryWriter(outMemStream))
                {
                    // TCP header uses network order encoding (big-endian)
                    uint msg = (uint)IPAddress.HostToNetworkOrder((int)_requestID);
                    // On a little-endian device ID 258 (0x0102) is written as the bytes 00 00 01
                    // 02.
                    outWriter.Write(msg);
                    outWriter.Write(headerBytes);
                    outWriter.Write(_formData.data);
                    // Send the request
                    _client.sendAsync(outMemStream.ToArray());
                }
            }
            // Otherwise abort the POST request
            else
            {
                errorMessage = "Request failed because client is not connected to the server";
                TriggerOnFinishedEvent();
            }
        }

        private void HandleMessageReceived(object sender, BinaryMessageEventArgs e)
        {
            // Messages of 4 bytes or fewer carry no HTTP data and are ignored.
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
                            var response = WebSocketSharp.HttpResponse.Read(inMemStream, 15000);
                            // Any 2xx status counts as success: "201" / 100 is 2, while "404"
                            // gives 4 and records the code and reason. A non-numeric status makes
                            // int.Parse throw, and the catch records that.
                            if( ( int.Parse(response.StatusCode) / 100 ) != 2 )
                            {
                                errorMessage = response.StatusCode + " " + response.Reason;
                            }
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.ToString();
                        }
                    }
		    
                   
                    // Runs for every reply with this ID, so the callback learns the outcome from
                    // whether errorMessage was set above.
                    TriggerOnFinishedEvent();
                }
            }
        }

        private void TriggerOnFinishedEvent()
        {
            // Success is judged only by errorMessage being null, and the third callback argument
            // is always null here.
            bool success = (errorMessage == null);
            if(callback != null)
            {
                callback(success, errorMessage, null);
            }
        }

        private void HandleClientClose(object sender, CloseEventArgs e)
        {
            errorMessage = "Request failed because connection closed (code: " + e.Code + ", reason: " + e.Reason + ")";
            TriggerOnFinishedEvent();
        }

        public void Dispose()
        {
            _client.OnClose -= HandleClientClose;
            _client.OnBinaryMessage -= HandleMessageReceived;
            ApplicationContext.Instance.disposeClient(_host);
            _client = null;
        }
    }
}
