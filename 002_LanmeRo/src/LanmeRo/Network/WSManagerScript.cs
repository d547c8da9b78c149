/*
 * Keeps the phone's single session with a console: Connect picks a transport whose callbacks only
 * enqueue open, message and close events under a lock, and Update drains that queue on the main
 * thread. The handshake runs in order: on open the phone sends Hello, the console's
 * HandshakeContinue is answered with Sync, and its SyncEnd is answered with SyncEnd, which sets
 * Connected. Later messages are routed by their "__class" field to C# events. A Close event raises
 * OnConsoleDisconnected with a stored or default message, resets per-session state and disposes
 * the transport, and Update also disconnects a session left in Connecting for 15 seconds.
 */
using LightJSON;
using System;
using System.Collections.Generic;
using LanmeRo.Misc;
using LanmeRo.Models;
using LanmeRo.Localization;

namespace LanmeRo.Network
{
	public class WSManagerScript : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Moves Disconnected to Connecting in Connect, to Connected on SyncEnd, to Disconnecting
		/// in Disconnect, and back to Disconnected only when the Close event is processed.
		/// </summary>
		public enum ConnectionState
		{
			Disconnected,
			Connecting,
			Connected,
			Disconnecting
		}
		/// <summary>
		/// Snapshot of a transport callback carried to the main thread; message is null for Open,
		/// the received JSON for Message, and a built {code, reason} object for Close.
		/// </summary>
		private struct WSEvent
		{
			public enum EventType
			{
				Open,
				Message,
				Close,
				Error
			}
			public EventType type;
			public LightJSON.JSON message;
		}

		public delegate void ConnectionEventHandler( WSManagerScript manager );
		public event ConnectionEventHandler OnConnectionOpened;
		public delegate void ConsoleConnectionEventHandler( int gameVersion, string titleID, int protocolVersion, string platformName, string consoleName );
		public event ConsoleConnectionEventHandler OnConsoleConnected;
		/// <summary>
		/// hadConnection is true when the handshake finished or when a specific disconnection
		/// message was stored before the close.
		/// </summary>
		public delegate void ConsoleDisconnectionEventHandler( string errorMessage, bool hadConnection );
		public event ConsoleDisconnectionEventHandler OnConsoleDisconnected;
		public delegate void ConsoleConnectionErrorEventHandler( string errorMessage );
		public event ConsoleConnectionErrorEventHandler OnConsoleConnectionError;
        public delegate void PhoneSoundHandler( int soundIndex );
        public event PhoneSoundHandler OnPhoneShouldPlaySound;

        public delegate void TriggerTransitionHandler(string displayText);
		public event TriggerTransitionHandler OnTriggerTransition;

        public delegate void EnableCarouselHandler( bool enabled, bool applyOnPopup );
        public event EnableCarouselHandler OnEnableCarousel;

        public delegate void EnableLobbyStartButtonHandler( bool enabled );
        public event EnableLobbyStartButtonHandler OnEnableLobbyStartButton;

		public delegate void NewPhotoNotificationHandler( KeyValuePair<string, string> photoLocation );
		public event NewPhotoNotificationHandler OnNewPhotoNotification;

		public delegate void PopupEnventHandler(  );
		public event PopupEnventHandler OnPopupShouldDisappear;

		public delegate void ShortcutSetupHandler( bool isEnabled );
		public event ShortcutSetupHandler OnShortcutSetup;

		public delegate void KeyboardOpeningHandler( bool isPassword );
		public event KeyboardOpeningHandler OnOpenPhoneKeyboard;

		public delegate void PhotoToolbarHandler( bool isEnabled );
		public event PhotoToolbarHandler OnShowPhotoToolbar;

        public delegate void UIEventHandler( LightJSON.JSON message );
		public event UIEventHandler OnUIMessageReceived;
		public event UIEventHandler OnSetupMessageReceived;
		public event UIEventHandler OnProfileMessageReceived;

		public delegate void ScoringEventHandler();
        public event ScoringEventHandler OnShouldStartAccelerometer;
        public event ScoringEventHandler OnShouldStopAccelerometer;

        public static WSManagerScript	Instance { get; private set; }

