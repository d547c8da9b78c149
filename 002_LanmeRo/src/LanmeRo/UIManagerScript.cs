/*
 * Runs the app's screen flow. It registers itself as the single static Instance, subscribes in
 * Start to socket-manager and widget events, and turns each event into a screen built by
 * UIBuilderScript. Each screen goes on one of four layers: main UI through a TransitionManager,
 * and game popups, the waiting overlay and app popups through PopupManager components. Incoming UI
 * messages carry JSON that picks the screen, says whether it is a popup, and gives an input setup
 * that focuses or replaces the carousel. Taps and button presses are sent back to the socket as
 * JSON commands, and the open-screen flags let Update route the Escape key to the right close
 * handler.
 */
using LanmeRo.Localization;
using LanmeRo.Network;
using LanmeRo.Misc;
using LanmeRo.Carousel;
using LanmeRo.DancerProfile;
using LanmeRo.JDTV;
using LanmeRo.ConsoleConnection;
using LanmeRo.Photo;
using LanmeRo.Start;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using LightJSON;

namespace LanmeRo {
public class UIManagerScript : MonoBehaviour {

	public Canvas canvas;
	public GameObject uiLayer;
	public GameObject gamePopupLayer;
	public GameObject waitingLayer;
	public GameObject appPopupLayer;

	private UIBuilderScript _uiBuilder;

	/// <summary>
	/// Disabled-input screen description taken from the last UI message. SetupMessageReceived
	/// builds it as a waiting overlay when input is turned off.
	/// </summary>
	private JSON _disabledSetupData = null;

	/// <summary>
	/// These remember the last screen handed to the main and game-popup layers, so carousel lookups
	/// and Escape handling act on what is currently showing.
	/// </summary>
	private GameObject _currentUIScreen = null;
	private GameObject _currentGamePopupScreen = null;
	/// <summary>
	/// True while the quit confirmation from ShowAppConfirmPopup is up, so a second Escape closes
	/// it instead of opening another.
	/// </summary>
	private bool _exitPopupOpened = false;
	/// <summary>
	/// Update reads these flags in a fixed order. Only the photo and gallery flags are set and
	/// cleared in this class.
	/// </summary>
	public bool _photoScreenOpened = false;
	public bool _galleryScreenOpened = false;
	public bool DancerCardScreenOpened = false;
	public bool _jdtvScreenOpened = false;
	/// <summary>
	/// When true, Escape on the gallery is left to other code and this class does nothing.
	/// </summary>
	public bool BackButtonHandled = false;

	public static UIManagerScript Instance { get; private set; }

	/// <summary>
	/// Awake assigns Instance before any Start runs, so other components can reach the manager from
	/// their own Start.
	/// </summary>
	private void Awake() {
		WSManagerScript.Assert(UIManagerScript.Instance == null);
		UIManagerScript.Instance = this;
	}

	/// <summary>
	/// Subscribing here rather than in Awake relies on WSManagerScript.Instance already existing.
	/// The canvas-unit screen size is stored before the first screen is built.
	/// </summary>
	private void Start() {
		print("SystemInfo.deviceModel : " + SystemInfo.deviceModel);

		WSManagerScript.Instance.OnUIMessageReceived += this.UIMessageReceived;
		WSManagerScript.Instance.OnSetupMessageReceived += this.SetupMessageReceived;
		WSManagerScript.Instance.OnEnableCarousel += this.OnEnableCarousel;
		WSManagerScript.Instance.OnOpenPhoneKeyboard += this.OnOpenPhoneKeyboard;
		WSManagerScript.Instance.OnShowPhotoToolbar += this.OnShowPhotoToolbar;
		WSManagerScript.Instance.OnNewPhotoNotification += this.OnNewPhotoNotification;
		PauseSliderScript.OnSlide += this.SendCommand;
		SimpleButtonScript.OnPress += this.SendCommand;
		AbstractItemScript.ItemTappedEvent += this.ItemTapped;	
		HomeButton.OnOpenHome += DisplayHome;
		HomeButtonBack.OnHomeBack += BackHome;
		BootSequence.OnCloseBootSequence += DisplayLanding;
		BootSequence.OnOpenTutorial += ShowTutorial;
		ActivityToolBarScreen.OnOpenPhoto += DisplayPhotoScreen;
		PhotoButton.OnOpenPhoto += DisplayPhotoScreen;
		PhotoScreen.OnClosePhotoScreen += HidePhoto;
		PhotoScreen.OnOpenGalleryScreen += OpenGallery;
		Gallery.OnCloseGalleryScreen += HideGallery;

		// Converts pixels to canvas units, e.g. 1080 px at a scale factor of 2 gives 540.
		ScreenModel.width = Screen.width / canvas.scaleFactor;
		ScreenModel.height = Screen.height / canvas.scaleFactor;

		Statistics.LaunchTrackingSession();

		DisplayBootSequence();
	}

