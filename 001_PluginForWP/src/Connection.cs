/*
 * Models a connection, built from a server address and title ID, with one control channel and
 * auxiliary string and binary channels. As shown, open reports false, the getters return null and
 * the remaining methods do nothing.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace PluginForWP
{
    public class Connection
    {

        /// <summary>
        /// Neither argument is stored, so serverIp and titleId do not affect later calls.
        /// </summary>
        public Connection(string serverIp, uint titleId)
        {
        }

        public bool open(ApplicationContext appContext)
        {
            return false;
        }

        public void close()
        {
        }

        public string[] getControlMessages()
        {
            return null;
        }

        public string[] getAuxStringMessages()
        {
            return null;
        }

        public byte[] getAuxBinaryMessage()
        {
            return null;
        }

        public void sendControlMessages(string[] messages)
        {
        }

        public void sendAuxStringMessage(string message)
        {
        }

        public void sendAuxBinaryMessage(IList<byte> message)
        {

        }

        public void openAuxStream()
        {

        }

        public void closeAuxStream()
        {

        }
    }
}
