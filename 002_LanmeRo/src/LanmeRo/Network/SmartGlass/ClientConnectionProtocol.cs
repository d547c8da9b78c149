/*
 * Runs a client handshake over a connection as a state machine that moves forward only when
 * update() is called. openConnection opens the link and waits for a ready message. Each expected
 * reply then triggers the next step: hello, then a switch-to-aux request together with opening the
 * auxiliary stream, until a switched-to-aux reply fires OnConnected. Every close path goes through
 * closeConnection(ushort, string), which stores the code and reason so OnClosed can report them
 * once the connection reports IsClosed.
 */
using LightJSON;
using System;
using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class ClientConnectionProtocol
    {
        public enum CloseReason
        {
            Normal,
            ProtocolError,
            InvalidProtocolVersion,
            NotFound
        }

        private enum State
        {
            WaitingReady,
            WaitingOK,
            SwitchingToAux,
            Connected,
            Closing,
            Closed
        }

        private ClientConnection _conn;
        /// <summary>
        /// Starts in Closed because openConnection accepts only that state; returning to Closed
        /// after OnClosed allows another openConnection.
        /// </summary>
        private State _state = State.Closed;
        // Used to report close event
        private CloseCmdParams _closeCmdParams;
        private struct CloseCmdParams
        {
            public ushort Code;
            public string Reason;
        }

        public ClientConnectionProtocol(ClientConnection connection)
        {
            _conn = connection;
        }

        public event EventHandler OnConnected;
        public event EventHandler<CloseEventArgs> OnClosed;

        public void update()
        {
            switch (_state)
            {
                case State.WaitingReady:
                    processWaitingReadyState();
                    break;
                case State.WaitingOK:
                    processWaitingOKState();
                    break;
                case State.SwitchingToAux:
                    processSwitchingToAuxState();
                    break;
                case State.Connected:
                    processConnectedState();
                    break;
                case State.Closing:
                    processClosingState();
                    break;
                case State.Closed:
                    processClosedState();
                    break;
                default:
                    Debug.LogError("unknown state, update code!");
                    Debug.Break();
                    break;
            }
        }

        /// <summary>
        /// Throws unless the state is Closed, so calling it again mid-handshake or while closing
        /// fails instead of restarting the handshake.
        /// </summary>
        public void openConnection()
        {
            if (_state != State.Closed)
            {
                throw new Exception("Unexpected call to openConnection!");
            }

            _state = State.WaitingReady;
            _conn.open();
        }

        public void closeConnection(CloseReason reason)
        {
            // 1000 and 1002 are the WebSocket close codes for normal closure and protocol error;
            // 4000 and 4002 fall in the range WebSocket leaves to applications.
            switch (reason)
            {
                case CloseReason.Normal:
                    closeConnection(1000, "CLOSE_NORMAL");
                    break;
                case CloseReason.ProtocolError:
                    closeConnection(1002, "CLOSE_PROTOCOL_ERROR");
                    break;
                case CloseReason.InvalidProtocolVersion:
                    closeConnection(4000, "CLOSE_INVALID_PROTOCOL_VERSION");
                    break;
                case CloseReason.NotFound:
                    closeConnection(4002, "CLOSE_NOT_FOUND");
                    break;
                default:
                    Debug.LogError("unknown close reason, update code!");
                    Debug.DebugBreak();
                    break;
            }
        }

        /// <summary>
        /// Queues a close message with the same code and reason, shuts the auxiliary stream and
        /// then the connection, and moves to Closing from any state. Closed and OnClosed come
        /// later, from update(), once the connection reports IsClosed.
        /// </summary>
        public void closeConnection(ushort code, string reason)
        {
            JSON closeMsg = ClientConnectionHelpers.generateCloseMessage(code, reason);
            _conn.enqueueControlMessage(JSON.Stringify(closeMsg));
            _conn.closeAuxStream();
            _conn.close();

            _state = State.Closing;

            // Store close parameters for the CloseEvent
            _closeCmdParams.Code = code;
            _closeCmdParams.Reason = reason;
        }

        /// <summary>
        /// A null result means either no message yet or one that already caused a close; returning
        /// early keeps whatever state receiveControlMsg left.
        /// </summary>
        private void processWaitingReadyState()
        {
            JSON readyMsg = receiveControlMsg(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_READY);
            if (readyMsg == null)
            {
                return;
            }

            JSON helloMsg = ClientConnectionHelpers.generateHelloMessage();
            _conn.enqueueControlMessage(JSON.Stringify(helloMsg));
            _state = State.WaitingOK;
        }

        private void processWaitingOKState()
        {
            JSON okMsg = receiveControlMsg(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_OK);
            if (okMsg == null)
            {
                return;
            }

            JSON switchToAuxMsg = ClientConnectionHelpers.generateSwitchToAuxMessage();
            _conn.enqueueControlMessage(JSON.Stringify(switchToAuxMsg));
            // The auxiliary stream is opened as soon as the switch request is queued, before the
            // peer confirms the switch.
            _conn.openAuxStream();
            _state = State.SwitchingToAux;
        }

        private void processSwitchingToAuxState()
        {
            JSON switchedToAuxMsg = receiveControlMsg(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_SWITCHEDTOAUX);
            if (switchedToAuxMsg == null)
            {
                return;
            }

            // The state changes before OnConnected fires, so a handler that calls closeConnection
            // moves on to Closing without being overwritten.
            _state = State.Connected;
            if (OnConnected != null)
            {
                OnConnected(this, new EventArgs());
            }
        }

        private void processConnectedState()
        {
            // Once connected, a close message is the only control message accepted; any other type
            // closes with a protocol error.
            JSON closeMsg = receiveControlMsg(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_CLOSE);
            if (closeMsg == null)
            {
                return;
            }

            // The peer's code and reason are echoed back. A missing code becomes 0 and a missing
            // reason an empty string, and the number is cast to ushort, so 4002 stays 4002.
            ushort code = (ushort)closeMsg.GetFieldAsNumber(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_CODE, 0);
            string reason = closeMsg.GetFieldAsString(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_REASON, string.Empty);
            closeConnection(code, reason);
        }

        private void processClosingState()
        {
            processClosedState();

            if (!_conn.IsClosed)
            {
                return;
            }

            // OnClosed fires only after the state is Closed, so a handler may call openConnection
            // again.
            _state = State.Closed;

            if (OnClosed != null)
            {
                OnClosed(this, new CloseEventArgs(_closeCmdParams.Code, _closeCmdParams.Reason));
            }
        }

        /// <summary>
        /// Drops at most one control message, one aux string message and one aux binary message per
        /// call, reading them only to remove them from the connection's queues.
        /// </summary>
        private void processClosedState()
        {
            // Discard messages
            if (_conn.HasControlMessages)
            {
                _conn.getNextControlMessage();
            }
            if (_conn.HasAuxStringData)
            {
                _conn.getNextAuxStringMessage();
            }
            if (_conn.HasAuxBinaryData)
            {
                _conn.getNextAuxBinaryMessage();
            }
        }

        /// <summary>
        /// Reads at most one control message and returns it only if its message field equals
        /// _msgType. A close of another type triggers closeConnection with the peer's code and
        /// reason, and unparseable JSON or any other type is logged and closes with ProtocolError;
        /// in each of these cases it returns null.
        /// </summary>
        private JSON receiveControlMsg(string _msgType)
        {
            JSON msg = null;

            if (_conn.HasControlMessages)
            {
                string msgJSON = _conn.getNextControlMessage();
                JSON controlMsg = JSON.Parse(msgJSON);
                if (controlMsg != null)
                {
                    bool finished = false;

                    string msgType = controlMsg.GetFieldAsString(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE, string.Empty);
                    if (msgType == _msgType)
                    {
                        msg = controlMsg;
                        finished = true;
                    }
                    else if (msgType == ClientConnectionHelpers.SMARTGLASS_FIELDNAME_MESSAGE_CLOSE)
                    {
                        ushort code = (ushort)controlMsg.GetFieldAsNumber(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_CODE, 0);
                        string reason = controlMsg.GetFieldAsString(ClientConnectionHelpers.SMARTGLASS_FIELDNAME_CLOSE_REASON, string.Empty);

                        closeConnection(code, reason);

                        finished = true;
                    }

                    if (!finished)
                    {
                        Debug.LogError("Unexpected message received (expected: " + _msgType + ", received: " + msgJSON + ")!");
                        closeConnection(CloseReason.ProtocolError);
                    }
                }
                else
                {
                    Debug.LogError("Unexpected message received (expected: " + _msgType + ", received: " + msgJSON + ")!");
                    closeConnection(CloseReason.ProtocolError);
                }
            }

            return msg;
        }
    }
}