		/// <summary>
		/// Seconds, compared against Time.deltaTime summed across frames spent in Connecting.
		/// </summary>
		private const float				_connectionTimeout = 15;
		private const int				_sendingLatency = 40;
		MsgConnection _connection;
		private float					_connectionTimer = 0;
		private string					_disconnectionMessage;
		/// <summary>
		/// Assigned by the console in HandshakeContinue and echoed in both Sync messages; stays 0
		/// until then.
		/// </summary>
		private int						_phoneID = 0;
		private int						_gameVersion = 0;
		private int						_protocolVersion = 0;
		/// <summary>
		/// Read only when Hello is built, so it must be set before the Open event is processed to
		/// reach the console.
		/// </summary>
		private float					_avgAccelerometerFrequency = 0;
		private string					_jmcsToken = null;
        private bool					_hadConnection = false;

        private string                  _platformName = System.String.Empty;
        private string                  _consoleName = System.String.Empty;
        private string                  _titleID = System.String.Empty;

        public ConsoleServer			console { get; private set; }
		public ConnectionState			connectionState { get; private set; }
		/// <summary>
		/// Filled by transport callbacks and drained by Update; every enqueue and dequeue takes its
		/// lock.
		/// </summary>
		Queue<WSEvent>					_wsEvents = new Queue<WSEvent>();

        public WSManagerScript()
        {
            // Connect asserts Disconnected, so this starting value lets the first Connect go
            // through.
            connectionState = ConnectionState.Disconnected;
        }

        // On quit, close the connection with the console
        void OnApplicationQuit()
        {
            // Disconnect asserts the state is not Disconnected, hence the guard.
            if ( connectionState != ConnectionState.Disconnected )
            {
                Disconnect();
            }
        }

        void Awake()
		{
			// A second instance trips the assertion, which logs and pauses the editor but does not
			// stop the reassignment below.
			Assert( Instance == null );
			Instance = this;
			DontDestroyOnLoad( gameObject );
		}

        public void	UpdateAccelerometerFrequency( float frequency )
        {
            _avgAccelerometerFrequency = frequency;
        }

