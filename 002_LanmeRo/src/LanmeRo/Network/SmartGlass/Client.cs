/*
 * A per-host SmartGlass client built as a state machine (Closed, Connecting, Open, Closing) that
 * moves only when update is called. Public calls and callbacks from the protocol and connection
 * only set flags in WorkControl and fill WorkData. update then reads those flags in the handler
 * for the current state, changes state and raises OnOpen, OnClose and the message events. After
 * that it updates the protocol and then the connection. A handled close from either side clears
 * all pending work and sets Closed before OnClose fires.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace LanmeRo.Network.SmartGlass
{
    public class Client
    {
        public event EventHandler OnOpen;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<StringMessageEventArgs> OnStringMessage;
        public event EventHandler<BinaryMessageEventArgs> OnBinaryMessage;
        public event EventHandler<ErrorEventArgs> OnError;

        /// <summary>
        /// This is the transport. Its message arrivals only set MsgReceived, and the data is read
        /// later in handleOpenState.
        /// </summary>
        private ClientConnection _conn;
        /// <summary>
        /// The protocol wraps _conn. Its OnConnected and OnClosed callbacks set flags that the next
        /// update acts on.
        /// </summary>
        private ClientConnectionProtocol _protocol;

        //Client state machine
        private enum State
        {
            Connecting,
            Open,
            Closing,
            Closed
        }
        /// <summary>
        /// The state starts as Closed, and only the handlers run from update change it.
        /// </summary>
        State _state = State.Closed;
   
        //Work variables
        //Driven by the main game loop(as opposed to asynchronous callbacks)
        private class WorkControl
        {
            /// <summary>
            /// Each flag is volatile, so a write made in a callback is seen by the next read in
            /// update.
            /// </summary>
            public volatile bool ConnectRequested;
            public volatile bool ConnectedEventReceived;
            public volatile bool SendCmdReceived;
            public volatile bool MsgReceived;
            public volatile bool CloseCmdReceived;
            public volatile bool ClosedEventReceived;

            public void clear()
            {
                // All six flags are reset together, as happens when a close is handled.
                ClosedEventReceived = CloseCmdReceived = SendCmdReceived = MsgReceived =
                ConnectedEventReceived = ConnectRequested = false;
            }
        }
        WorkControl _workControl = new WorkControl();

        /// <summary>
        /// CloseCmd carries both a requested close and the code and reason of a received close
        /// event.
        /// </summary>
        private class CloseCmd
        {
            public ushort Code;
            public string Reason;
        }
        private class WorkData
        {
            /// <summary>
            /// CloseCmd is set by closeAsync and consumed by closeConnection. CloseEventParams is
            /// set by onClosed and consumed by handleCloseEvent.
            /// </summary>
            public CloseCmd CloseCmd;
            public CloseCmd CloseEventParams;
            public Queue<string> SendQueue = new Queue<string>();
            public Queue<byte[]> SendQueueBin = new Queue<byte[]>();
        }
        WorkData _workData = new WorkData();

        public string Host
        {
            // Host is the host string given to the constructor, and ApplicationContext uses it as
            // the pool key.
            get { return _conn.HostIP; }
        }

        public ClientConnection Connection
        {
            get { return _conn; }
        }

        public bool IsOpen
        {
            get { return _state == State.Open; }
        }

        /// <summary>
        /// UsageCount is kept by ApplicationContext's createClient and disposeClient. Client itself
        /// never changes it after the constructor.
        /// </summary>
        public int UsageCount { get; set; }

        public string TitleID
        {
            get { return _conn.TitleID; }
            // ClientConnection stores the value with int.Parse, so a string that is not a decimal
            // integer throws.
            set { _conn.TitleID = value; }
        }

        public Client(string host)
        {
            // The connection is created first because the protocol is built around it.
            _conn = new ClientConnection(host);
            _conn.OnMsgReceived += onMsgReceived;
            _protocol = new ClientConnectionProtocol(_conn);
            _protocol.OnConnected += onConnected;
            _protocol.OnClosed += onClosed;
            UsageCount = 0;
        }

        public void connectAsync()
        {
            Debug.Log("SmartGlass.Client: connectAsync called");
            // A connect is accepted only from Closed with no request pending; otherwise it throws.
            // The request is acted on by handleClosedState at the next update.
            if (_state == State.Closed && _workControl.ConnectRequested == false)
            {
                _workControl.ConnectRequested = true;
            }
            else
            {
                throw new Exception("Unexpected connect command!(state: " + _state + ", " +
                                    "ConnectRequested: " + _workControl.ConnectRequested + ")");
            }
        }

        public void closeAsync(ushort code, string reason)
        {
            Debug.Log("SmartGlass.Client: closeAsync called with code " + code + " and reason " + reason);
            // A close is accepted in Open or Connecting, and only once until update has processed
            // it. In any other state it only logs.
            if ((_state == State.Open || _state == State.Connecting) && _workControl.CloseCmdReceived == false)
            {
                _workData.CloseCmd = new CloseCmd { Code = code, Reason = reason };
                _workControl.CloseCmdReceived = true;
                // For code 1001, update runs right away, so the close is handled in this call. The
                // client moves to Closing and the protocol is asked to close, unless a close event
                // is already pending, in which case that event is handled instead.
                if (code == 1001) update();
            }
            else
            {
                Debug.Log("Unexpected close command! (state: " + _state + ", " +
                                    "CloseCmdReceived: " + _workControl.CloseCmdReceived + ")");
            }
        }

        public void sendAsync(string message)
        {
            // Sends are accepted only in Open. The queued message goes out on a later update.
            if (_state == State.Open)
            {
                _workData.SendQueue.Enqueue(message);
                _workControl.SendCmdReceived = true;
            }
            else
                throw new Exception("Unexpected send command!"); 
        }

        public void sendAsync(byte[] message)
        {
            if (_state == State.Open)
            {
                _workData.SendQueueBin.Enqueue(message);
                _workControl.SendCmdReceived = true;
            }
            else
                throw new Exception("Unexpected send command!"); 
        }

        public void update()
        {
            // The state handlers run before the protocol and connection update. Flags those
            // updates set during this call are therefore handled on the next call.
            switch (_state)
            {
                case State.Closed:
                    handleClosedState();
                    break;
                case State.Connecting:
                    handleConnectingState();
                    break;
                case State.Open:
                    handleOpenState();
                    break;
                case State.Closing:
                    handleClosingState();
                    break;
            }
            _protocol.update();
            _conn.update();
        }

        private void onConnected(System.Object sender, EventArgs e)
        {
            _workControl.ConnectedEventReceived = true;
            Debug.Log("SmartGlass.Client: Connected event received.");
        }

        private void onClosed(System.Object sender, CloseEventArgs e)
        {
            // The code and reason are kept so that handleCloseEvent can build the OnClose
            // arguments.
            _workData.CloseEventParams = new CloseCmd { Code = e.Code, Reason = e.Reason };
            _workControl.ClosedEventReceived = true;
            Debug.Log("SmartGlass.Client: Close event received.");
        }

        private void onMsgReceived(System.Object sender, EventArgs e)
        {
            _workControl.MsgReceived = true;
        }

        private void handleClosedState()
        {
            if (_workControl.ConnectRequested)
            {
                _state = State.Connecting;
                // The state is set to Connecting before the protocol opens, and the request flag
                // is cleared afterwards.
                _protocol.openConnection();
                _workControl.ConnectRequested = false;
                Debug.Log("SmartGlass.Client: Switching to Connecting state.");
            }
        }

        private void handleConnectingState()
        {
            // In each state a received close event takes priority over a pending close command,
            // which takes priority over the connected event.
            if (_workControl.ClosedEventReceived)
            {
                handleCloseEvent();
            }
            else if (_workControl.CloseCmdReceived)
            {
                closeConnection();
            }
            else if (_workControl.ConnectedEventReceived)
            {
                _state = State.Open;
                if(OnOpen!=null) OnOpen(this, new EventArgs());
                _workControl.ConnectedEventReceived = false;
            }
        }

        private void handleOpenState()
        {
            if (_workControl.ClosedEventReceived)
            {
                handleCloseEvent();
            }
            else if (_workControl.CloseCmdReceived)
            {
                closeConnection();
            }
            else
            {
                // At most one string and one binary message are sent per update. The flag stays
                // set while either queue still holds items, so three queued strings take three
                // updates.
                if (_workControl.SendCmdReceived)
                {
                    if (_workData.SendQueue.Count > 0)
                    {
                        string msg = _workData.SendQueue.Dequeue();
                        _conn.sendViaAuxStream(msg);
                    }
                    if (_workData.SendQueueBin.Count > 0)
                    {
                        byte[] msg = _workData.SendQueueBin.Dequeue();
                        _conn.sendViaAuxStream(msg);
                    }
                    _workControl.SendCmdReceived = _workData.SendQueue.Count > 0 || _workData.SendQueueBin.Count>0;
                }

                // Likewise at most one string and one binary message are delivered per update.
                // MsgReceived is recomputed from what the connection still holds.
                if (_workControl.MsgReceived)
                {
                    if (_conn.HasAuxStringData)
                    {
                        string msg = _conn.getNextAuxStringMessage();
                        if(OnStringMessage!=null) OnStringMessage(this, new StringMessageEventArgs(msg));
                    }
                    if (_conn.HasAuxBinaryData)
                    {
                        byte[] msg = _conn.getNextAuxBinaryMessage();
                        if (OnBinaryMessage != null) OnBinaryMessage(this, new BinaryMessageEventArgs(msg));
                    }
                    _workControl.MsgReceived = _conn.HasAuxStringData || _conn.HasAuxBinaryData;
                }
            }
        }

        private void handleClosingState()
        {
            // While Closing, only the close event is awaited, and sends and incoming messages are
            // left alone.
            if (_workControl.ClosedEventReceived)
            {
                handleCloseEvent();
            }
        }

        private void closeConnection()
        {
            _state = State.Closing;
            // The command stored by closeAsync is used here and then cleared along with its flag.
            _protocol.closeConnection(_workData.CloseCmd.Code, _workData.CloseCmd.Reason);
            _workData.CloseCmd = null;
            _workControl.CloseCmdReceived = false;
        }

        private void handleCloseEvent()
        {
            Debug.Log("SmartGlass.Client: handling close event.");
            // The arguments are built before the reset, because the reset nulls CloseEventParams.
            CloseEventArgs args = new CloseEventArgs(_workData.CloseEventParams.Code, _workData.CloseEventParams.Reason);
            resetWorkControlAndWorkData();
            // The state is Closed and the flags are cleared before OnClose fires, so a handler may
            // call connectAsync again.
            _state = State.Closed;
            if(OnClose!=null) OnClose(this, args);
        }

        void resetWorkControlAndWorkData()
        {
            _workData.CloseCmd = null;
            _workData.CloseEventParams = null;
            // Pending sends that were never flushed are dropped.
            _workData.SendQueue.Clear();
            _workData.SendQueueBin.Clear();
            _workControl.clear();
        }
    }
}
