/*
 * Finds consoles on the local network over UDP. Discover binds local port 7000 and sends a fixed
 * ASCII text to BroadcastAddress on port 6000 at once, then every 500 ms, and the 5000 ms timer
 * ends the search through Cancel. Replies arrive on asynchronous receive callbacks and are parsed
 * as JSON into ConsoleServer entries. These are parked in _pendingConsoles under their own lock.
 * Update, called repeatedly by the owner, moves new entries into Consoles and raises
 * OnConsoleDiscovered for them. Once Cancel has run, it raises OnCompleted. Timer and receive
 * callbacks run off the owner's thread, so _udpClientLock guards the socket, the timers and the
 * completion flag.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

using LanmeRo.Models;
using LanmeRo.Localization;

using LightJSON;

using Timer = System.Timers.Timer;

namespace LanmeRo.Network
{
    public class ConsoleDiscoveryAgentCustomJD : ConsoleDiscoveryAgent
    {
        // Where the discovery text goes: the local network's broadcast address, or one machine's address.
        public static IPAddress BroadcastAddress = IPAddress.Broadcast;

        private UdpClient       _udpClient       = null;
		private Timer           _broadcastTimer  = null;
        private Timer           _completedTimer  = null;
        private object          _udpClientLock   = new object();

        /// <summary>
        /// Filled by receive callbacks and drained by Update; no two entries share an IP.
        /// </summary>
        private List<ConsoleServer> _pendingConsoles = new List<ConsoleServer>();
        private object _pendingConsolesLock = new object();

        /// <summary>
        /// Set by Cancel and cleared by Update after it raises OnCompleted, so the event fires once
        /// for each Cancel that closes the socket.
        /// </summary>
        private bool _isCompleted = false;

        public override void Discover()
        {
            UnityEngine.Debug.Log("ConsoleDiscoveryAgentCustomJD: Start searching for console(s)...");
            
            Consoles.Clear();

            lock (_udpClientLock)
            {
                // Call Cancel before calling Discover again: the socket holds port 7000 until
                // Cancel closes it.
                _udpClient = new UdpClient(7000);
                _udpClient.EnableBroadcast = true;

                // Elapsed handlers run on thread-pool threads. With the immediate send below, a
                // search sends about ten broadcasts before the completed timer calls Cancel.
                _broadcastTimer = new Timer(500d);
                _broadcastTimer.Elapsed += new ElapsedEventHandler(OnTimerExpired);
                _broadcastTimer.Enabled = true;

                _completedTimer = new Timer(5000d);
                _completedTimer.Elapsed += new ElapsedEventHandler(OnCompletedTimerExpired);
                _completedTimer.Enabled = true;

                _isCompleted = false;
            }

            StartListeningSession();
            SendBroadcastMessage();
        }

        public override void Cancel()
        {
            if (_udpClient != null)
            {
                lock (_udpClientLock)
                {
                    // The completed timer and the main thread may both have passed the check above.
                    if (_udpClient == null)
                        return;

                    UnityEngine.Debug.Log("ConsoleDiscoveryAgentCustomJD: Stop searching for consoles.");

                    // Unhooking and dropping both timers stops further broadcasts; a tick already
                    // running waits on this lock and then finds _udpClient null.
                    _broadcastTimer.Enabled = false;
                    _broadcastTimer.Elapsed -= new ElapsedEventHandler(OnTimerExpired);
                    _broadcastTimer = null;

                    _completedTimer.Enabled = false;
                    _completedTimer.Elapsed -= new ElapsedEventHandler(OnCompletedTimerExpired);
                    _completedTimer = null;

                    // The pending receive callback then either sees a null _udpClient or throws
                    // inside its try, and in both cases does not call BeginAsyncReceive again.
                    _udpClient.Close();
                    _udpClient = null;

                    _isCompleted = true;
                }
            }
        }

        public override void Update()
        {
            // Count is read without the lock as a quick check. The copy-and-clear runs under the
            // lock, so a reply added in between is either copied now or kept for the next Update.
            if (_pendingConsoles.Count > 0)
            {
                List<ConsoleServer> nextEventConsoles;

                lock (_pendingConsolesLock)
                {
                    nextEventConsoles = new List<ConsoleServer>(_pendingConsoles);
                    _pendingConsoles.Clear();
                }

                // Drops consoles already reported in this search, such as one answering broadcasts
                // in two different Update intervals, so each IP is reported once.
                nextEventConsoles.RemoveAll((console) => ConsoleAlreadyInTheList(console, Consoles));

                if (nextEventConsoles.Count > 0)
                { 
                    Consoles.AddRange(nextEventConsoles);
                    RaiseOnConsoleDiscoveredEvent(new OnConsoleDiscoveredArgs(nextEventConsoles));
                }
            }

            if (_isCompleted)
            {
                RaiseOnCompletedEvent(null);

                lock ( _udpClientLock)
                {
                    _isCompleted = false;
                }
            }
        }

        public override void Dispose()
		{
        }

        //Private
        private void StartListeningSession()
        {
            Consoles.Clear();
            BeginAsyncReceive();
            UnityEngine.Debug.Log("ConsoleDiscoveryAgentCustomJD: Listening broadcast responses...");
        }

        /// <summary>
        /// Starts one asynchronous receive; EndAsyncReceive calls this again after each datagram,
        /// so one receive is pending at a time. Any exception here ends the loop silently.
        /// </summary>
        private void BeginAsyncReceive()
        {
            lock (_udpClientLock)
            {
                if (_udpClient != null)
                {
                    try
                    {
                        _udpClient.BeginReceive(EndAsyncReceive, null);
                    }
                    catch 
                    { }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Empty datagrams are skipped, replies that fail to parse
        /// yield null and are skipped, and a reply from an IP already pending is dropped. Re-arming
        /// comes after handling, and an exception skips it, which ends listening.
        /// </summary>
        private void EndAsyncReceive(IAsyncResult objResult)
        {
            if (_udpClient != null)
            {
                try
                {
                    // EndReceive overwrites this endpoint with the sender's address, which becomes
                    // the console's IP.
                    IPEndPoint objSendersIPEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    byte[] byteMessage = _udpClient.EndReceive(objResult, ref objSendersIPEndPoint);
    
                    if (byteMessage.Length > 0)
                    {
                        ConsoleServer server = convertMessageToConsoleServer(byteMessage, objSendersIPEndPoint);

                        if (server != null)
                        {
                            lock(_pendingConsolesLock)
                            {
                                if (!ConsoleAlreadyInTheList(server, _pendingConsoles))
                                {
                                    _pendingConsoles.Add( server );
                                }
                            }
                        }                       
                    }

                    BeginAsyncReceive();
                }
                catch
                { }
            }
        }

        private void SendBroadcastMessage()
        {
            // Checked outside and again inside the lock, because a timer thread or the owner may
            // run Cancel between the two checks.
            if (_udpClient != null)
            {
                lock (_udpClientLock)
                {
                    if (_udpClient != null)
                    {
                        byte[] message = Encoding.ASCII.GetBytes("phonescoring.jd.example");

                        try
                        {
                            // Send errors are ignored; later timer ticks send again while the
                            // search runs.
                            _udpClient.Send(message, message.Length, new IPEndPoint(BroadcastAddress, 6000));
                        }
                        catch
                        { }
                    }
                }

                UnityEngine.Debug.Log("ConsoleDiscoveryAgentCustomJD: Broadcast Message sent!");
            }
        }

        private void OnTimerExpired(object source, ElapsedEventArgs e)
        {
            SendBroadcastMessage();
        }

        private void OnCompletedTimerExpired(object source, ElapsedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Returns null when the text is not valid JSON, the platform is unknown or a validator
        /// throws; the error is only logged. Example: a reply with platform "PS4" and consoleName
        /// "Box" gives Type PS4 and Name "Box"; without consoleName, Name stays "PS4".
        /// </summary>
        private ConsoleServer convertMessageToConsoleServer(byte[] byteMessage, IPEndPoint objSendersIPEndPoint)
        {
            ConsoleServer newConsole = null;

            string strMessage = Encoding.ASCII.GetString(byteMessage);
            UnityEngine.Debug.Log("Message Received : " + strMessage);

            // Manage the message

            try
            {
                ConsoleServer response = new ConsoleServer();
                // Missing titleId, protocol or platform fields default to empty strings rather
                // than throwing, but the platform name must still match in platformNameToType.
                JSON json = JSON.Parse(strMessage);

                // !!! Platform field is always required
                string platformName = json.GetFieldAsString("platform", string.Empty);
                response.Name     = platformName;
                response.Type     = platformNameToType(platformName);
                response.TitleID  = json.GetFieldAsString("titleId", string.Empty);
                response.Protocol = json.GetFieldAsString("protocol", string.Empty);

                // The json message may contain additional optionnal fields
                if (json.HasField("consoleName"))
                {
                    response.Name = json.GetFieldAsString("consoleName", string.Empty);
                }

                response.IP = objSendersIPEndPoint.Address.ToString();
                validateServerEntry(response);

                newConsole = response;

            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Failed to convert message (error: " + e.Message + ")");
            }

            return newConsole;
        }

        

        /// <summary>
        /// Exact, case-sensitive match against "WiiU", "PS4" or localized string 13924; anything
        /// else throws, and convertMessageToConsoleServer turns that into a null result.
        /// </summary>
        private ConsoleServer.ConsoleType platformNameToType(string platformName)
        {
            if (platformName == "WiiU")
            {
                return ConsoleServer.ConsoleType.WIIU;
            }
            else if (platformName == "PS4")
            {
                return ConsoleServer.ConsoleType.PS4;
            }
            else if (platformName == LocalizationManager.Instance.GetLocalizedString(13924, null))
            {
                return ConsoleServer.ConsoleType.PC;
            }
            else
            {
                throw new Exception("Unknown platform name: " + platformName);
            }
        }

        /// <summary>
        /// Any exception from either validator propagates to convertMessageToConsoleServer, which
        /// then discards the reply.
        /// </summary>
        private void validateServerEntry(ConsoleServer server)
        {
            // Validate titleID against platform type
            TitleIDValidator.ValidateTitleID(server.Type, server.TitleID);

            // Validate protocol
            ProtocolValidator.ValidateProtocol(server.Protocol);
        }
    }
}