        void Update()
		{
			// Update the connection
			if (_connection != null)
				_connection.Update();

			// Process events
			while (_wsEvents.Count > 0) {
				WSEvent wsEvent;
				lock (_wsEvents) {
					wsEvent = _wsEvents.Dequeue();
				}
				switch (wsEvent.type) {
				case WSEvent.EventType.Open:
					UnityEngine.Debug.Log ("Connection opened");
					// Hello goes out before OnConnectionOpened subscribers run, so anything they
					// send follows it.
					SendHello ();
					ConnectionOpened ();
					break;
				case WSEvent.EventType.Message:
					// Messages are ignored only once the state is Disconnected; during
					// Disconnecting they are still dispatched.
					if (connectionState != ConnectionState.Disconnected) {
						var messageContainer = wsEvent.message;
						string messageClass = messageContainer.GetFieldAsString ("__class", string.Empty);
						switch (messageClass) {
						case "JD_PhoneDataCmdHandshakeContinue":
							_protocolVersion = (int)messageContainer.GetFieldAsNumber ("protocolVersion", 0);
							// A version above 3, say 4, stores localized string 12649 and starts
							// the close; the message is shown when the Close event arrives.
							if (_protocolVersion > 3)
                            {
								_disconnectionMessage = LocalizationManager.Instance.GetLocalizedString (12649);
								Disconnect ();
							} else {
								// A jdVersion of "jd2017" becomes "2017" and then 2017; a missing
								// field gives an empty string, and int.Parse then throws
								// FormatException.
								_gameVersion = int.Parse (messageContainer.GetFieldAsString ("jdVersion", string.Empty).Replace ("jd", string.Empty));
                                _titleID = messageContainer.GetFieldAsString( "titleID", string.Empty );
								_phoneID = (int)messageContainer.GetFieldAsNumber ("phoneID", 0);
                                _platformName = messageContainer.GetFieldAsString( "platformName", string.Empty );
                                _consoleName = messageContainer.GetFieldAsString( "consoleName", string.Empty );

								SendSync ();
							}
                            break;

						case "JD_PhoneDataCmdSyncEnd":
							// A close already asked for stays pending.
							if (connectionState == ConnectionState.Disconnecting)
								break;
							// The reply carries the phoneID from HandshakeContinue; if SyncEnd
							// came without it, 0 and the empty defaults are sent and reported.
							SendEndSync ();
							connectionState = ConnectionState.Connected;
							UnityEngine.MonoBehaviour.print ("phone isConnected!");
							// Makes a later close report hadConnection true even with no error
							// message.
							_hadConnection = true;
							ConsoleConnected (_gameVersion, _titleID, _protocolVersion, _platformName, _consoleName);
							break;

						case "JD_EnableAccelValuesSending_ConsoleCommandData":
                            if( OnShouldStartAccelerometer != null )
                            {
                                UnityEngine.MonoBehaviour.print( "Should Enable accelerometer!" );
                                OnShouldStartAccelerometer();
                            }
							break;

						case "JD_DisableAccelValuesSending_ConsoleCommandData":
							if (OnShouldStopAccelerometer != null) {
								UnityEngine.MonoBehaviour.print ("Should Disable accelerometer!");
								OnShouldStopAccelerometer ();
							}
							break;

                        case "JD_PhoneUiSetupData":
                            UIMessageReceived( messageContainer );
                            break;

                        case "InputSetup_ConsoleCommandData":
                            SetupMessageReceived( messageContainer );
                            break;

                        case "JD_ProfilePhoneUiData":
                            ProfileSetupMessageReceived( messageContainer );
                            break;

			            case "JD_PlaySound_ConsoleCommandData":
				            if ( OnPhoneShouldPlaySound != null )
                            {
						        OnPhoneShouldPlaySound( (int)messageContainer.GetFieldAsNumber( "soundIndex", 0 ) );
					        }
					        break;

						case "JD_TriggerTransition_ConsoleCommandData":
							if ( OnTriggerTransition != null )
                            {
								OnTriggerTransition( messageContainer.GetFieldAsString( "displayText", string.Empty ) );
							}
							break;

                        case "EnableCarousel_ConsoleCommandData":
                            if( OnEnableCarousel != null )
                            {
                                OnEnableCarousel( messageContainer.GetFieldAsBool( "isEnabled", false ),
                                                  messageContainer.GetFieldAsBool( "applyOnPopup", false ) );
                            }
                            break;

                        case "JD_EnableLobbyStartbutton_ConsoleCommandData":
                            if ( OnEnableLobbyStartButton != null )
                            {
                                OnEnableLobbyStartButton( messageContainer.GetFieldAsBool( "isEnabled", false ) );
                            }
                            break;

						case "JD_NewPhoto_ConsoleCommandData":
							// Each child of "locations" raises a separate notification with its
							// key and its value read as a string.
							var photoLocations = messageContainer.GetFieldAsObject("locations");
							if ( OnNewPhotoNotification != null )
                            {
								foreach( KeyValuePair<string, LightJSON.JSON> kvp in photoLocations.Children )
								{
									OnNewPhotoNotification(new KeyValuePair<string, string>(kvp.Key, kvp.Value.AsString()));
								}
							}
							break;

						case "JD_ClosePopup_ConsoleCommandData":
							if( OnPopupShouldDisappear != null )
                            {
								OnPopupShouldDisappear();
							}
							break;

						case "ShortcutSetup_ConsoleCommandData":
							if( OnShortcutSetup != null )
                            {
								OnShortcutSetup( messageContainer.GetFieldAsBool("isEnabled", false) );
							}
							break;

						case "JD_OpenPhoneKeyboard_ConsoleCommandData":
							bool isPassword = messageContainer.GetFieldAsBool( "isPassword", false );
							if( OnOpenPhoneKeyboard != null )
                            {
								OnOpenPhoneKeyboard( isPassword );
							}
							break;
	                    // The stored localized string 11910 becomes the text reported when the
	                    // resulting close is processed.
	                    case "JD2015_NotPhoneScoring":
		                    _disconnectionMessage = LocalizationManager.Instance.GetLocalizedString(11910);
		                    Disconnect ();
		                    break;
						case "EnablePhoto_ConsoleCommandData":
							bool showPhotoToolbar = messageContainer.GetFieldAsBool( "isEnabled", false );
							if( OnShowPhotoToolbar != null )
							{
								OnShowPhotoToolbar( showPhotoToolbar );
							}
							break;
					}
				}
				break;
			case WSEvent.EventType.Error:
				break;
			case WSEvent.EventType.Close:
				UnityEngine.Debug.Log ("Connection closed");
				var jsonObject = wsEvent.message;
				// Close code 4004 replaces any stored message with localized string 12745 and
				// records its English text to Statistics.
				if ((int)jsonObject.GetFieldAsNumber ("code", 0) == 4004) {
					_disconnectionMessage = LocalizationManager.Instance.GetLocalizedString (12745);
					Statistics.ErrorEvent (LocalizationManager.Instance.GetEnglishLocalizedString (12745));
				}
						
				// A stored message counts as a prior connection, so a handshake rejected for its
				// protocol version reports hadConnection true.
				_hadConnection = (_hadConnection || _disconnectionMessage != null);
				// Only a specific message is sent to Statistics here; the default 12635 is shown
				// but not recorded.
				if (_disconnectionMessage == null) {
					_disconnectionMessage = LocalizationManager.Instance.GetLocalizedString (12635);
				} else {
					Statistics.ErrorEvent (_disconnectionMessage);
				}
				ConsoleDisconnected (_disconnectionMessage, _hadConnection);
				// Cleared before the next Connect so stale text cannot leak into a later session's
				// close.
				_disconnectionMessage = null;
				_hadConnection = false;
						
				connectionState = ConnectionState.Disconnected;

				// After this, Send trips its assertion until Connect creates a new transport.
				_connection.Dispose ();
				_connection = null;

				break;
			}
				}

			// Disconnect moves the state to Disconnecting, so the timer resets on the next frame
			// instead of calling Disconnect again.
			if (connectionState == ConnectionState.Connecting) {
				_connectionTimer += UnityEngine.Time.deltaTime;
				if (_connectionTimeout <= _connectionTimer) {
					Disconnect ();
				}
			} else {
				_connectionTimer = 0;
			}
		}

