/*
 * Carries length-prefixed binary packets over one TCP connection. Open connects asynchronously,
 * and then a chain of receive callbacks appends bytes to _incomingData and cuts them into packets,
 * raising OnPacketReceived for each. SendAsync appends prefixed packets to _outgoingData and wakes
 * a sending thread started by the constructor. On the wire, each packet is a little-endian uint32
 * total size that counts its own four bytes, followed by the payload. Receive or send failures, a
 * remote close, Close and Dispose all go through DropConnection, which raises OnClose only on its
 * first call; a failed connect raises OnClose directly.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Threading;

using UnityEngine;

namespace LanmeRo.Network.JD2015
{
    public class ClientBinaryConnection : IDisposable
    {
        const int _receiveBufferSize = 1024;
        const int _sendBufferSize = 1024;
        const int _sizeOfSizeField = 4; // Uint32

        private TcpClient _tcpClient = new TcpClient();
        
        /// <summary>
        /// Both start at 2048 bytes and grow as needed. _incomingData is touched only by the
        /// receive chain, while _outgoingData is shared with the sending thread under its own lock.
        /// </summary>
        RingBuffer _incomingData = new RingBuffer(2 * _receiveBufferSize);
        RingBuffer _outgoingData = new RingBuffer(2 * _sendBufferSize);
        private bool _connectionDropped = false;
        private object _connectionDroppedLock = new object();
        /// <summary>
        /// Payload length of the packet being assembled, or null while the next size field is still
        /// unread.
        /// </summary>
        uint? _dataLength = null;

        private Thread _sendingThread = null;
        private AutoResetEvent _sendingHasWorkEvent = new AutoResetEvent(false);

        public ClientBinaryConnection()
        {
            // Starts before any Open; the thread leaves its loop only once the connection is
            // dropped and the event is set, as Dispose does.
            _sendingThread = new Thread(SendingThreadProc);
            _sendingThread.Start();
        }

        public event EventHandler OnOpen;
        public event EventHandler OnClose;
        public event EventHandler<BinaryMessageEventArgs> OnPacketReceived;

        public void Open(string host, int port)
        {
            IPAddress hostAddress = IPAddress.Parse(host);
            // The result arrives later in EndConnect, on another thread.
            _tcpClient.BeginConnect(hostAddress, port, EndConnect, null);
        }

        public void Close()
        {
            DropConnection();
        }

        public void SendAsync(byte[] data)
        {
            if (_connectionDropped || data.Length == 0)
            {
                return;
            }

            // Size and payload go in under one lock, so the sending thread never takes a size
            // without its payload. Example: a 4-byte message is queued as 08 00 00 00, then its 4
            // bytes.
            lock (_outgoingData)
            {
                _outgoingData.Append((uint)data.Length + _sizeOfSizeField); // SIZE field size itself included in total packet size. See specifications.
                _outgoingData.Append(data);
            }

            // The AutoResetEvent wakes the sender once; messages queued before it wakes are sent
            // together.
            _sendingHasWorkEvent.Set();
        }

        public void Dispose()
        {
            DropConnection();
            _sendingHasWorkEvent.Set(); // releasing the sending thread
        }

        private void DropConnection()
        {
            // Tested and set under a lock, so concurrent failures from the receive chain, the
            // sending thread and callers close the socket and raise OnClose only once.
            lock (_connectionDroppedLock)
            {
                if (_connectionDropped)
                {
                    return;
                }
                _connectionDropped = true;
            }

            _tcpClient.Close();

            if (OnClose != null)
            {
                OnClose(this, null);
            }
        }
        
        private void EndConnect(IAsyncResult ar)
        {
            try
            {
                // On success, OnOpen is raised on the thread completing the connect, before
                // NoDelay is set and the first receive starts; a failure is logged and reported
                // through OnClose.
                _tcpClient.EndConnect(ar);

                if (OnOpen != null)
                {
                    OnOpen(this, null);
                }

                // Disables Nagle's algorithm, so small packets such as the 4-byte replies go out
                // without waiting to be coalesced.
                _tcpClient.Client.NoDelay = true;
                StartReceive();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to open connection to host: " + e.ToString());

                if (OnClose != null)
                {
                    OnClose(this, null);
                }
            }
        }

        private void StartReceive()
        {
            // A fresh buffer for each receive is passed as the async state, so DataReceived knows
            // where the bytes landed.
            byte[] receiveBuf = new byte[_receiveBufferSize];
            try
            {
                _tcpClient.Client.BeginReceive(receiveBuf, 0, receiveBuf.Length, SocketFlags.None, DataReceived, receiveBuf);
            }
            catch
            {
                DropConnection();
            }
        }

        private void DataReceived(IAsyncResult ar)
        {
            // After a drop, a completing receive is ignored and no new one starts, which ends the
            // receive chain.
            if (_connectionDropped)
            {
                return;
            }
            
            int numBytesRead;
            try
            {
                numBytesRead = _tcpClient.Client.EndReceive(ar);
            }
            catch
            {
                DropConnection();
                return;
            }

            // Zero bytes means the remote side closed the connection.
            if (numBytesRead == 0)
            {
                DropConnection();
                return;
            }

            byte[] receiveBuf = ar.AsyncState as byte[];
            // Only the bytes actually read are appended; one receive may hold part of a packet,
            // one packet or several.
            _incomingData.Append(receiveBuf.Take(numBytesRead).ToArray());

            // Loops while progress is made. Example: 20 bytes holding size 12 then 8 payload
            // bytes; reading the size leaves 16 bytes and _dataLength 8. Reading the payload
            // leaves 8 bytes, and the loop then tries the next size.
            bool stopTryingToReadPackets = false;
            while (!stopTryingToReadPackets)
            {
                stopTryingToReadPackets = true;

                if (_dataLength == null)
                {
                    if (_incomingData.Length >= _sizeOfSizeField)
                    {
                        _dataLength = _incomingData.Read();
                        // Sizes below four are kept as the payload length unchanged; a size of
                        // exactly four gives an empty payload.
                        if (_dataLength >= _sizeOfSizeField)
                        {
                            // SIZE field size itself is included in total packet size. See specifications.
                            _dataLength -= (uint)_sizeOfSizeField;
                        }
                        stopTryingToReadPackets = false;
                    }
                }
                else
                {
                    if (_incomingData.Length >= _dataLength.Value)
                    {
                        try
                        {
                            // Read cannot run short after the check above, but an exception thrown
                            // by an OnPacketReceived handler also lands in this catch and drops
                            // the connection.
                            byte[] packetData = _incomingData.Read((int)_dataLength.Value);
                            _dataLength = null;
                            stopTryingToReadPackets = false;

                            if (OnPacketReceived != null)
                            {
                                OnPacketReceived(this, new BinaryMessageEventArgs(packetData));
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Failed to read data from the buffer! Error: " + ex.ToString());
                            DropConnection();
                            return;
                        }
                    }
                }
            }

            // The next receive starts only after all complete packets are handled, so one receive
            // is pending at a time and bytes are appended in order.
            StartReceive();
        }

        /// <summary>
        /// Sleeps until SendAsync or Dispose sets the event, then empties _outgoingData in chunks
        /// taken under the lock. Send may write fewer bytes than given, so the rest is resent until
        /// done; any send error drops the connection.
        /// </summary>
        private void SendingThreadProc()
        {
            while (!_connectionDropped)
            {
                _sendingHasWorkEvent.WaitOne();

                while (_outgoingData.Length > 0)
                {
                    if (_connectionDropped)
                    {
                        break;
                    }

                    byte[] bytesToSend;

                    lock (_outgoingData)
                    {
                        bytesToSend = _outgoingData.Read(_outgoingData.Length);
                    }
                    try
                    {
                        while (bytesToSend.Length > 0 && !_connectionDropped)
                        {
                            int numBytesSent = _tcpClient.Client.Send(bytesToSend);
                            bytesToSend = bytesToSend.Skip(numBytesSent).ToArray();
                        }
                    }
                    catch
                    {
                        DropConnection();

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Circular byte queue: _readPos marks the oldest byte, _writePos where the next goes, and
        /// _dataAvailable the count between them, wrapping at the end of _buffer. It does no
        /// locking itself.
        /// </summary>
        private class RingBuffer
        {
            public RingBuffer(int initialBufferSize)
            {
                _buffer = new byte[initialBufferSize];
            }

			public int Length
            {
                get { return _dataAvailable; }
            }

            const int _growSize = 1024;

            byte[] _buffer;
            int _readPos = 0;
            int _writePos = 0;
            int _dataAvailable = 0;

            /// <summary>
            /// Little-endian, the inverse of Append(uint): bytes 0E 00 00 00 give 14.
            /// </summary>
            public uint Read()
            {
                byte[] result = Read(sizeof(uint));                 
                return (uint)(result[0] | (result[1] << 8) | (result[2] << 16) | (result[3] << 24));
            }

            /// <summary>
            /// Throws when fewer than size bytes are stored. Example: buffer length 8, _readPos 6,
            /// Read(4) copies bytes 6 and 7, wraps, copies bytes 0 and 1, and leaves _readPos at 2.
            /// </summary>
            public byte[] Read(int size)
            {
                if (size <= _dataAvailable)
                {
                    byte[] result = new byte[size];

                    if (_readPos + size < _buffer.Length)
                    {
                        Buffer.BlockCopy(_buffer, _readPos, result, 0, size);
                        _readPos += size;
                        _dataAvailable -= size;
                    }
                    else
                    {
                        int firstCopySize = _buffer.Length - _readPos;
                        Buffer.BlockCopy(_buffer, _readPos, result, 0, firstCopySize);

                        _readPos = 0;
                        _dataAvailable -= firstCopySize;

                        int secondCopySize = size - firstCopySize;
                        if (secondCopySize > 0)
                        {
                            Buffer.BlockCopy(_buffer, 0, result, firstCopySize, secondCopySize);

                            _readPos += secondCopySize;
                            _dataAvailable -= secondCopySize;
                        }
                    }

                    return result;
                }
                else
                {
                    throw new Exception("Not enough data available (asked " + size + ", in buffer: " + _dataAvailable + ")");
                }
            }

            public void Append(uint uintData)
            {
                byte[] dataAsArrayOfBytes = new byte[sizeof(uint)];
                dataAsArrayOfBytes[0] = (byte)( uintData        & 0xFF);
                dataAsArrayOfBytes[1] = (byte)((uintData >> 8 ) & 0xFF);
                dataAsArrayOfBytes[2] = (byte)((uintData >> 16) & 0xFF);
                dataAsArrayOfBytes[3] = (byte)((uintData >> 24) & 0xFF);

                Append(dataAsArrayOfBytes);
            }

            public void Append(byte[] data)
            {
                // The new size is at least the bytes stored plus the new data.
                if (data.Length > _buffer.Length - _dataAvailable)
                {
                    int numBytesToAdd = data.Length + _dataAvailable;
                    Grow(numBytesToAdd);
                }

                // Strictly greater: data that exactly reaches the end takes the else branch, and
                // _writePos wraps to 0.
                if (_buffer.Length - _writePos > data.Length)
                {
                    Buffer.BlockCopy(data, 0, _buffer, _writePos, data.Length);
                    _writePos += data.Length;
                    _dataAvailable += data.Length;
                }
                else
                {
                    int firstCopySize = _buffer.Length - _writePos;
                    Buffer.BlockCopy(data, 0, _buffer, _writePos, firstCopySize);

                    _writePos = 0;
                    _dataAvailable += firstCopySize;

                    int secondCopySize = data.Length - firstCopySize;
                    if (secondCopySize > 0)
                    {
                        Buffer.BlockCopy(data, firstCopySize, _buffer, _writePos, secondCopySize);

                        _writePos += secondCopySize;
                        _dataAvailable += secondCopySize;
                    }
                }
            }

            /// <summary>
            /// Grows by 1024 or to minNewSize, whichever is larger, and moves the stored bytes to
            /// start at index 0. Example: length 2048, _readPos 2000, _writePos 100, 148 bytes
            /// stored; it copies 48 then 100 bytes, leaving _readPos 0 and _writePos 148.
            /// </summary>
            private void Grow(int minNewSize)
            {
                Debug.Log("Growing receive buffer to min size " + minNewSize);

                int newSize = Math.Max(_buffer.Length + _growSize, minNewSize);

                var newBuffer = new byte[newSize];

                if (_dataAvailable > 0)
                {
                    if (_readPos < _writePos)
                    {
                        Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, _dataAvailable);
                    }
                    else
                    {
                        int firstCopySize = _buffer.Length - _readPos;
                        Buffer.BlockCopy(_buffer, _readPos, newBuffer, 0, firstCopySize);
                        Buffer.BlockCopy(_buffer, 0, newBuffer, firstCopySize, _writePos);
                    }
                }

                _buffer = newBuffer;
                _readPos = 0;
                _writePos = _dataAvailable;
            }
        }
    }
}