	/// Update: called during each frame
	private void Update() {
		// we emulate the behaviour of the physical back button on Android
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Checks run in order and the first match wins. On the landing screen while
			// disconnected, Escape toggles the quit popup. Otherwise it closes photo, gallery,
			// dancer card or JDTV; licenses goes back to the tutorial, the help wizard exits, an
			// open app popup closes, and any other screen returns to landing while disconnected.
			if (WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Disconnected
					&& _currentUIScreen.name == UIBuilderScript.Instance.landingScreenPrefab.name
					&& (appPopupLayer.GetComponent<PopupManager>().isEmpty() || this._exitPopupOpened)) {
				if (!this._exitPopupOpened) {
					this.ShowAppConfirmPopup();
				}
				else {
					this.DisplayAppPopupScreen(null);
					this._exitPopupOpened = false;
				}
			}
			else if (this._photoScreenOpened)  {
				// The close waits for end of frame and goes through the OnClosePhotoScreen event,
				// so HidePhoto runs as it would from the close button. The photobooth session is
				// then logged with the count of photos on disk.
				StartCoroutine(this.DelayedHidePhoto());
			}
			else if (this._galleryScreenOpened) {
				if (!BackButtonHandled)
					StartCoroutine(this.DelayedHideGallery());
			}
			else if (this.DancerCardScreenOpened) {
				DancerProfileManager.Instance.OnBack();
			}
			else if (this._jdtvScreenOpened) {
				JDTVScreenController.Instance.OnBack();
			}
			else if (this._currentUIScreen.tag == "LicensesScreen") {
				this.ShowTutorial();
			}
			else if (this._currentUIScreen.tag == "ConnectionWizard") {
				Transform Back = _currentUIScreen.transform.Find("Top Menu/Back");
				Back.GetComponent<ExitHelpWizardButton>().ExitHelpWizard();
			} else if (!appPopupLayer.GetComponent<PopupManager>().isEmpty()) {
				// Prefers the popup's own button tagged Back so its click handlers run. With no
				// such button the app popup layer is given null instead.
				bool handled = false;
				Button[] buttons = appPopupLayer.GetComponentsInChildren<Button>();
				foreach (Button button in buttons) {
					if (button.tag == "Back") {
						button.onClick.Invoke();
						handled = true;
						break;
					}
				}
				if (!handled)
					this.DisplayAppPopupScreen(null);
			} else if (WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Disconnected
					&& _currentUIScreen.name != UIBuilderScript.Instance.landingScreenPrefab.name) {
				this.DisplayLanding();
			}
		}
	}