		/// <summary>
		/// Stores the console and token, asserts the state is Disconnected, then picks a transport
		/// in priority order: a title whose known version is 2015 gets the JD2015 transport
		/// whatever the console type, then PC gets SG, and any other type gets a WebSocket to port
		/// 8080.
		/// </summary>
		public void Connect( ConsoleServer consoleServer, string jmcsToken = null )
		{
			console = consoleServer;
			_jmcsToken = jmcsToken;
			Assert ( connectionState == ConnectionState.Disconnected );
			connectionState = ConnectionState.Connecting;
			if ( TitleIDValidator.IsJD2015TitleID( console.Type, console.TitleID ) )
            {
				_connection = new JD2015MsgConnection ( console.IP, console.TitleID, console.Type );
            }
            else if ( console.Type == ConsoleServer.ConsoleType.PC )
            {
                _connection = new SGMsgConnection( console.IP );
            }
            else
            {
                var url = "ws://" + console.IP + ":8080/smartphone";
                UnityEngine.MonoBehaviour.print( "WebSocket connection to : " + url );
                _connection = new WSMsgConnection( url, new string[]{ ProtocolValidator.WS_PROTOCOL_FULL } );
            }

			// Handlers only queue events, because the transport may call them off the main thread
			// while game logic must run on it.
			_connection.OnOpen += (object sender, EventArgs e) => {
				// This handler is not thread safe and has to run on the main thread
				WSEvent wsEvent;
				wsEvent.type = WSEvent.EventType.Open;
				wsEvent.message = null;
				lock (_wsEvents) {
					_wsEvents.Enqueue(wsEvent);
				}
				return;
			};

			_connection.OnMessage += (object sender, JSONMessageEventArgs e) => {
				WSEvent wsEvent;
				wsEvent.type = WSEvent.EventType.Message;
				wsEvent.message = e.Data;
				lock (_wsEvents) {
					_wsEvents.Enqueue(wsEvent);
				}
				return;
			};
			// Errors are dropped here and queue nothing.
			_connection.OnError += (object sender, ErrorEventArgs e) => {
				return;
			};

			// The close is reshaped into JSON so Update reads code and reason the same way it
			// reads message fields.
			_connection.OnClose += (object sender, CloseEventArgs e) => {
				JSON closeInfo = new JSON(JSON.ValueType.OBJECT);
				closeInfo.SetField("code", e.Code);
				closeInfo.SetField("reason", e.Reason);
				WSEvent wsEvent;
				wsEvent.type = WSEvent.EventType.Close;
				wsEvent.message = closeInfo;
				lock (_wsEvents) {
					_wsEvents.Enqueue(wsEvent);
				}
				return;
			};

			// Started only after all handlers are attached, so no early event is lost.
			_connection.ConnectAsync ();
		}

		public void Disconnect()
		{
			// Only requests the close; the Close event later handled in Update finishes the
			// teardown and raises OnConsoleDisconnected.
			Assert ( connectionState != ConnectionState.Disconnected );
			connectionState = ConnectionState.Disconnecting;
			UnityEngine.Debug.Log ("WSManagerScript Disconnect");
			_connection.CloseAsync ( 1001, "CLOSE_GOING_AWAY" ); //CLOSE_GOING_AWAY = idle timeout or navigating away from page
			// Cleared so a later Connect without a token sends an empty jmcsToken.
			_jmcsToken = null;
		}

		public void Send(JSON jsonObject)
		{
			// Only checks that a transport exists, not the state, so messages can be sent during
			// the handshake.
			Assert( _connection != null );
			_connection.SendAsync ( jsonObject );
		}

