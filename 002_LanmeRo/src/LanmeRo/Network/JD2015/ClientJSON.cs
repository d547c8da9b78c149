/*
 * Wraps a ClientConnection in a four-state machine (Closed, Connecting, Open, Closing) that moves
 * forward only when Update is polled. ConnectAsync and CloseAsync change the state and ask the
 * connection to open or close. The per-state handlers then read queued control-message strings: a
 * first non-close message raises the open event, a close message starts closing, and packet types
 * 7 and 6 become game-state and scoring events that are acknowledged. Outgoing messages are JSON
 * objects stringified onto the connection's control queue, and they are accepted only while Open.
 * The close code and reason are held in _closeCmd until the connection reports that it is closed.
 */
using System;
using UnityEngine;
using LanmeRo.Network.SmartGlass;
using LightJSON;

namespace LanmeRo.Network.JD2015
{
    public class ClientJSON : Client
    {
        /// <summary>
        /// Created in the constructor and never replaced, so every state change in this class goes
        /// through this one connection.
        /// </summary>
        private ClientConnection _conn;
        private State _state = State.Closed;
    
        /// <summary>
        /// A struct, so its fields can be assigned without allocation; the values set in CloseAsync
        /// wait here until HandleClosingState raises the close event.
        /// </summary>
        private CloseCmd _closeCmd;

	    /// <summary>
	    /// Only configures the connection; nothing is opened until ConnectAsync, and the state
	    /// starts as Closed.
	    /// </summary>
	    public ClientJSON(string host, string titleID)
        {
            _conn = new ClientConnection(host);
            _conn.TitleID = titleID;
        }

	    /// <summary>
	    /// Accepted only from Closed, so a client that has finished closing can connect again; any
	    /// other state only logs an error.
	    /// </summary>
	    public override void ConnectAsync()
        {
            Debug.Log("JD2015.ClientJSON: connectAsync called");

            if (_state == State.Closed)
            {
                _state = State.Connecting;

                _conn.open();

                Debug.Log("JD2015.ClientJSON: Switching to Connecting state.");
            }
            else
            {
                Debug.LogError("Unexpected ConnectAsync command (current state:" + _state + ")");
            }
        }

        /// <summary>
        /// Allowed from Connecting as well as Open, which lets a close message that arrives during
        /// connection abort it; a second close while Closing or Closed is logged and ignored.
        /// </summary>
        public override void CloseAsync(ushort code, string reason)
        {
            if (_state == State.Open || _state == State.Connecting)
            {
                _closeCmd.Code = code;
                _closeCmd.Reason = reason;

                _state = State.Closing;
                _conn.close();
            }
            else
            {
                Debug.LogError("Unexpected CloseAsync command (current state:" + _state + ")");
            }
        }

        /// <summary>
        /// The message serializes itself into a fresh empty JSON object, and the private overload
        /// then decides whether it can be sent.
        /// </summary>
        public override void SendAsync(PhoneMessage message)
        {
            JSON json = new JSON(JSON.ValueType.OBJECT);
            message.serialize(json);

            SendAsync(json);
        }

        /// <summary>
        /// The current state's handler runs first, and the connection is updated after it on every
        /// call, whatever the state.
        /// </summary>
        public override void Update()
        {
            switch (_state)
            {
                case State.Closed:      HandleClosedState();     break;
                case State.Connecting:  HandleConnectingState(); break;
                case State.Open:        HandleOpenState();       break;
                case State.Closing:     HandleClosingState();    break;
            }

            _conn.update();
        }

        /// <summary>
        /// Messages sent outside Open are logged with their content and then dropped, not queued
        /// for later.
        /// </summary>
        private void SendAsync(JSON message)
        {
            if (_state == State.Open)
            {
                _conn.enqueueControlMessage(JSON.Stringify(message));
            }
            else
            {
                Debug.LogError("Unexpected SendAsync command with message " + JSON.Stringify(message) + " (current state:" + _state + ")");
            }
        }

        /// <summary>
        /// Takes at most one pending message per call and discards it, so stale messages are
        /// drained without being acted on.
        /// </summary>
        private void HandleClosedState()
        {
            if (_conn.HasControlMessages)
            {
                _conn.getNextControlMessage();
            }
        }

