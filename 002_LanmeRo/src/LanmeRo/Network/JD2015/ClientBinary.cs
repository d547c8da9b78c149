/*
 * Drives one TCP session with a console as a four-state machine that only Update advances.
 * ClientBinaryConnection reports open, close and packets on its own threads, and the handlers here
 * only queue state requests and decoded GameStateData or ScoringData under locks. Each Update
 * applies at most one queued state change. When the client is Open and no state change is queued,
 * Update instead answers and dispatches every queued packet, so all Client events fire on the
 * caller's thread. An Open session that gets no packet for five seconds of Update time is closed.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

namespace LanmeRo.Network.JD2015
{
    public class ClientBinary : Client
    {
        /// <summary>
        /// The first little-endian uint32 of each packet selects the parser: 7 gives GameStateData,
        /// 6 gives ScoringData, and other types are ignored.
        /// </summary>
        private const uint PacketType_ScorePacket = 6;
        private const uint PacketType_MegaPacket = 7;

        /// <summary>
        /// Seconds, compared with the sum of Time.deltaTime over Update calls while Open.
        /// </summary>
        private const float _lastMsgReceivedTimeout = 5;

        private enum State
        {
            Connecting,
            Open,
            Closing,
            Closed
        }

        private readonly string _host;

        private ClientBinaryConnection _conn = new ClientBinaryConnection();
        private int _port = 1025;

        private struct CloseCmd 
        {
            public ushort Code;
            public string Reason;
        }

        /// <summary>
        /// Holds the code and reason given to CloseAsync; HandleOnClosed reports them, or 1006 when
        /// the code is still zero.
        /// </summary>
        private CloseCmd _closeCmd;
        private State _state = State.Closed;
            
        /// <summary>
        /// Filled from connection threads and drained one item per Update by the state handlers.
        /// </summary>
        private Queue<State> _stateChangeRequests = new Queue<State>();

        private Queue<GameStateData> _incomingQueue = new Queue<GameStateData>();
        private Queue<ScoringData> _scoringQueue = new Queue<ScoringData>();

        private float _lastMsgReceived;

        public ClientBinary(string host, string titleID)
        {
            _host = host;

            _conn.OnOpen += HandleOnOpenConnection;
            _conn.OnClose += HandleOnCloseConnection;
            _conn.OnPacketReceived += HandleOnPacketReceived;
        }

        public override void Dispose()
        {
            _conn.Dispose();
        }

        public override void ConnectAsync()
        {
            Debug.Log("JD2015.ClientBinary: connectAsync called");
            // Only allowed from Closed. Open returns at once, and the outcome reaches Update
            // through _stateChangeRequests; host must be numeric IP text, since the connection
            // parses it with IPAddress.Parse.
            if (_state == State.Closed)
            {
                _state = State.Connecting;

                _conn.Open(_host, _port);

                Debug.Log("JD2015.ClientBinary: Switching to Connecting state.");
            }
            else
            {
                Debug.LogError("Unexpected ConnectAsync command (current state:" + _state.ToString() + ")");
            }
        }
        
        public override void CloseAsync(ushort code, string reason)
        {
            // Allowed from Connecting or Open. The client stays Closing until the connection's
            // close callback queues Closed, and Update then raises OnClose with the code and
            // reason stored here.
            if (_state == State.Connecting || _state == State.Open)
            {
                _closeCmd.Code = code;
                _closeCmd.Reason = reason;
                _state = State.Closing;
                
                _conn.Close();
            }
            else
            {
                Debug.LogError("Unexpected CloseAsync command (current state:" + _state.ToString() + ")");
            }
        }

        public override void SendAsync(PhoneMessage message)
        {
            // The writer is disposed before ToArray so all it buffered is in the stream; the
            // connection adds the length prefix and discards the data if already dropped.
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    message.serialize(writer);
                }

                _conn.SendAsync(stream.ToArray());
            }
        }

        public override void Update()
        {
            switch (_state)
            {
                case State.Closed: HandleClosedState(); break;
                case State.Connecting: HandleConnectingState(); break;
                case State.Open: HandleOpenState(); break;
                case State.Closing: HandleClosingState(); break;
            }
        }

        /// <summary>
        /// Runs on a connection thread, so it only queues the request for Update.
        /// </summary>
        void HandleOnOpenConnection(object sender, EventArgs e)
        {
            lock (_stateChangeRequests)
            {
                _stateChangeRequests.Enqueue(State.Open);
            }
        }

        void HandleOnCloseConnection(object sender, EventArgs e)
        {
            lock (_stateChangeRequests)
            {
                _stateChangeRequests.Enqueue(State.Closed);
            }
        }

        /// <summary>
        /// Runs on the receive thread once per complete packet, without the length prefix. Decoding
        /// happens here; a failure is logged and the packet dropped, so only whole messages reach
        /// the queues.
        /// </summary>
        void HandleOnPacketReceived(object sender, BinaryMessageEventArgs e)
        {
            using (MemoryStream stream = new MemoryStream(e.Data, false))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    uint packetType = reader.ReadUInt32();

                    if (packetType == PacketType_MegaPacket)
                    {
                        Debug.Log("JD2015.ClientBinary: received mega packet (size: " + e.Data.Length + ")");

                        try
                        {
                            GameStateData message = new GameStateData(reader);

                            lock (_incomingQueue)
                            {
                                _incomingQueue.Enqueue(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("Failed to deserialize game state data from message (error: " + ex.ToString() + ")");
                        }
                    }
                    else if (packetType == PacketType_ScorePacket)
                    {
                        Debug.Log("JD2015.ClientBinary: received a scoring packet (size: " + e.Data.Length + ")");

                        try
                        {
                            ScoringData message = new ScoringData(reader);

                            lock (_scoringQueue)
                            {
                                _scoringQueue.Enqueue(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("Failed to deserialize game state data from message (error: " + ex.ToString() + ")");
                        }
                    }
                }
            }
        }

        #region States
        private void HandleClosedState()
        {
        }

        /// <summary>
        /// A queued Open switches state and raises OnOpen; a queued Closed means the connect failed
        /// and ends the session.
        /// </summary>
        private void HandleConnectingState()
        {
            // Manage received events
            if (_stateChangeRequests.Count > 0)
            {
                State newState;

                lock (_stateChangeRequests)
                {
                    newState = _stateChangeRequests.Dequeue();
                }
                
                if (newState == State.Open)
                {
                    Debug.Log("JD2015.ClientBinary: Switching to Connected state.");
                    _state = newState;

                    TriggerOnOpen(null);
                }
                else if (newState == State.Closed)
                {
                    HandleOnClosed();
                }
            }
        }

        private void HandleOpenState()
        {
            // Manage received events
            if (_stateChangeRequests.Count > 0)
            {
                State newState;

                lock (_stateChangeRequests)
                {
                    newState = _stateChangeRequests.Dequeue();
                }
                
                // While a state request is queued, packets wait; any request other than Closed is
                // dequeued and ignored.
                if (newState == State.Closed)
                {
                    HandleOnClosed();
                }
            }
            else
            {
                // For each queued game-state packet, a 4-byte reply of type 15 is sent before
                // OnGameStateMessage is raised. All this happens under the queue lock, so the
                // receive thread waits meanwhile to enqueue.
                if (_incomingQueue.Count > 0)
                {
                    lock (_incomingQueue)
                    {
                        while (_incomingQueue.Count > 0)
                        {
                            int askForGameStatePacketSize = 4;
                            using (MemoryStream stream = new MemoryStream(askForGameStatePacketSize))
                            {
                                using (BinaryWriter writer = new BinaryWriter(stream))
                                {
                                    uint askForGameStateMessageType = 15;
                                    writer.Write(askForGameStateMessageType);
                                }
                                _conn.SendAsync(stream.ToArray());
                            }

                            TriggerOnGameStateMessage(new GameStateDataMessageEventArgs(_incomingQueue.Dequeue()));
                        }
                    }

                    // Any dispatched packet restarts the silence count, which then starts at one
                    // frame's deltaTime because of the addition below.
                    _lastMsgReceived = 0;
                }

                // Scoring packets are handled the same way, with a reply of type 14.
                if (_scoringQueue.Count > 0)
                {
                    lock (_scoringQueue)
                    {
                        while (_scoringQueue.Count > 0)
                        {
                            int askForScoringPacketSize = 4;
                            using (MemoryStream stream = new MemoryStream(askForScoringPacketSize))
                            {
                                using (BinaryWriter writer = new BinaryWriter(stream))
                                {
                                    uint askForScoringPacketMessageType = 14;
                                    writer.Write(askForScoringPacketMessageType);
                                }
                                _conn.SendAsync(stream.ToArray());
                            }

                            TriggerOnScoringMessage(new ScoringDataMessageEventArgs(_scoringQueue.Dequeue()));
                        }
                    }

                    _lastMsgReceived = 0;
                }
            }

            // Example: at 60 updates per second, about 300 calls without packets pass 5 seconds.
            // Close then drops the connection, whose close callback queues Closed for a later
            // Update; repeat calls before then return at once.
            _lastMsgReceived += Time.deltaTime;
            if (_lastMsgReceived > _lastMsgReceivedTimeout)
            {
                _conn.Close();
            }
        }

        private void HandleClosingState()
        {
            // Manage received events
            if (_stateChangeRequests.Count > 0)
            {
                State newState;
                
                lock (_stateChangeRequests)
                {
                    newState = _stateChangeRequests.Dequeue();
                }
                
                if (newState == State.Closed)
                {
                    HandleOnClosed();
                }
            }
        }

        /// <summary>
        /// Common end of every path to Closed: clears all queues, so packets still waiting are
        /// never raised, then raises OnClose. Example: a timeout close never set a code, so
        /// listeners get 1006; after CloseAsync(1000, "bye"), they get 1000 and "bye".
        /// </summary>
        private void HandleOnClosed()
        {
            _state = State.Closed;

            if (_closeCmd.Code == 0)
            {
                _closeCmd.Code = 1006; // CLOSE_ABNORMAL
                _closeCmd.Reason = "CLOSE_ABNORMAL";
            }

            lock (_incomingQueue)
            {
                _incomingQueue.Clear();
            }
            lock (_scoringQueue)
            {
                _scoringQueue.Clear();
            }
            lock (_stateChangeRequests)
            {
                _stateChangeRequests.Clear();
            }
            TriggerOnClose(new CloseEventArgs(_closeCmd.Code, _closeCmd.Reason));
        }
        #endregion
    }
}