	/// <summary>
	/// Mirrors every subscription from Start so static events do not keep calling a destroyed
	/// manager.
	/// </summary>
	private void OnDestroy() {
		WSManagerScript.Instance.OnUIMessageReceived -= this.UIMessageReceived;
		WSManagerScript.Instance.OnSetupMessageReceived -= this.SetupMessageReceived;
		WSManagerScript.Instance.OnEnableCarousel -= this.OnEnableCarousel;
		WSManagerScript.Instance.OnOpenPhoneKeyboard -= this.OnOpenPhoneKeyboard;
		WSManagerScript.Instance.OnShowPhotoToolbar -= this.OnShowPhotoToolbar;
		WSManagerScript.Instance.OnNewPhotoNotification -= this.OnNewPhotoNotification;
		PauseSliderScript.OnSlide -= this.SendCommand;
		SimpleButtonScript.OnPress -= this.SendCommand;
		AbstractItemScript.ItemTappedEvent -= this.ItemTapped;
		HomeButton.OnOpenHome -= DisplayHome;
		HomeButtonBack.OnHomeBack -= BackHome;
		BootSequence.OnOpenTutorial -= ShowTutorial;
		BootSequence.OnCloseBootSequence -= DisplayLanding;
		ActivityToolBarScreen.OnOpenPhoto -= DisplayPhotoScreen;
		PhotoButton.OnOpenPhoto -= DisplayPhotoScreen;
		PhotoScreen.OnClosePhotoScreen -= HidePhoto;
		PhotoScreen.OnOpenGalleryScreen -= OpenGallery;
		Gallery.OnCloseGalleryScreen -= HideGallery;
	}

	/// <summary>
	/// Runs each time the component is enabled. It sets the 30 fps target, keeps the screen from
	/// sleeping, and caches the UIBuilderScript on the same object for every later screen build.
	/// </summary>
	private void OnEnable() {
		//set fps frame rate
		this.SetTargetFramerate(false);
		//set fixed delta time
		Time.fixedDeltaTime = 10f;
		// disable sleeping
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// UI builder
		this._uiBuilder = this.GetComponent<UIBuilderScript>();
	}

	/// <summary>
	/// Shows the localized quit question as an error popup. Confirming quits the app; cancelling
	/// empties the app popup layer and resets the flag, so the next Escape asks again.
	/// </summary>
	private void ShowAppConfirmPopup() {
		string message = LocalizationManager.Instance.GetLocalizedString(12912, null);
		GameObject popup = this._uiBuilder.BuildErrorPopup(message);
		popup.GetComponent<ErrorPopupController>().setConfirmationHandler((bool validation) => {
				if (validation) {
					Application.Quit();
				} else {
					this.DisplayAppPopupScreen(null);
					this._exitPopupOpened = false;
				}
			}
		);
		this.DisplayAppPopupScreen(popup);
		this._exitPopupOpened = true;
	}

	/// <summary>
	/// The screen is recorded before the transition starts, so Update and carousel lookups already
	/// see it. Its name is reported to Statistics.
	/// </summary>
	public void DisplayUIScreen(GameObject newScreen, bool skipTransition = false) {
		this._currentUIScreen = newScreen;

		this.uiLayer.GetComponent<TransitionManager>().DisplayScreen(newScreen, skipTransition);
		Statistics.NewCurrentScreen(newScreen.name);
	}

	public void DisplayGamePopupScreen(GameObject newScreen) {
		this._currentGamePopupScreen = newScreen;
		this.gamePopupLayer.GetComponent<PopupManager>().DisplayScreen(newScreen);
	}

	/// <summary>
	/// A search popup hides its keyboard before anything is put on the waiting layer. Callers pass
	/// null when the overlay should be emptied.
	/// </summary>
	public void DisplayWaitingScreen(GameObject newScreen) {
		if (this._currentGamePopupScreen != null && this._currentGamePopupScreen.tag == "SearchFieldPopup") {
			this._currentGamePopupScreen.GetComponent<SearchPopup>().HideKeyboard();
		}
		this.waitingLayer.GetComponent<PopupManager>().DisplayScreen(newScreen);
	}

	public void DisplayAppPopupScreen(GameObject newScreen, float timeout = 0, bool skipTransitionBetweenScreens = false) {
		this.appPopupLayer.GetComponent<PopupManager>().DisplayScreen(newScreen, timeout, skipTransitionBetweenScreens);
	}

	public void PrepareScreenTransition() {
		this.uiLayer.GetComponent<TransitionManager>().PrepareScreenTransition();
	}