        private void HandleConnectingState()
        {
            // The first message is only peeked here, not removed, so when it is not a close
            // request it stays queued for HandleOpenState to read on a later Update.
            if (_conn.HasControlMessages &&
                !checkForCloseMessageAndProcess(_conn.peekNextControlMessage()))
            {
                Debug.Log("JD2015.ClientJSON: Switching to Open state.");

                _state = State.Open;
                TriggerOnOpen(null);
            }
        }

        /// <summary>
        /// Drains every queued message in one call; each one is checked for a close request before
        /// it is treated as a game packet.
        /// </summary>
        private void HandleOpenState()
        {
            while (_conn.HasControlMessages)
            {
                string message = _conn.getNextControlMessage();
                if (!checkForCloseMessageAndProcess(message))
                {
                    processGameMessage(message);
                }
            }
        }

        /// <summary>
        /// Keeps discarding incoming messages while it waits for the connection to report that it
        /// is closed, then raises the close event with the stored code and reason.
        /// </summary>
        private void HandleClosingState()
        {
            HandleClosedState();

            if (_conn.IsClosed)
            {
                _state = State.Closed;
                TriggerOnClose(new CloseEventArgs(_closeCmd.Code, _closeCmd.Reason));
            }
        }

        /// <summary>
        /// Returns true only when the message parses and its message field equals the close value;
        /// parse errors are logged and yield false.
        /// </summary>
        private bool checkForCloseMessageAndProcess(string message)
        {
            bool bHandled = false;

            try
            {
                var json = JSON.Parse(message);

                if (json.GetFieldAsString(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE, string.Empty) == ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_CLOSE)
                {
                    // A close message without a code or reason becomes code 1000 with reason
                    // CLOSE_NORMAL.
                    int code = (int)json.GetFieldAsNumber(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_CODE, 1000);
                    string reason = json.GetFieldAsString(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_REASON, "CLOSE_NORMAL");

                    CloseAsync((ushort)code, reason);

                    bHandled = true;
                }
            }
            catch (Exception e)
            {
                Debug.Log("Failed to convert message " + message + " to JSON object (error: " + e + ")");
            }

            return bHandled;
        }

        /// <summary>
        /// Packet types other than 7 and 6, including a missing PacketType that defaults to 0, are
        /// silently ignored.
        /// </summary>
        private void processGameMessage(string message)
        {
            JSON json = JSON.Parse(message);
            if (json != null)
            {
                int packetType = (int)json.GetFieldAsNumber("PacketType", 0);

                if (packetType == 7) // request for Game State Update + send back message received ACK
                {
                    try
                    {
                        var gameStateData = new GameStateData(json);

                        TriggerOnGameStateMessage(new GameStateDataMessageEventArgs(gameStateData));

                        // send back message received ACK (repsond with response type = packetType + 8)
                        string sResponse = "{\"State\":" + (packetType + 8) + "}";
                        // For a game-state packet this builds {"State":15}, and for a scoring
                        // packet {"State":14}; the acknowledgement is sent only after the event
                        // handlers return without throwing.
                        JSON jsonResponse = JSON.Parse(sResponse);
                        SendAsync(jsonResponse);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Failed to deserialize game state data from message " + message + " error: " + e);
                    }
                }
                // A separate if rather than else-if, which is harmless because one packet type
                // cannot equal both 7 and 6.
                if (packetType == 6) // request for Scoring Update + send back message received ACK
                {
                    try
                    {
                        var scoringData = new ScoringData(json);

                        TriggerOnScoringMessage(new ScoringDataMessageEventArgs(scoringData));

                        // send back message received ACK (repsond with response type = packetType + 8)
                        string sResponse = "{\"State\":" + (packetType + 8) + "}";
                        JSON jsonResponse = JSON.Parse(sResponse);
                        SendAsync(jsonResponse);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Failed to deserialize scoring data from message " + message + " error: " + e);
                    }
                }
            }
            else
            {
                Debug.Log("Failed to convert message " + message + " to JSON object");
            }
        }

        /// <summary>
        /// The order of the values does not matter; only the named states are compared.
        /// </summary>
        private enum State
        {
            Connecting,
            Open,
            Closing,
            Closed	
        }

        private struct CloseCmd
        {
            public ushort Code;
            public string Reason;
        }
    }
}
