/*
 * A transport for every platform other than Android that never connects. open returns false and
 * isClosed always returns true, so ClientConnection stays IsClosed and never flushes or fetches.
 * Sends do nothing and each receive returns null.
 */
using UnityEngine;
using AOT;

namespace LanmeRo.Network.SmartGlass
{
    public class ClientConnectionImplStub : ClientConnectionImpl
    {
        //Connection

        public bool open(string hostIp)
        {
            // Returning false makes ClientConnection set IsClosed to true.
            return false;
        }

        public void close()
        {
        }

        public bool isClosed()
        {
            return true;
        }

        //Primary stream

        public void openAuxStream()
        {
        }

        public void closeAuxStream()
        {
        }

        public void sendViaAuxStream(string data)
        {
        }

        public void sendViaAuxStream(byte[] data)
        {
        }

        public void sendControlMessages(string[] messages)
        {
        }

        public string[] receiveControlMessages()
        {
            return null;
        }

        //Aux stream

        public string[] receiveAuxStringMessages()
        {
            return null;
        }

        public byte[] receiveAuxBinaryMessage()
        {
            // Null ends ClientConnection's binary drain loop at once.
            return null;
        }

        public void Update()
        {
        }
    }
}