	/// <summary>
	/// The disabled-input screen is stored first, so a setup in the same message that turns input
	/// off already uses it. The UI screen goes on the game popup layer if the message marks it as a
	/// popup; inputSetup is applied last.
	/// </summary>
	private void UIMessageReceived(JSON message) {
		this._disabledSetupData = JSONParseHelper.GetDisabledSetup(message);
		// ui
		JSON uiSetup = JSONParseHelper.GetSetupData(message);
		if (uiSetup != null) {
			GameObject uiScreen = this._uiBuilder.BuildGenericScreen(uiSetup);
			if (!JSONParseHelper.IsPopup(message))
				this.DisplayUIScreen(uiScreen);
			else
				this.DisplayGamePopupScreen(uiScreen);
		}
		// setup
		JSON setup = message.GetField("inputSetup");
		if (setup != null) {
			this.SetupMessageReceived(setup);
		}
	}

	/// <summary>
	/// With input enabled, the waiting overlay is emptied and the carousel on the current screen
	/// (or on the game popup when applyOnPopup is set) is focused at the row, item and action from
	/// the message. With input disabled, the stored disabled screen covers the UI as a waiting
	/// overlay.
	/// </summary>
	private void SetupMessageReceived(JSON setupMessage) {
		bool inputSetupEnabled = JSONParseHelper.InputSetupEnabled(setupMessage);
		bool applyOnPopup = JSONParseHelper.ApplyOnPopup(setupMessage);
		if (inputSetupEnabled) {
			this.DisplayWaitingScreen(null);

			Carousel.Carousel currentCarousel = null;
			if (applyOnPopup) {
				if (this._currentGamePopupScreen != null) {
					currentCarousel = this._currentGamePopupScreen.GetComponentInChildren<Carousel.Carousel>();
				}
			}
			else {
				if (this._currentUIScreen != null) {
					currentCarousel = this._currentUIScreen.GetComponentInChildren<Carousel.Carousel>();
				}
			}
			if (currentCarousel != null) {
				int preselectedRow = JSONParseHelper.GetPreselectedRow(setupMessage);
				int preselectedItem = JSONParseHelper.GetPreselectedItem(setupMessage);
				int preselectedAction = JSONParseHelper.GetPreselectedAction(setupMessage);

				currentCarousel.SetupFocus(preselectedRow, preselectedItem, preselectedAction);
			}
		}
		else {
			GameObject uiScreen = this._uiBuilder.BuildGenericScreen(this._disabledSetupData);
			this.DisplayWaitingScreen(uiScreen);
		}
	}

	/// <summary>
	/// Uses the same carousel lookup as SetupMessageReceived. If the targeted screen is absent or
	/// has no carousel, the call does nothing.
	/// </summary>
	private void OnEnableCarousel(bool enabled, bool applyOnPopup) {
		Carousel.Carousel currentCarousel = null;
		if (applyOnPopup) {
			if (this._currentGamePopupScreen != null) {
				currentCarousel = this._currentGamePopupScreen.GetComponentInChildren<Carousel.Carousel>();
			}
		}
		else {
			if (this._currentUIScreen != null) {
				currentCarousel = this._currentUIScreen.GetComponentInChildren<Carousel.Carousel>();
			}
		}
		if (currentCarousel != null) {
			currentCarousel.SetEnabled(enabled);
		}
	}

	/// <summary>
	/// Photo and gallery both go on the app popup layer with the transition between screens
	/// skipped.
	/// </summary>
	private void DisplayPhotoScreen() {
		this._photoScreenOpened = true;
		GameObject photoScreen = this._uiBuilder.BuildPhotoScreen();
		this.DisplayAppPopupScreen(photoScreen, 0, true);
	}

	public IEnumerator DelayedHidePhoto() {
		yield return new WaitForEndOfFrame();
		PhotoScreen.OnClosePhotoScreen();
		Statistics.ClosePhotoboothSession(PhotoManager.Instance.GetPhotoNumberOnDisk());
	}
	private void HidePhoto() {
		this.DisplayAppPopupScreen(null);
		this._photoScreenOpened = false;
	}

