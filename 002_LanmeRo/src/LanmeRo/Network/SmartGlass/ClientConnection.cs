/*
 * Buffers traffic between Client and a platform transport implementation, all during update.
 * Outgoing control messages are queued and flushed. Incoming control, aux string and aux binary
 * messages are pulled from the implementation into local queues. Readers poll the Has properties
 * and dequeue with the get methods. OnMsgReceived fires once per update when any aux message
 * arrived, and aux sends go straight to the implementation without queuing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ClientConnection
    {
        public event EventHandler OnMsgReceived;

        public string HostIP { get; private set; }

        public string TitleID
        {
            // The title ID is stored as an int and returned as decimal text, so "42" round-trips
            // as "42". A hex string such as "0x2A" makes int.Parse throw.
            get { return _titleId.ToString(); }
            set { _titleId = int.Parse(value); }
        }

        Queue<string> _incomingControlQueue = new Queue<string>();
        Queue<string> _outgoingControlQueue = new Queue<string>();

        Queue<string> _incomingAuxStringQueue = new Queue<string>();

        //Binary data goes through this queue
        Queue<byte[]> _incomingAuxBinaryQueue = new Queue<byte[]>();

        int _titleId = 0;

        ClientConnectionImpl _impl;

        public ClientConnection(string hostIp)
        {
            // The connection counts as closed until open succeeds.
            IsClosed = true;
            HostIP = hostIp;
            // The Android implementation on Android and the stub elsewhere, as the other SmartGlass classes choose.
            _impl = Application.platform == RuntimePlatform.Android ? new ClientConnectionImplAndroid() : new ClientConnectionImplStub();
        }

        public void open()
        {
            // The implementation's open returns true on success, and IsClosed is its negation.
            IsClosed = !_impl.open(HostIP);
        }

        public void close()
        {
            //Send all remaining control messages before closing
            sendControlMessages();
            _impl.close();
        }

        public bool IsClosed { get; private set; }

        public void openAuxStream()
        {
            _impl.openAuxStream();
        }

        public void closeAuxStream()
        {
            _impl.closeAuxStream();
        }

        //Should be called in a game update loop
        public void update()
        {
            // The implementation is updated first and IsClosed is refreshed from it. Queues are
            // flushed and filled only while it is open, so control messages queued while closed
            // wait.
            _impl.Update();
            IsClosed = _impl.isClosed();
            if (!IsClosed)
            {
                sendControlMessages();
                fetchIncomingMessages();
            }
        }

        public void enqueueControlMessage(string message)
        {
            // The message is held until the next open update or a close flushes it.
            _outgoingControlQueue.Enqueue(message);
        }

        public bool HasControlMessages
        {
            get { return _incomingControlQueue.Count > 0; }
        }

        public string getNextControlMessage()
        {
            // Dequeue throws InvalidOperationException on an empty queue, so check
            // HasControlMessages first. The same holds for peek and both aux getters.
            return _incomingControlQueue.Dequeue();
        }

        public string peekNextControlMessage()
        {
            return _incomingControlQueue.Peek();
        }

        public void sendViaAuxStream(string _data)
        {
            _impl.sendViaAuxStream(_data);
        }

        public void sendViaAuxStream(byte[] _data)
        {
            _impl.sendViaAuxStream(_data);
        }

        public bool HasAuxStringData
        {
            get { return _incomingAuxStringQueue.Count > 0; }
        }

        public string getNextAuxStringMessage()
        {
            return _incomingAuxStringQueue.Dequeue();
        }

        public bool HasAuxBinaryData
        {
            get { return _incomingAuxBinaryQueue.Count > 0; }
        }

        public byte[] getNextAuxBinaryMessage()
        {
            return _incomingAuxBinaryQueue.Dequeue();
        }

        private void sendControlMessages()
        {
            // The whole batch is handed over as one array and then cleared, so each queued message
            // goes out once. An empty batch is still passed along.
            _impl.sendControlMessages(_outgoingControlQueue.ToArray());
            _outgoingControlQueue.Clear();
        }

        private void fetchIncomingMessages()
        {
            // A null result means there is nothing to read.
            string[] controlMessages = _impl.receiveControlMessages();
            if (controlMessages != null)
            {
                foreach (string msg in controlMessages)
                {
                    _incomingControlQueue.Enqueue(msg);
                }
            }

            // Only aux messages set this flag, so control messages never raise OnMsgReceived.
            bool newMessages = false;

            string[] auxStringMessages = _impl.receiveAuxStringMessages();
            if (auxStringMessages != null)
            {
                foreach(string msg in auxStringMessages)
                {
                    _incomingAuxStringQueue.Enqueue(msg);
                    newMessages = true;
                }
            }

            byte[] auxBinaryMessage = _impl.receiveAuxBinaryMessage();
            // Binary messages come one per call, so the loop drains them until null.
            while (auxBinaryMessage != null)
            {
                _incomingAuxBinaryQueue.Enqueue(auxBinaryMessage);
                auxBinaryMessage = _impl.receiveAuxBinaryMessage();
                newMessages = true;
            }

            if (newMessages && OnMsgReceived != null)
            {
                // The event arguments are null, so handlers must not use them.
                OnMsgReceived(this, null);
            }
        }
    }
}
