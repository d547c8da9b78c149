/*
 * Bridges a phone controller, which sends JSON objects identified by root.__class, to a JD2015
 * console client that works with PhoneMessage objects. SendAsync checks outgoing JSON against each
 * known class. Handshake messages are answered locally through OnMessage. Start, coach-change and
 * accelerometer messages are converted into PhoneMessage_DanceNow, PhoneMessage_Lobby and
 * PhoneMessage_Scoring and sent to the client. Game-state and scoring events from the client
 * become UI, sound, profile and accelerometer on/off JSON raised through OnMessage, but only once
 * the phone has sent the sync-end message; the last seen game state, player ID and star count are
 * kept so messages go out only on changes.
 */
using System;
using System.Collections.Generic;
using LightJSON;
using LanmeRo.Localization;

namespace LanmeRo.Network.JD2015
{
	public class LegacyMessageTranslator
	{

		#region Events

		/// <summary>
		/// Raised for every JSON message meant for the phone: handshake replies, UI pages, sounds,
		/// profiles and accelerometer commands. With no subscriber, none of these are produced.
		/// </summary>
		public event EventHandler<JSONMessageEventArgs> OnMessage;

		#endregion

		#region Constructors

		public LegacyMessageTranslator( Client client )
		{
			this._client = client;
			// Client events can arrive from this point on, but both handlers drop them until
			// _connected is set by the handshake.
			this._client.OnGameStateMessage += HandleOnGameStateReceive;
			this._client.OnScoringMessage += HandleOnScoringReceive;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Each recognizer below runs independently rather than as an else-if chain. Because each
		/// one compares root.__class with a different string, at most one branch acts for any
		/// message.
		/// </summary>
		public void SendAsync( JSON message )
		{
			// Handshake Hello!
			if( IsHandshakeHelloMessage( message ) )
			{
				ReturnHandshakeContinue();
			}

			int phoneId = 0;
			if( IsHandshakeSync( message, out phoneId ) )
			{
				ReturnHandshakeSyncMessages( phoneId );
			}

			// Handshake sync
			if( IsHandshakeSyncEnd( message ) )
			{
				// Only after the phone reports the end of sync do the game-state and scoring
				// handlers start emitting messages.
				this._connected = true;
			}

			if( IsStartGameCommand( message ) )
			{
				// This command is the one embedded in the lobby start button by BuildStartButton.
				_client.SendAsync( new PhoneMessage_DanceNow() );
			}

			int coachId = -1;
			if( IsChangeCoachCommand( message, out coachId ) )
			{
				// coachId comes from the command string built into each lobby coach item, so it is
				// the zero-based index assigned in BuildLobbySetup.
				PhoneMessage_Lobby msg = new PhoneMessage_Lobby();
				msg.Coach = coachId;
				_client.SendAsync( msg );
			}

			JSON accelData = null;
			if ( IsScoringData( message, out accelData ) )
			{
				PhoneMessage_Scoring msg = new PhoneMessage_Scoring();

				// accelData is expected to be an array of [x, y, z] number arrays. Each sample is
				// rescaled and sent as its own scoring message, and the same message object is
				// reused across the loop.
				foreach( JSON data in accelData.Elements )
				{
					// Components are narrowed from double to float and treated as multiples of g
					// by ProcessAccelerometerEvent.
					UnityEngine.Vector3 rawSample = new UnityEngine.Vector3( (float)data[0].NumberValue, (float)data[1].NumberValue, (float)data[2].NumberValue );
					UnityEngine.Vector3 modifiedSample = ProcessAccelerometerEvent( rawSample );

					msg.X = modifiedSample.x;
					msg.Y = modifiedSample.y;
					msg.Z = modifiedSample.z;
					_client.SendAsync( msg );
				}
			}
		}

		#endregion

		#region Event Handlers
		/// <summary>
		/// Order matters here: the transition and the new page go out before accelerometer enable
		/// or disable. _currentGameState is updated last, so the leave-Game check still sees the
		/// previous state.
		/// </summary>
		private void HandleOnGameStateReceive( object sender, GameStateDataMessageEventArgs args )
		{
			if( OnMessage == null || !this._connected ) return;

			GameStateData data = args.Data;

			/* Global / Common Messages */
			if ( this._currentGameState != data._gameState )
			{
				// Every state change begins with a transition command carrying empty text.
				OnMessage( this, new JSONMessageEventArgs( BuildTriggerTransition( string.Empty ) ) );

				JSON uiMessage = null;
				// Precondition: data._currentPlayerID must be a valid index into _playerInfo; it
				// is read here and again below.
				int currentCoach = data._playerInfo[ data._currentPlayerID ]._coachId;
				switch ( data._gameState )
				{
					case GameStateData.eGameState.Lobby:
						{
							uiMessage = BuildLobbyUIPage( data._mapName, data._maxCoaches );
							break;
						}
					case GameStateData.eGameState.Game:
						{
							uiMessage = BuildInGameUIPage( data._mapName, currentCoach );
							break;
						}
					case GameStateData.eGameState.NotPhoneScoring:
						{
							uiMessage = BuildNotPhoneScoring();
							break;
						}
					default:
						{
							// Any state other than Lobby, Game and NotPhoneScoring shows the
							// disabled waiting page with a localized text.
							uiMessage = BuildWaitingUIPage( LocalizationManager.Instance.GetLocalizedString( 12360 ) );
							break;
						}
				}

				OnMessage( this, new JSONMessageEventArgs( uiMessage ) );

				if( data._gameState == GameStateData.eGameState.Game )
				{
					OnMessage( this, new JSONMessageEventArgs( BuildEnableAccelValuesSendingMessage() ) );
				}

				// Reset stars data
				if( data._gameState == GameStateData.eGameState.Game )
				{
					// Syncing the star count on entering Game stops stars already earned from
					// replaying sounds; only later increases play one.
					_currentStars = data._playerInfo[ data._currentPlayerID ]._stars;
				}

				// Reset accel values
				if( this._currentGameState == GameStateData.eGameState.Game )
				{
					// Since the state differs, a previous state of Game means the game was just
					// left, so accelerometer sending is switched off. Entering Game was handled
					// above.
					OnMessage( this, new JSONMessageEventArgs( BuildDisableAccelValuesSendingMessage() ) );
				}

				this._currentGameState = data._gameState;
			}

			// _currentPlayerID starts at -1, so the first accepted state message always sends a
			// profile, for example player 0 with PLAYER_COLORS[0].
			if( this._currentPlayerID != data._currentPlayerID )
			{
				this._currentPlayerID = data._currentPlayerID;

				GameStateData.PlayerData playerData = data._playerInfo[ this._currentPlayerID ];

				JSON profileMessage = BuildProfileMessage( playerData._name, this._currentPlayerID );
				OnMessage( this, new JSONMessageEventArgs( profileMessage ) );
			}

			/* -- Specific Messages -- */
			// Stars SFX
			int stars = data._playerInfo[ data._currentPlayerID ]._stars;
			// Example: entering Game with 2 stars sets _currentStars to 2. A later message with 3
			// stars sends sound index 3, while another message with 3 sends nothing.
			if( this._currentGameState == GameStateData.eGameState.Game &&
				stars > this._currentStars )
			{
				this._currentStars = stars;

				JSON playSound = BuildPlaySoundMessage( this._currentStars );
				OnMessage( this, new JSONMessageEventArgs( playSound ) );
			}

			// forceQuit MII Code
			if( this._currentGameState == GameStateData.eGameState.Game && data._playerInfo[ _currentPlayerID ]._coachSlotId == -1 ) 
			{
				// While in Game, if the current player's coach slot is -1, the socket is closed
				// with the normal close code.
				this._client.CloseAsync( (ushort)WebSocketSharp.CloseStatusCode.Normal, "Going Away" );
			}
		}

		private void HandleOnScoringReceive( object sender, ScoringDataMessageEventArgs args )
		{
			if( OnMessage == null || !this._connected ) return;

			ScoringData data = args.Data;

			if( data._goldMove && data._rating > 0 )
			{
				// Any gold move with a positive rating plays sound index 7, independent of the
				// star sounds sent by the state handler.
				JSON playSound = BuildPlaySoundMessage( 7 );
				OnMessage( this, new JSONMessageEventArgs( playSound ) );
			}
		}
		#endregion

		#region Helper Methods

		#region Recognize Messages
		/// <summary>
		/// Each Is* recognizer reads root.__class and treats a missing root or missing class as no
		/// match.
		/// </summary>
		private bool IsHandshakeHelloMessage( JSON message )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_PhoneDataCmdHandshakeHello" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsHandshakeSync( JSON message, out int phoneId )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_PhoneDataCmdSync" )
			{
				// phoneID defaults to 0 when absent and is truncated to int.
				phoneId = (int)rootObject.GetFieldAsNumber( "phoneID", 0 );
				return true;
			}
			else
			{
				phoneId = 0;
				return false;
			}
		}