	/// <summary>
	/// The gallery replaces the photo screen, so the photo flag is cleared and Escape now routes to
	/// the gallery.
	/// </summary>
	private void OpenGallery() {
		this._galleryScreenOpened = true;
		GameObject galleryScreen = this._uiBuilder.BuildGalleryScreen();
		this.DisplayAppPopupScreen(galleryScreen, 0, true);
		this._photoScreenOpened = false;
	}

	/// <summary>
	/// Waits for end of frame like DelayedHidePhoto before closing the gallery.
	/// </summary>
	private IEnumerator DelayedHideGallery() {
		yield return new WaitForEndOfFrame();
		this.HideGallery();
	}
	/// <summary>
	/// Closing the gallery builds a fresh photo screen, which sets the photo flag again.
	/// </summary>
	private void HideGallery() {
		this._galleryScreenOpened = false;
		this.DisplayPhotoScreen();		  
	}

	/// <summary>
	/// This is the first screen, so it is shown without a transition.
	/// </summary>
	private void DisplayBootSequence() {
		GameObject bootScreen = this._uiBuilder.BuildBootSequence();

		this.DisplayUIScreen(bootScreen, true);
	}

	public void DisplayLanding() {
		GameObject landingScreen = this._uiBuilder.BuildLandingScreen();

		this.DisplayUIScreen(landingScreen);
	}
	
	public void ShowControllerTutorial() {
		GameObject screen = this._uiBuilder.BuildControllerTutorialScreen();
		this.DisplayUIScreen(screen);
	}

	/// <summary>
	/// The home button opens the manual IP screen through ConnectionManager rather than a screen
	/// built here.
	/// </summary>
	private void DisplayHome() {
		ConnectionManager.Instance.ShowManualIPScreen(true);
	}

	private void BackHome() {
		GameObject landingScreen = this._uiBuilder.BuildLandingScreen();
		this.DisplayUIScreen(landingScreen);
	}

	public void ShowTutorial() {
		GameObject tutorialScreen = this._uiBuilder.BuildTutorialScreen();
		this.DisplayUIScreen(tutorialScreen);
	}

	public void ShowLicenses() {
		GameObject screen = this._uiBuilder.BuildLicenseScreen();
		this.DisplayUIScreen(screen);
	}

	/// <summary>
	/// Tap and button paths both forward their command JSON to the socket unchanged.
	/// </summary>
	private void ItemTapped(ItemAction action) {
		WSManagerScript.Instance.Send(action.command);
	}
	private void SendCommand(JSON command) {
		WSManagerScript.Instance.Send(command);
	}
	
	private void OnOpenPhoneKeyboard(bool isPassword) {
		GameObject searchField = this._uiBuilder.BuildSearchFieldPopup(isPassword);

		this.DisplayGamePopupScreen(searchField);
	}

	/// <summary>
	/// Toggles the toolbar object held by UIBuilderScript directly; it is not a screen on any
	/// layer.
	/// </summary>
	private void OnShowPhotoToolbar(bool isEnabled) {
		UIBuilderScript.Instance.activityToolBarPrefab.SetActive(isEnabled);
	}

	/// <summary>
	/// Scoring raises the target to 60 fps; everything else runs at 30.
	/// </summary>
	public void SetTargetFramerate( bool isScoring = false) {
		Application.targetFrameRate = (isScoring) ? 60 : 30;
	}

	private void OnNewPhotoNotification(KeyValuePair<string, string> photoLocation)
	{
		// The download runs as a coroutine on this component, so it stops if this object is
		// destroyed or deactivated.
		StartCoroutine(PhotoManager.Instance.DownloadPhotoFromConsole(photoLocation));
	}

	/// <summary>
	/// Statistics timers are suspended while the app is paused and resumed when it returns.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus)
		{
			Statistics.SuspendTimers();
		}
		else
		{
			Statistics.ResumeTimers();
		}
	}
}

}