		private void SendHello()
		{
			// Sends accelerometer frequency, latency and range plus the token, with an empty
			// string when no token was given.
			var hello = new JSON(new Dictionary<string, JSON>
				{
					{"root", new Dictionary<string, JSON>
						{
							{"__class", "JD_PhoneDataCmdHandshakeHello"},
							{"clientVersion", "0.1"},
							{"accelAcquisitionFreqHz", _avgAccelerometerFrequency},
							{"accelAcquisitionLatency", _sendingLatency},
							{"accelMaxRange", AccelerometerScript.accelMaxRange},
							{"jmcsToken", _jmcsToken != null ? _jmcsToken : string.Empty },
						}
					}
				});
			Send (hello);
		}

        void SendEndSync()
		{
			SendSync (true);
		}

		void SendSync(bool endSync = false)
		{
			// One builder serves both steps: Sync answers HandshakeContinue and SyncEnd answers
			// the console's SyncEnd.
			string messageClass = endSync ? "JD_PhoneDataCmdSyncEnd" : "JD_PhoneDataCmdSync";
			var syncMessage = new JSON
				(new Dictionary<string, JSON>
					{
						{ "root", new Dictionary<string, JSON>
							{
								{ "__class", messageClass },
								{ "phoneID", _phoneID }
							}
						}
					}
				);
			Send (syncMessage);
		}

		#region Events

		public void ConnectionOpened()
		{
			if ( OnConnectionOpened != null )
            {
				OnConnectionOpened ( this );
			}
		}

		public void ConsoleConnected(int gameVersion, string titleID, int protocolVersion, string platformName, string consoleName )
		{
			if ( OnConsoleConnected != null )
            {
				OnConsoleConnected ( gameVersion, titleID, protocolVersion, platformName, consoleName );
			}
		}

		public void ConsoleDisconnected(string errorMessage, bool hadConnection)
		{
			if ( OnConsoleDisconnected != null )
            {
				OnConsoleDisconnected ( errorMessage, hadConnection );
			}
		}

		public void ConsoleConnectionError(string errorMessage)
		{
			if ( OnConsoleConnectionError != null )
            {
				OnConsoleConnectionError ( errorMessage );
			}
		}

        public void UIMessageReceived( LightJSON.JSON message )
        {
            if (OnUIMessageReceived != null)
            {
                OnUIMessageReceived( message );
            }
        }

        public void SetupMessageReceived( LightJSON.JSON message )
        {
            if ( OnSetupMessageReceived != null )
            {
                OnSetupMessageReceived( message );
            }
        }

        public void ProfileSetupMessageReceived( LightJSON.JSON message )
        {
            // The class is checked again because this method is public and may get other messages.
            if( message.GetFieldAsString( "__class", string.Empty ) == "JD_ProfilePhoneUiData" )
            {
                // A missing name or image field writes an empty string over the value stored
                // earlier.
                UnityEngine.PlayerPrefs.SetString( "name", message.GetFieldAsString( "name", string.Empty ) );
                LightJSON.JSON color = message.GetField( "color" );
                // Colour is stored only from an array of four or more numbers, read as red, green,
                // blue, alpha; [1, 0.5, 0, 1] stores red 1, green 0.5, blue 0, alpha 1.
                if( color != null && color.IsArray && color.Elements.Count >= 4 )
                {
                    UnityEngine.PlayerPrefs.SetFloat( "red", (float)color[0].AsNumber() );
                    UnityEngine.PlayerPrefs.SetFloat( "green", (float)color[1].AsNumber() );
                    UnityEngine.PlayerPrefs.SetFloat( "blue", (float)color[2].AsNumber() );
                    UnityEngine.PlayerPrefs.SetFloat( "alpha", (float)color[3].AsNumber() );
                }
                UnityEngine.PlayerPrefs.SetString( "avatarUrl", message.GetFieldAsString( "image", string.Empty ) );

            }
            // Subscribers are notified for any message, even one whose class did not match above.
            if( OnProfileMessageReceived != null )
            {
                OnProfileMessageReceived( message );
            }
        }
        #endregion

		/// <summary>
		/// Logs an error and pauses the editor but does not throw, so the caller goes on running
		/// after a failed check.
		/// </summary>
		public static void Assert( bool condition )
		{
			if ( !condition ) {
				UnityEngine.Debug.LogError ( "Assertion failed!" );
				UnityEngine.Debug.Break();
			}
		}
	}
}
