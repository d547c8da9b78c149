/*
 * Connects the app to a game console on the local network. It checks network reachability, runs
 * discovery and filters the found consoles against what the user has already chosen. It then
 * connects, offers a choice of consoles, or steps through a help wizard. The wizard state lives in
 * five fields: console type, IP, game version and two screen-seen flags. These fields filter each
 * discovery and also record how far the wizard has gone, and ResetWizardValues clears all of them.
 * Each wizard callback updates that state and calls LaunchConnectionFlow again, so every failed
 * discovery moves ShowAppropriateHelpWizardScreen one step on. Connecting goes through a session
 * refresh and then WSManagerScript, whose events are handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanmeRo.DancerProfile;
using LanmeRo.Localization;
using LanmeRo.Misc;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Resources;
using LightJSON;
using static OnlineEngine;
using uPromise;
using UnityEngine;

namespace LanmeRo.ConsoleConnection
{
	/// <summary>
	/// Start fetches this component with GetComponent and subscribes to its completion event, so
	/// the attribute keeps that lookup from returning nothing.
	/// </summary>
	[RequireComponent(typeof(ConsoleDiscoveringManager))]
	public class ConnectionManager : MonoBehaviour
	{
		#region Public

		/// <summary>
		/// Set in Awake; the assert there expects exactly one instance in the scene.
		/// </summary>
		public static ConnectionManager Instance { get; private set; }

		#endregion

		#region Private

		private ConsoleDiscoveringManager _consoleDiscoveringManager;

		/// <summary>
		/// Null means the platform is still unknown; it then matches any console in discovery and
		/// sends the wizard to platform selection.
		/// </summary>
		private ConsoleServer.ConsoleType? _consoleType;

		/// <summary>
		/// Zero means the game version is unknown; it matches any console in discovery and sends
		/// the wizard to game selection.
		/// </summary>
		private int _gameVersion;

		/// <summary>
		/// Empty means any IP passes the discovery filter; once a console is picked, only that
		/// address matches.
		/// </summary>
		private string _consoleIp = string.Empty;

		/// <summary>
		/// Set by OnPressAValidated so the wizard shows the press-A screen only once per reset.
		/// </summary>
		private bool _pressAShown;

		/// <summary>
		/// Set by either same-network validation path so that step is also shown only once per
		/// reset.
		/// </summary>
		private bool _sameNetworkShown;

		#endregion

		#region Unity lifecycle

		private void Awake()
		{
			WSManagerScript.Assert(Instance == null);
			Instance = this;
		}


		private void Start()
		{
			_consoleDiscoveringManager = GetComponent<ConsoleDiscoveringManager>();
			_consoleDiscoveringManager.OnCompleted += OnDiscoveryCompleted;

			// Each handler subscribed here is removed in OnDestroy; keep both lists in step so no
			// handler outlives this object.
			WSManagerScript.Instance.OnConsoleConnected += OnConsoleConnected;
			WSManagerScript.Instance.OnConsoleDisconnected += OnConsoleDisconnected;
			WSManagerScript.Instance.OnProfileMessageReceived += NewProfileReceived;
			WSManagerScript.Instance.OnTriggerTransition += OnTriggerTransition;
			WSManagerScript.Instance.OnPopupShouldDisappear += OnPopupShouldDisappear;
			WSManagerScript.Instance.OnShortcutSetup += OnShortcutSetup;
		}

		private void OnDestroy()
		{
			_consoleDiscoveringManager.OnCompleted -= OnDiscoveryCompleted;

			WSManagerScript.Instance.OnConsoleConnected -= OnConsoleConnected;
			WSManagerScript.Instance.OnConsoleDisconnected -= OnConsoleDisconnected;
			WSManagerScript.Instance.OnProfileMessageReceived -= NewProfileReceived;
			WSManagerScript.Instance.OnTriggerTransition -= OnTriggerTransition;
			WSManagerScript.Instance.OnPopupShouldDisappear -= OnPopupShouldDisappear;
			WSManagerScript.Instance.OnShortcutSetup -= OnShortcutSetup;
		}

		#endregion

		/// <summary>
		/// ReachableViaLocalAreaNetwork covers Wi-Fi or cable but not mobile data, which cannot
		/// reach a console on the local network.
		/// </summary>
		private bool IsWifiConnected()
		{
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		/// <summary>
		/// Entry point for every (re)try. Without local network access it shows the Wi-Fi popup and
		/// skips discovery; otherwise discovery ends in OnDiscoveryCompleted.
		/// </summary>
		public void LaunchConnectionFlow()
		{
			if (!IsWifiConnected())
			{
				var popupScreen = UIBuilderScript.Instance.BuildWifiPopup();
				Statistics.NewWizardScreen("WifiPopup");
				UIManagerScript.Instance.DisplayUIScreen(popupScreen, false);
				return;
			}

			UIManagerScript.Instance.PrepareScreenTransition();
			_consoleDiscoveringManager.Discover();
		}

		public void OnDiscoveryCompleted(List<ConsoleServer> allConsoles)
		{
			//only consider console which match with selected type and game version
			var connectedConsoles = allConsoles.Where(
				console => (_consoleIp == string.Empty || _consoleIp == console.IP)
				&& (_consoleType == null || _consoleType.Value == console.Type)
				&& (_gameVersion == 0 || _gameVersion == TitleIDValidator.ExtractGameVersion(console.Type, console.TitleID))).ToList();

			Debug.Log("nb connectedConsoles:" + connectedConsoles.Count);

			// With no match the wizard decides the next screen, one match connects at once, and
			// several let the user choose. Example: with no console type known, two consoles on
			// the network both pass the filter and the selection screen is shown.
			switch (connectedConsoles.Count)
			{
				case 0:
					ShowAppropriateHelpWizardScreen();
					break;
				case 1:
					ConnectToConsole(connectedConsoles[0]);
					Statistics.SetWizardPairingMethod("Auto-Connect");
					break;
				default:
					ShowSelectYourConsoleScreen(connectedConsoles);
					break;
			}
		}

		public void ConnectToConsole(ConsoleServer console)
		{
			// Storing type, IP and version first means that if the connection later fails, the
			// help wizard and the next discovery filter target this same console.
			_consoleType = console.Type;
			_consoleIp = console.IP;

			_gameVersion = TitleIDValidator.ExtractGameVersion(console.Type, console.TitleID);

			// Version zero means ExtractGameVersion could not read the title ID. Either that or an
			// incompatible pair sends the user to the wizard, which shows the matching
			// game-selection or error screen.
			if (_gameVersion == 0 || TitleIDValidator.IsVersionCompatibleWithConsoleAndPhone(_gameVersion, _consoleType.Value) != TitleIDValidator.Compatibility.Compatible)
			{
				ShowAppropriateHelpWizardScreen();
				return;
			}

			Manager.Get().ResourceServer = console;
			GameObject loadingScreen = UIBuilderScript.Instance.BuildLoadingScreen();
			UIManagerScript.Instance.DisplayAppPopupScreen(loadingScreen, 0);
			UIManagerScript.Instance.PrepareScreenTransition();

			// Enabled while connecting and turned off again in OnConsoleConnected; the console can
			// also toggle it through OnShortcutSetup.
			ShortcutModel.enabled = true;

			// Connects with the refreshed session's token. On failure the upsell check may refresh
			// the dancer profile and then call ConnectToConsole again. If the session still fails,
			// the check now returns false because _sessionUpsellDone is set, so the retry ends by
			// connecting with a null token instead of looping.
			Session.Refresh().Then((session) =>
			{
				WSManagerScript.Instance.Connect(console, session.JmcsToken);
			}).Fail(() =>
			{
				if (ShouldDisplayUPlayUpsell())
				{
					PromiseFactory.StartNewDeferred((Deferred dfd) =>
					{
						dfd.Resolve();
					}).Then(() =>
					{
						DancerProfileManager.Instance.DancerInfo.Refresh(DancerProfileInfo.GateType.Generic).Then(() =>
						{
							ConnectToConsole(console);
						}).Fail(() =>
						{
							// Fail to refresh the profile, ignore it and drop the upsell
							WSManagerScript.Instance.Connect(console, null);
						});
					});
				}
				else
				{
					WSManagerScript.Instance.Connect(console, null);
				}
			});
		}

		/// <summary>
		/// With these values, counted sessions 2, 4 and 6 qualify, while 1, 3, 5 and 7 do not. A
		/// qualifying session 8 would be the fourth popup, which exceeds the maximum of three.
		/// </summary>
		public int UpsellFirstSession = 2;
		public int UpsellFrequency = 2;
		public int UpsellMaxPopups = 3;
		private bool _sessionUpsellDone = false;

		/// <summary>
		/// Counts a session only on the first call per app run that gets past the offline check.
		/// Every later call in that run returns false, even when the first one did too.
		/// </summary>
		private bool ShouldDisplayUPlayUpsell()
		{
			// Device is offline
			if (Application.internetReachability == NetworkReachability.NotReachable)
				return false;

			// Only one upsell is displayed per App Session
			if (_sessionUpsellDone)
				return false;

			_sessionUpsellDone = true;

			// Increment the number of sessions
			int sessionCount = PlayerPrefs.GetInt("upsell-sessions");
			// PlayerPrefs.GetInt yields 0 for a missing key, so the first counted session is 1.
			sessionCount++;
			PlayerPrefs.SetInt("upsell-sessions", sessionCount);

			// Verification of the number of sessions condition (first session)
			if (sessionCount - UpsellFirstSession < 0)
				return false;

			// Verification of the number of sessions condition (remainder of sessions)
			if ((sessionCount - UpsellFirstSession) % UpsellFrequency != 0)
				return false;

			// Increment the number of times we showed the upsell
			int popupCount = PlayerPrefs.GetInt("upsell-popups");
			// Only sessions that passed both session tests reach here and use up one of the
			// allowed popups.
			popupCount++;
			PlayerPrefs.SetInt("upsell-popups", popupCount);

			// Verification of the number of upsell popups
			if (popupCount > UpsellMaxPopups)
				return false;

			return true;
		}

		/// <summary>
		/// Needs Manager.Get().ResourceServer, which ConnectToConsole sets before connecting.
		/// </summary>
		private void OnConsoleConnected(int gameVersion, string titleID, int protocolVersion, string platformName, string consoleName)
		{
			// The version reported by the console replaces the guess made from discovery;
			// OnConsoleDisconnected later reads it.
			_gameVersion = gameVersion;

			Statistics.CloseWizardSession("ConnectionSucceed", true);
			var resourceServer = Manager.Get().ResourceServer;
			var name = consoleName ?? resourceServer.Name;
			// Falls back step by step. Example: titleID null, server TitleID null and gameVersion
			// 2016 give "2016".
			var actualTitleId = titleID ?? resourceServer.TitleID ?? gameVersion.ToString();
			Statistics.LaunchJdControllerSession(resourceServer.Type.ToString(), name, resourceServer.IP, gameVersion, actualTitleId, protocolVersion);
			UIManagerScript.Instance.DisplayAppPopupScreen(null, 0f, false);
			ShortcutModel.enabled = false;
		}

		private void OnConsoleDisconnected(string errorMessage, bool hadConnection)
		{
			Debug.Log("disconnected:" + errorMessage);

			// Only versions 2017 and later use the activity toolbar, so only those hide it on
			// disconnect.
			if (_gameVersion >= 2017)
			{
				UIBuilderScript.Instance.activityToolBarPrefab.SetActive(false);
			}

			// If no connection was ever made, the wizard state is kept so the help screens can
			// guide a retry. Losing a live connection instead resets the wizard, returns to the
			// landing screen and shows the error popup with a duration argument of 5.
			if (!hadConnection)
			{
				ShowAppropriateHelpWizardScreen();
				UIManagerScript.Instance.DisplayGamePopupScreen(null);
				UIManagerScript.Instance.DisplayWaitingScreen(null);
				UIManagerScript.Instance.DisplayAppPopupScreen(null, 0f, false);
			}
			else
			{
				ResetWizardValues();
				Statistics.CloseJdControllerSession();

				DisplayLandingScreen();

				UIManagerScript.Instance.DisplayGamePopupScreen(null);
				UIManagerScript.Instance.DisplayWaitingScreen(null);

				var popupScreen = UIBuilderScript.Instance.BuildErrorPopup(errorMessage);
				UIManagerScript.Instance.DisplayAppPopupScreen(popupScreen, 5);
			}
		}

		public void DisplayLandingScreen()
		{
			var landingScreen = UIBuilderScript.Instance.BuildLandingScreen();
			UIManagerScript.Instance.DisplayUIScreen(landingScreen, false);
		}

		/// <summary>
		/// The checks run in a fixed order: platform, game version, compatibility, press-A screen,
		/// same-network screen, then the fail screen. The first unmet step wins, so each call shows
		/// exactly one screen.
		/// </summary>
		public void ShowAppropriateHelpWizardScreen()
		{
			if (_consoleType == null)
			{
				ShowSelectYourPlatformScreen();
				return;
			}

			if (_gameVersion == 0)
			{
				ShowSelectYourGameScreen();
				return;
			}

			var compatibility = TitleIDValidator.IsVersionCompatibleWithConsoleAndPhone(_gameVersion, _consoleType.Value);

			Debug.Log("Compatibility found: " + compatibility);
			switch (compatibility)
			{
				// Compatible drops through to the remaining wizard steps; the two incompatible
				// cases end the wizard on an error screen.
				case TitleIDValidator.Compatibility.Compatible:
					break;
				case TitleIDValidator.Compatibility.IncompatibleGame:
					ShowIncompatibleGameErrorScreen();
					return;
				case TitleIDValidator.Compatibility.IncompatiblePhone:
					var errorMessage = LocalizationManager.Instance.GetLocalizedString(12974);
					ShowWizardErrorScreen(errorMessage, "ErrorIncompatiblePhone");
					return;
			}

			if (!_pressAShown)
			{
				ShowPressAScreen();
				return;
			}
			else if (!_sameNetworkShown)
			{
				//ignore Network help screen and directly displaying Network Options for WiiU because network is mandatory
				// Wii U skips the same-network help and goes straight to its online screen.
				if (_consoleType == ConsoleServer.ConsoleType.WIIU)
				{
					ShowWiiUOnlineScreen();
				}
				else
				{
					ShowSameNetworkScreen();
				}
				return;
			}

			// Reached only when both help screens have been seen and discovery still found nothing
			// usable.
			ShowFailScreen();
		}

		private void ShowSelectYourPlatformScreen()
		{
			var selectYourPlatformScreen = UIBuilderScript.Instance.BuildSelectYourPlatformScreen();
			Statistics.NewWizardScreen("SelectYourPlatform");
			UIManagerScript.Instance.DisplayUIScreen(selectYourPlatformScreen, false);
		}

		private void ShowSelectYourConsoleScreen(List<ConsoleServer> consoles)
		{
			var selectYourConsoleScreen = UIBuilderScript.Instance.BuildSelectYourConsoleScreen(consoles);
			Statistics.NewWizardScreen("SelectYourConsole");
			UIManagerScript.Instance.DisplayUIScreen(selectYourConsoleScreen, false);
		}

		public void ShowSelectYourGameScreen()
		{
			var selectGamePopup = UIBuilderScript.Instance.BuildSelectYourGameVersionScreen();
			Statistics.NewWizardScreen("SelectYourGame");
			UIManagerScript.Instance.DisplayUIScreen(selectGamePopup, false);
		}

		public void ShowPressAScreen()
		{
			var pressAScreen = UIBuilderScript.Instance.BuildPressAScreen(_gameVersion, _consoleType.Value);
			Statistics.NewWizardScreen("PressA");
			UIManagerScript.Instance.DisplayUIScreen(pressAScreen, false);
		}

		public void ShowSameNetworkScreen()
		{
			var sameNetworkScreen = UIBuilderScript.Instance.BuildSameNetworkScreen(_consoleType.Value);
			Statistics.NewWizardScreen("SameNetwork");
			UIManagerScript.Instance.DisplayUIScreen(sameNetworkScreen, false);
		}

		public void ShowNetworkAboutScreen()
		{
			var networkAboutScreen = UIBuilderScript.Instance.BuildNetworkAboutScreen(_consoleType.Value);
			Statistics.NewWizardScreen("NetworkAbout");
			UIManagerScript.Instance.DisplayUIScreen(networkAboutScreen, false);
		}

		public void ShowFailScreen()
		{
			var failScreen = UIBuilderScript.Instance.BuildFailScreen();
			Statistics.NewWizardScreen("Fail");
			UIManagerScript.Instance.DisplayUIScreen(failScreen, false);
		}

		public void ShowManualIPScreen(bool cancelButton = true)
		{
			var manualIpScreen = UIBuilderScript.Instance.BuildManualIPScreen(_consoleType, _gameVersion, cancelButton);
			Statistics.NewWizardScreen("ManualIp");
			UIManagerScript.Instance.DisplayUIScreen(manualIpScreen, false);
		}

		public void ShowIncompatibleGameErrorScreen()
		{
			// The dropdown name of the entry whose type matches the current platform fills the
			// PLATFORM placeholder and the tracking name.
			var platform = UIBuilderScript.platformList.Find(p => p._type == _consoleType)._dropdownName;
			var values = new Dictionary<string, string>
			{
				{ "PLATFORM", platform },
				{ "GAMEVERSION", _gameVersion.ToString() }
			};

			var errorMessage = LocalizationManager.Instance.GetLocalizedString(12976, values);
			// Example: with platform name P and version 2016, the tracked screen is
			// "ErrorIncompatibleConsoleGameP" followed by "JD2016".
			ShowWizardErrorScreen(errorMessage, "ErrorIncompatibleConsoleGame" + platform + "JD" + _gameVersion.ToString());
		}

		public void ShowWizardErrorScreen(string errorContentMessage, string trackingScreenName)
		{
			var errorScreen = UIBuilderScript.Instance.BuildWizardErrorScreen(errorContentMessage);
			Statistics.NewWizardScreen(trackingScreenName);
			UIManagerScript.Instance.DisplayUIScreen(errorScreen, false);
		}

		public void ShowWiiUOnlineScreen()
		{
			var wiiUOnlineScreen = UIBuilderScript.Instance.BuildWiiUOnlineScreen();
			Statistics.NewWizardScreen("WiiUOnline");
			UIManagerScript.Instance.DisplayUIScreen(wiiUOnlineScreen, false);
		}

		/// <summary>
		/// Messages that JSONParseHelper.ShowOnScreen rejects are ignored.
		/// </summary>
		private void NewProfileReceived(JSON profileMessage)
		{
			if (!JSONParseHelper.ShowOnScreen(profileMessage))
				return;

			var displayText = profileMessage.GetFieldAsString("additionalMessage", string.Empty);
			var showConfirmButton = profileMessage.GetFieldAsBool("showConfirmButton", false);

			var profileScreen = UIBuilderScript.Instance.BuildProfileScreen(displayText, showConfirmButton);
			// With a confirm button the popup gets a zero duration and waits for the user; without
			// one it gets a duration of 4.
			UIManagerScript.Instance.DisplayAppPopupScreen(profileScreen, showConfirmButton ? 0f : 4f);
		}

		private void OnTriggerTransition(string displayText)
		{
			UIManagerScript.Instance.PrepareScreenTransition();
		}

		private void OnPopupShouldDisappear()
		{
			UIManagerScript.Instance.DisplayGamePopupScreen(null);
		}

		private void OnShortcutSetup(bool isEnabled)
		{
			ShortcutModel.enabled = isEnabled;
		}

		#region UI Callbacks

		/// <summary>
		/// Applies the chosen console's values like ConnectToConsole does. The filter set here then
		/// makes the new discovery match only this console, so a compatible pick auto-connects.
		/// </summary>
		public void OnConsoleSelected(ConsoleServer consoleServer)
		{
			_consoleType = consoleServer.Type;
			_consoleIp = consoleServer.IP;
			_gameVersion = TitleIDValidator.ExtractGameVersion(consoleServer.Type, consoleServer.TitleID);

			if (_gameVersion != 0 && TitleIDValidator.IsVersionCompatibleWithConsoleAndPhone(_gameVersion, _consoleType.Value) == TitleIDValidator.Compatibility.Compatible)
			{
				LaunchConnectionFlow();
			}
			else
			{
				ShowAppropriateHelpWizardScreen();
			}
		}

		/// <summary>
		/// A null platform stands for a choice that is not supported and ends on an error screen.
		/// </summary>
		public void OnPlatformSelected(ConsoleServer.ConsoleType? platform)
		{
			if (platform == null)
			{
				var errorMessage = LocalizationManager.Instance.GetLocalizedString(12970);
				ShowWizardErrorScreen(errorMessage, "ErrorPlatformNotSupported");
				return;
			}
			_consoleType = platform;
			//we already know server game version for this platform, so no need to ask
			if (_consoleType == ConsoleServer.ConsoleType.PC)
			{
				// PC skips the game-selection step because the version is fixed at 2017.
				_gameVersion = 2017;
			}
			ShowAppropriateHelpWizardScreen();
		}

		/// <summary>
		/// Zero stands for an unsupported game choice and ends on an error screen.
		/// </summary>
		public void OnGameSelected(int gameVersion)
		{
			if (gameVersion == 0)
			{
				var errorMessage = LocalizationManager.Instance.GetLocalizedString(12971);
				ShowWizardErrorScreen(errorMessage, "ErrorGameVersionNotSupported");
				return;
			}

			_gameVersion = gameVersion;
			ShowAppropriateHelpWizardScreen();
		}

		public void OnPressAValidated()
		{
			_pressAShown = true;
			LaunchConnectionFlow();
		}

		public void OnSameNetworkOkValidated()
		{
			_sameNetworkShown = true;
			LaunchConnectionFlow();
		}

		public void OnSameNetworkDontKnowClicked()
		{
			ShowNetworkAboutScreen();
		}

		public void OnNetworkAboutOkValidated()
		{
			_sameNetworkShown = true;
			LaunchConnectionFlow();
		}

		/// <summary>
		/// Clearing every field makes the next discovery accept any console and restarts the wizard
		/// from platform selection if none is found.
		/// </summary>
		public void OnFailScreenRetry()
		{
			ResetWizardValues();
			LaunchConnectionFlow();
		}

		/// <summary>
		/// A null IP does nothing. Reading chosenConsoleType.Value throws InvalidOperationException
		/// when the type is null.
		/// </summary>
		public void ConnectManually(ConsoleServer.ConsoleType? chosenConsoleType, int chosenGameVersion, string ip)
		{
			if (ip == null)
				return;

			var fakeConsoleServer = new ConsoleServer();
			fakeConsoleServer.IP = ip;
			fakeConsoleServer.Type = chosenConsoleType.Value;
			// The title ID is built from the chosen type and version so that ConnectToConsole can
			// extract a game version from it like a discovered console.
			fakeConsoleServer.TitleID = TitleIDValidator.GetTitleIDStringFromConsoleAndVersion(fakeConsoleServer.Type, chosenGameVersion);

			ConnectToConsole(fakeConsoleServer);
		}

		public void OnErrorScreenOkValidated()
		{
			ResetWizardValues();
			DisplayLandingScreen();
		}

		/// <summary>
		/// Empty IP, null type and zero version are the wildcard values the discovery filter and
		/// the wizard treat as "not chosen yet".
		/// </summary>
		public void ResetWizardValues()
		{
			_consoleIp = string.Empty;
			_consoleType = null;
			_gameVersion = 0;
			_pressAShown = false;
			_sameNetworkShown = false;
		}

		/// <summary>
		/// Uses Android JNI to get the current Unity activity and start the system Wi-Fi settings
		/// intent; it needs the Android runtime.
		/// </summary>
		public void LaunchWifiSettings()
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject jo = new AndroidJavaObject("android.content.Intent", "android.settings.WIFI_SETTINGS");
			activity.Call("startActivity", jo);
		}

		#endregion
	}
}