		private bool IsHandshakeSyncEnd( JSON message )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_PhoneDataCmdSyncEnd" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsStartGameCommand( JSON message )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_StartGame_PhoneCommandData" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsChangeCoachCommand( JSON message, out int coachId )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_ChangeCoach_PhoneCommandData" )
			{
				// coachId defaults to 0 when absent and is truncated to int.
				coachId = (int)rootObject.GetFieldAsNumber( "coachId", 0 );
				return true;
			}
			else
			{
				coachId = 0;
				return false;
			}
		}

		private bool IsPauseGameCommand( JSON message )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_Pause_PhoneCommandData" )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsScoringData( JSON message, out JSON accelData )
		{
			JSON rootObject = message.GetField( "root" );
			if( rootObject != null &&
				rootObject.GetFieldAsString( "__class", string.Empty ) == "JD_PhoneScoringData" )
			{
				accelData = rootObject.GetField( "accelData" );
				return true;
			}
			else
			{
				accelData = null;
				return false;
			}
		}
		#endregion

		#region Messages Handshake
		private void ReturnHandshakeContinue()
		{
			JSON handshakeContinueReply = new JSON( JSON.ValueType.OBJECT );
			handshakeContinueReply.SetField( "__class", "JD_PhoneDataCmdHandshakeContinue" );
			handshakeContinueReply.SetField( "jdVersion", "jd2015" );
			// Post-increment means the reply carries the current value before it grows, so the
			// first hello receives 0 and the next receives 1.
			handshakeContinueReply.SetField( "phoneID", this._phoneID++ ); // On this legacy protocol, the phone ID grows every time a user reconnects

			if( OnMessage != null )
			{
				OnMessage( this, new JSONMessageEventArgs( handshakeContinueReply ) );
			}
		}

		/// <summary>
		/// Answers a sync request with both start and end at once, echoing the phone's own ID
		/// rather than _phoneID.
		/// </summary>
		private void ReturnHandshakeSyncMessages( int phoneId )
		{
			JSON handshakeSyncStartReply = new JSON( JSON.ValueType.OBJECT );
			handshakeSyncStartReply.SetField( "__class", "JD_PhoneDataCmdSyncStart" );
			handshakeSyncStartReply.SetField( "phoneID", phoneId );

			JSON handshakeSyncEndReply = new JSON( JSON.ValueType.OBJECT );
			handshakeSyncEndReply.SetField( "__class", "JD_PhoneDataCmdSyncEnd" );
			handshakeSyncEndReply.SetField( "phoneID", phoneId );

			if( OnMessage != null )
			{
				OnMessage( this, new JSONMessageEventArgs( handshakeSyncStartReply ) );
				OnMessage( this, new JSONMessageEventArgs( handshakeSyncEndReply ) );
			}
		}
		#endregion

		#region Messages UI Setup
		/// <summary>
		/// Input is disabled (isEnabled 0), so the phone is left with only the disabled screen
		/// showing waitingMessage.
		/// </summary>
		private JSON BuildWaitingUIPage( string waitingMessage )
		{
			JSON uiSetup = new JSON( JSON.ValueType.OBJECT );
			uiSetup.SetField( "__class", "JD_PhoneUiSetupData" );
			uiSetup.SetField( "isPopup", 0 );

			JSON inputSetup = BuildInputSetup( 0, 0, 0, 0, 0 );
			JSON disabledSetup = BuildDisabledSetup( waitingMessage );

			uiSetup.SetField( "inputSetup", inputSetup );
			uiSetup.SetField( "disabledSetup", disabledSetup );

			return uiSetup;
		}

		/// <summary>
		/// Input is enabled here, so disabledSetup is not expected to appear. setupData carries the
		/// lobby, with one selectable item per coach.
		/// </summary>
		private JSON BuildLobbyUIPage( string mapName, int coachCount )
		{
			JSON uiSetup = new JSON( JSON.ValueType.OBJECT );
			uiSetup.SetField( "__class", "JD_PhoneUiSetupData" );
			uiSetup.SetField( "isPopup", 0 );

			JSON inputSetup = BuildInputSetup( 1, 0, 0, 0, 0 );
			uiSetup.SetField( "inputSetup", inputSetup );

			JSON disabledSetup = BuildDisabledSetup( "[BUG] You should never see this screen :)" );
			uiSetup.SetField( "disabledSetup", disabledSetup );

			JSON uiData = new JSON( JSON.ValueType.OBJECT );
			uiData.SetField( "__class", "JD_PhoneUiData" );

			JSON lobbySetup = BuildLobbySetup( mapName, coachCount );
			uiData.SetField( "lobbySetup", lobbySetup );
			uiSetup.SetField( "setupData", uiData );

			return uiSetup;
		}

		/// <summary>
		/// Same layout as the lobby page, but setupData carries gameplaySetup with the current
		/// coach's image.
		/// </summary>
		private JSON BuildInGameUIPage( string mapName, int coachId )
		{
			JSON uiSetup = new JSON( JSON.ValueType.OBJECT );
			uiSetup.SetField( "__class", "JD_PhoneUiSetupData" );
			uiSetup.SetField( "isPopup", 0 );

			JSON inputSetup = BuildInputSetup( 1, 0, 0, 0, 0 );
			uiSetup.SetField( "inputSetup", inputSetup );

			JSON disabledSetup = BuildDisabledSetup( "[BUG] You should never see this screen :)" );
			uiSetup.SetField( "disabledSetup", disabledSetup );

			JSON uiData = new JSON( JSON.ValueType.OBJECT );
			uiData.SetField( "__class", "JD_PhoneUiData" );

			JSON gameplaySetup = BuildGameplaySetup( mapName, coachId );
			uiData.SetField( "gameplaySetup", gameplaySetup );
			uiSetup.SetField( "setupData", uiData );

			return uiSetup;
		}
		#endregion

		#region Platform Specific

		private JSON BuildGameplaySetup( string mapName, int coachId )
		{
			JSON gameplaySetup = new JSON( JSON.ValueType.OBJECT );
			gameplaySetup.SetField( "__class", "JD_PhoneUiGameplay" );
			
			gameplaySetup.SetField( "coachImage", BuildCoachURL( mapName, coachId ) );
			gameplaySetup.SetField( "text", "LOC LOC Keep dancing!" );

			return gameplaySetup;
		}


		private JSON BuildPauseSlider()
		{
			JSON pauseSlider = new JSON( JSON.ValueType.OBJECT );
			pauseSlider.SetField( "__class", "Phone_ItemSlider" );
			pauseSlider.SetField( "title", "LOC LOC Slide to pause" );
			pauseSlider.SetField( "image", string.Empty );
			pauseSlider.SetField( "isEnabled", 1 );

			JSON actionList = new JSON( JSON.ValueType.ARRAY );
			actionList.Elements.Add( BuildAction( "[TODO LOC] Slide to pause", "{\"root\":{\"__class\":\"JD_Pause_PhoneCommandData\"}}" ) );
			pauseSlider.SetField( "actions", actionList );
			return pauseSlider;
		}

		#endregion

		#region JSON Tokens
		/// <summary>
		/// Flags are written as 0/1 numbers; every caller in this class passes zeros for the
		/// carousel position.
		/// </summary>
		private JSON BuildInputSetup( int isEnabled, int applyOnPopup, int carouselRow, int carouselItem, int carouselAction)
		{
			JSON inputSetup = new JSON( JSON.ValueType.OBJECT );
			inputSetup.SetField( "__class", "InputSetup_ConsoleCommandData" );
			inputSetup.SetField( "isEnabled", isEnabled );
			inputSetup.SetField( "applyOnPopup", applyOnPopup );

			JSON carouselPos = new JSON( JSON.ValueType.OBJECT );
			carouselPos.SetField( "__class", "CarouselPosSetup" );
			carouselPos.SetField( "rowIndex", carouselRow );
			carouselPos.SetField( "itemIndex", carouselItem );
			carouselPos.SetField( "actionIndex", carouselAction );
			inputSetup.SetField( "carouselPosSetup", carouselPos );

			return inputSetup;
		}

		private JSON BuildDisabledSetup( string waitingMessage )
		{
			JSON disabledSetup = new JSON( JSON.ValueType.OBJECT );
			disabledSetup.SetField( "__class", "JD_DisabledScreenPhoneUiData" );
			disabledSetup.SetField( "displayText", waitingMessage );
			return disabledSetup;
		}

		private JSON BuildProfileMessage( string playerName, int playerId  )
		{
			JSON profileUI = new JSON( JSON.ValueType.OBJECT );
			profileUI.SetField( "__class", "JD_ProfilePhoneUiData" );
			profileUI.SetField( "name", playerName );
			profileUI.SetField( "color", BuildColorArray( PLAYER_COLORS[ playerId ] ) );
			profileUI.SetField( "image", "local://JD2015/Avatars/player_" + playerId );
			profileUI.SetField( "showOnScreen", 1 );
			return profileUI;
		}

		private JSON BuildPlaySoundMessage( int soundIndex )
		{
			JSON playSound = new JSON( JSON.ValueType.OBJECT );
			playSound.SetField( "__class", "JD_PlaySound_ConsoleCommandData" );
			playSound.SetField( "soundIndex", soundIndex );
			return playSound;
		}

		private JSON BuildColorArray( UnityEngine.Color color )
		{
			// Sent as four numbers in r, g, b, a order; every PLAYER_COLORS entry lies within 0 to
			// 1.
			return new JSON( new List<JSON>() { color.r, color.g, color.b, color.a } );
		}
		///////////////////////////////////
		// Lobby
		private JSON BuildLobbySetup( string mapName, int coachCount )
		{
			JSON lobbySetup = new JSON( JSON.ValueType.OBJECT );
			lobbySetup.SetField( "__class", "JD_PhoneUiLobby" );
			lobbySetup.SetField( "startButton", BuildStartButton() );

			JSON coachList = new JSON( JSON.ValueType.ARRAY );
			// A coachCount of zero or less yields an empty coaches array.
			for( int i = 0; i < coachCount; i++ )
			{
				coachList.Elements.Add( BuildCoachItem( mapName, i ) );
			}
			lobbySetup.SetField( "coaches", coachList );

			return lobbySetup;
		}

		private JSON BuildStartButton()
		{
			JSON startButton = new JSON( JSON.ValueType.OBJECT );
			startButton.SetField( "__class", "Phone_Item" );
			startButton.SetField( "title", "TODO TEXT FOR JD15" );
			startButton.SetField( "image", string.Empty );

			startButton.SetField( "isEnabled", 1 );

			JSON actionList = new JSON( JSON.ValueType.ARRAY );
			// The phone sends this command string back when the button is pressed; SendAsync
			// recognizes it and sends PhoneMessage_DanceNow.
			actionList.Elements.Add( BuildAction( "[TODO LOC] Start Game", "{\"root\":{\"__class\":\"JD_StartGame_PhoneCommandData\"}}" ) );
			startButton.SetField( "actions", actionList );

			return startButton;
		}

		/// <summary>
		/// command is stored as a JSON-encoded string, not as a nested object.
		/// </summary>
		private JSON BuildAction( string title, string command )
		{
			JSON action = new JSON( JSON.ValueType.OBJECT );
			action.SetField( "__class", "Phone_Action" );
			action.SetField( "title", title );
			action.SetField( "command", command );
			return action;
		}
	
		private JSON BuildCoachItem( string mapName, int coachId )
		{
			JSON coachItem = new JSON( JSON.ValueType.OBJECT );
			coachItem.SetField( "__class", "JD_PhoneUiCoachItem" );
			coachItem.SetField( "image", BuildCoachURL( mapName, coachId ) );
			coachItem.SetField( "selectedOnEnter", 0 );

			JSON actionList = new JSON( JSON.ValueType.ARRAY );
			// Embeds coachId in the command the phone echoes back. For example, index 1 becomes
			// coachId 1, which SendAsync forwards as PhoneMessage_Lobby.Coach.
			actionList.Elements.Add( BuildAction( "[TODO LOC] Select coach", "{\"root\":{\"__class\":\"JD_ChangeCoach_PhoneCommandData\",\"coachId\":" + coachId + "}}" ) );

			coachItem.SetField( "actions", actionList );

			return coachItem;
		}

		/// <summary>
		/// Map names that have local coach images; BuildCoachURL matches against this list
		/// case-insensitively.
		/// </summary>
		private static string[] jd2015MapList = new string[]
		{
			"4x4",
			"4x4MU",
			"AddictedToYou",
			"AddictedToYouMU",
			"BadRomance",
			"BadRomanceALT",
			"BadRomanceMU",
			"Bailando",
			"BailandoMU",
			"Balance",
			"BestSongEver",
			"BestSongEverMU",
			"Birthday",
			"BirthdayMU",
			"BlackWidow",
			"BollywoodXmas",
			"BrokenHeart",
			"BuiltForThis",
			"BuiltForThisMU",
			"Burn",
			"DancingDivaCHN",
			"DarkHorse",
			"DarkHorseMU",
			"Default",
			"Diamonds",
			"DiamondsALT",
			"DontWorry",
			"Fatima",
			"FatimaMU",
			"FindYou",
			"FindYouMU",
			"FindYourMove",
			"GetLow",
			"Happy",
			"HappyALT",
			"HighLightCHN",
			"HoldingOut",
			"HoldingOutMU",
			"ILoveIt",
			"ILoveItALT",
			"ILoveItMU",
			"ItsMyBirthday",
			"ItsMyBirthdayALT",
			"ItsMyBirthdayMU",
			"KissKiss",
			"KissKissMU",
			"LetItGo",
			"LetItGoCHN",
			"LittleAppleCHN",
			"LoveIsAll",
			"LoveIsAllMU",
			"LoveMeAgain",
			"LoveMeAgainMU",
			"Macarena",
			"MacarenaMU",
			"mad",
			"MahNa",
			"MapsMU",
			"NeverCanSay",
			"NeverCanSayMU",
			"NoMountain",
			"NoMountainMU",
			"OnlyYou",
			"OnMyMind",
			"Papaoutai",
			"PapaoutaiALT",
			"PapaoutaiMU",
			"Problem",
			"ProblemMU",
			"RobotRock",
			"Sirtaki",
			"SoPerfect",
			"Speedy",
			"SpinMeRound",
			"SpinMeRoundMU",
			"Summer",
			"SummerALT",
			"SummerMU",
			"Tetris",
			"TheFox",
			"TheFoxALT",
			"TheFoxMU",
			"UndertheSunshineCHN",
			"WalkThisWay",
			"WalkThisWayALT",
			"WalkThisWayMU"
		};

		private string BuildCoachURL( string mapName, int coachId )
		{
			// Unknown maps fall back to Default. mapName must not be null, since ToLower is called
			// on it.
			if( !Array.Exists( jd2015MapList, map => map.ToLower() == mapName.ToLower() ) )
			{
				mapName = "Default";
			}

			return "local://JD2015/Maps/" + mapName + "/" + mapName.ToLower() + "_coach_" + ( coachId + 1 );
		}

		private JSON BuildEnableAccelValuesSendingMessage()
		{
			JSON message = new JSON( JSON.ValueType.OBJECT );
			message.SetField( "__class", "JD_EnableAccelValuesSending_ConsoleCommandData" );
			return message;
		}

		private JSON BuildDisableAccelValuesSendingMessage()
		{
			JSON message = new JSON( JSON.ValueType.OBJECT );
			message.SetField( "__class", "JD_DisableAccelValuesSending_ConsoleCommandData" );
			return message;
		}

		private JSON BuildTriggerTransition( string displayText )
		{
			JSON message = new JSON( JSON.ValueType.OBJECT );
			message.SetField( "__class", "JD_TriggerTransition_ConsoleCommandData" );
			message.SetField( "displayText", displayText );
			return message;
		}

		private JSON BuildNotPhoneScoring()
		{
			JSON message = new JSON( JSON.ValueType.OBJECT );
			message.SetField( "__class", "JD2015_NotPhoneScoring" );
			return message;
		}

		#endregion

		#endregion // Helper Methods

		#region JD2015 to 2014 + Wii Dance

		/// <summary>
		/// Converts the sample to m/s², reshapes each axis, then converts back to g. The result
		/// always lies within ±3.4 g.
		/// </summary>
		private UnityEngine.Vector3 ProcessAccelerometerEvent( UnityEngine.Vector3 accelEvent )
		{
			accelEvent *= STANDARD_GRAVITY;

			// Only the largest signed component is tracked, so strong negative readings never
			// raise _maxSensorValue.
			float maxAxis = Math.Max( accelEvent.x, Math.Max( accelEvent.y, accelEvent.z ) );
			// _maxSensorValue starts at 2 g, only grows, and is kept across samples for the life
			// of the translator.
			_maxSensorValue = Math.Max( _maxSensorValue, maxAxis );

			// Once any sample has reached 3.4 g, scaling stays off for good and values are only
			// clamped.
			bool shouldUseClamping = _maxSensorValue >= _wiiMaxSensorValue;

			accelEvent.x = MSVDanceMotionSampler_axisModifier( accelEvent.x, shouldUseClamping )/ STANDARD_GRAVITY;
			accelEvent.y = MSVDanceMotionSampler_axisModifier( accelEvent.y, shouldUseClamping )/ STANDARD_GRAVITY;
			accelEvent.z = MSVDanceMotionSampler_axisModifier( accelEvent.z, shouldUseClamping )/ STANDARD_GRAVITY;

			return accelEvent;
		}

		/// <summary>
		/// Magnitudes up to 1.1 g pass through unchanged. Above that, they are mapped linearly from
		/// [1.1 g, _maxSensorValue] onto [1.1 g, 3.4 g], keeping the sign. With the peak at 2 g,
		/// 1.5 g gives t = 0.4/0.9 ≈ 0.444 and 1.1 + 2.3 × 0.444 ≈ 2.12 g, while 2 g gives 3.4 g.
		/// </summary>
		private float MSVDanceMotionSampler_axisModifier( float axis, bool justClamp )
		{
			if( Math.Abs( axis ) > _thdScaling && !justClamp )
			{
				float t = MSVMath_noEasing( ( ( Math.Abs( axis ) - _thdScaling ) / ( _maxSensorValue - _thdScaling ) ), 0, 1, 1 );
				axis = Math.Sign( axis ) * ( _thdScaling + ( ( _wiiMaxSensorValue - _thdScaling ) * t ) );
			}

			// Clamping runs in both modes and bounds the result to ±3.4 g.
			axis = MSVMath_clamp( axis, -_wiiMaxSensorValue, _wiiMaxSensorValue );
			return axis;
		}

		/// <summary>
		/// With b 0, c 1 and d 1, as called above, this returns t unchanged, so the mapping is
		/// linear.
		/// </summary>
		private static float MSVMath_noEasing( float t, float b, float c, float d )
		{
			t /= d;
			return b + c * t;
		}

		private static float MSVMath_clamp( float value, float min, float max )
		{
			return Math.Min( Math.Max( value, min ), max );
		}
		#endregion 

		#region Fields

		//
		// JD2015 to 2014 + Wii Dance Sensors
		//
		private const float STANDARD_GRAVITY = 9.80665f;
		/// <summary>
		/// Running peak of positive axis values in m/s², read by the scaling step as the top of its
		/// input range.
		/// </summary>
		private float _maxSensorValue = 2f * STANDARD_GRAVITY;
		/// <summary>
		/// Output bound, and also the switch point: once the peak reaches it, scaling is disabled.
		/// </summary>
		private float _wiiMaxSensorValue = 3.4f * STANDARD_GRAVITY;
		/// <summary>
		/// Threshold below which magnitudes are left unscaled.
		/// </summary>
		private float _thdScaling = 1.1f * STANDARD_GRAVITY;

		private Client _client;
		/// <summary>
		/// Next ID handed out by ReturnHandshakeContinue.
		/// </summary>
		private int _phoneID = 0;

		private int _currentStars = 0;
		/// <summary>
		/// Gates both client event handlers. It is set only on sync end and never cleared in this
		/// class.
		/// </summary>
		private bool _connected = false;

		/// <summary>
		/// Starting at Unknown means the first accepted state message counts as a change unless it
		/// is also Unknown.
		/// </summary>
		private GameStateData.eGameState _currentGameState = GameStateData.eGameState.Unknown;
		private int _currentPlayerID = -1;

		/// <summary>
		/// Indexed by player ID in BuildProfileMessage; holds six entries.
		/// </summary>
		private UnityEngine.Color[] PLAYER_COLORS = new UnityEngine.Color[]
											{
												new UnityEngine.Color( 0f, 0.7764706f, 1f, 1f ),
												new UnityEngine.Color( 1f, 0f, 0.25882354f, 1f ),
												new UnityEngine.Color( 0.4f, 1f, 0f, 1f ),
												new UnityEngine.Color( 0.39215687f, 0f, 0.59607846f, 1f ),
												new UnityEngine.Color( 1f, 0.6117647f, 0f, 1f ),
												new UnityEngine.Color( 0.92941177f, 0f, 1f, 1f )
											};
		#endregion
	}
}
