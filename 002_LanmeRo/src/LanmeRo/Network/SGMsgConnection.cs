/*
 * Adapts a pooled SmartGlass Client to the MsgConnection interface. The constructor takes the
 * shared client for the host from ApplicationContext and subscribes to its events. The async calls
 * forward to that client, and incoming string messages are parsed as JSON before being raised.
 * Dispose unsubscribes and releases one use of the pooled client. Update is empty because
 * ApplicationContext's own Update calls update on every pooled client.
 */
using System;
using LightJSON;

using UnityEngine;

using LanmeRo.Network.SmartGlass;

namespace LanmeRo.Network
{
    public class SGMsgConnection : MsgConnection
    {
        private Client _sgClient = null;

        public SGMsgConnection(string host)
        {
            // createClient returns the client already pooled for this host if there is one and
            // increments its usage count, so several connections to one host share a client and
            // its events.
            _sgClient = ApplicationContext.Instance.createClient(host);
            _sgClient.OnOpen += handleOnOpen;
            _sgClient.OnClose += handleOnClose;
            _sgClient.OnStringMessage += handleOnMessage;
            _sgClient.OnError += handleOnError;
        }

        public override void Dispose()
        {
            Debug.Log("Calling dispose on SGMessageConnection");
            _sgClient.OnOpen -= handleOnOpen;
            _sgClient.OnClose -= handleOnClose;
            _sgClient.OnStringMessage -= handleOnMessage;
            _sgClient.OnError -= handleOnError;
            // The client's Host is the key it was pooled under. disposeClient throws if that host
            // is unknown or its count is already zero.
            ApplicationContext.Instance.disposeClient(_sgClient.Host);
        }

        public override void ConnectAsync()
        {
            _sgClient.connectAsync();
        }

        public override void CloseAsync(ushort code, string reason)
        {
            _sgClient.closeAsync(code, reason);
        }

        public override void SendAsync(JSON message)
        {
            // The message is serialized to text because the client sends only strings or byte
            // arrays over the aux stream.
            _sgClient.sendAsync(JSON.Stringify(message));
        }

        public override void Update()
        {
        }

        private void handleOnOpen(System.Object sender, EventArgs args)
        {
            onOpen(args);
        }

        private void handleOnMessage(System.Object sender, StringMessageEventArgs args)
        {
            onMessage(new JSONMessageEventArgs(JSON.Parse(args.Data)));
        }

        private void handleOnClose(System.Object sender, CloseEventArgs args)
        {
            onClose(args);
        }

        private void handleOnError(System.Object sender, ErrorEventArgs args)
        {
            onError(args);
        }
    }
}
