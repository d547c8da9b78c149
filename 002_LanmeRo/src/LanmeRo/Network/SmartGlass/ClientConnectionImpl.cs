namespace LanmeRo.Network.SmartGlass
{
    /// <summary>
    /// The platform side of ClientConnection: the control stream and the aux stream to one host.
    /// </summary>
    public interface ClientConnectionImpl
    {
        bool open(string hostIp);

        void close();

        bool isClosed();

        void openAuxStream();

        void closeAuxStream();

        void sendViaAuxStream(string data);

        void sendViaAuxStream(byte[] data);

        void sendControlMessages(string[] messages);

        string[] receiveControlMessages();

        string[] receiveAuxStringMessages();

        byte[] receiveAuxBinaryMessage();

        void Update();
    }
}
