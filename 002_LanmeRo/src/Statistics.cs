/// <summary>
/// Records usage analytics as static state. Each feature (wizard, photobooth, jdtv mode, controller
/// pairing, sharing and others) keeps session counters and start times in static fields and stores
/// lifetime totals in PlayerPrefs. Most public calls update their counters and build a LightJSON
/// payload, which AddHeadersAndSendEvent stamps with common headers before passing it to
/// OnlineEngine.Tracking.SendEvent. LaunchTrackingSession fills those headers, so it belongs before
/// other calls, and each feature's Launch method must run before its Close method reads the start
/// time. SuspendTimers and ResumeTimers bank elapsed time across a pause so that session durations
/// leave it out.
/// </summary>
public static class Statistics {
	// --- Wizard --- //
	// Wizard session
	private static string     wizardLaunchMethod;
	/// <summary>
	/// Name of the most recent wizard screen; only the last one reaches the stop event.
	/// </summary>
	private static string     wizardScreenId;
	/// <summary>
	/// Count of NewWizardScreen calls since the wizard session started.
	/// </summary>
	private static int        wizardScreenNumber;
	/// <summary>
	/// Empty means not yet chosen; the first non-empty value set during a session is kept.
	/// </summary>
	private static string     wizardPairingMethod;
	
	// --- Photobooth/Discobooth --- //
	// Photobooth session
	// How the user entered through the photobooth
	private static string photoboothLaunchMethod;
	// This is the n-th time the user entered the photobooth
	private static int photoboothVisitNumber;
	// How many photos the user took in this session
	private static int photoboothPhotoNb;
	// When the user entered the photobooth
	private static System.DateTime photoboothLaunchTime;
	// How much time the user spent in the photobooth previously (e.g. if he went to the gallery, left the app, and came back)
	private static int photoboothTimeSpent;
	// How many times the user entered the gallery in this session
	private static int galleryVisitNumber;
	// How many times the user deleted a photo in this session
	private static int deletePhotoNumber;

	// Just dance TV
	// How many times the player entered the mode
	private static int jdtvVisitNumber;
	// The id of the video currently in the viewer
	private static string jdtvVideoName;
	// How many interactions the player had in this session
	private static int interactionNumber;
	// When the player launched this mode
	private static System.DateTime jdtvLaunchTime;
	// How much time the player spent in JDTV previously (e.g. if he left the app, and came back)
	private static int jdtvTimeSpent;

	// --- Sharing --- //
	// How many smh the player has shared in this session
	private static int shareNumber;

	// --- Pairing --- //
	// Which device the player tried to connect to pair
	private static string pairingDevice;
	// Which JD title the player tried to connect to
	private static string pairingTitle;
	// When the player launched this session
	private static System.DateTime pairingLaunchTime;
	// How much time the player spent previously
	private static int pairingTimeSpent;

	// Current Screen
	private static int screenNumber;
	/// <summary>
	/// Current screen name with clone suffixes removed, sent as the screen header on every event.
	/// </summary>
	private static string screenName;

	// Session
	// How many times did the user launch the app
	private static int sessionNumber;
	// What is the device model
	private static string deviceModel;
	// What is the OS
	private static string operatingSystem;
	// What is the current version of the app
	private static string applicationVersion;
	// What is the player's country
	private static string country;


	#region Wizard

	/// <summary>
	/// Clears the screen and pairing-method state so that counts from an earlier wizard run never
	/// carry into this one. It then sends the start event carrying only the launch method plus the
	/// headers.
	/// </summary>
	public static void LaunchWizardSession(string launchMethod) {
		wizardLaunchMethod = launchMethod;
		wizardScreenId     = string.Empty;
		wizardScreenNumber = 0;
		wizardPairingMethod = string.Empty;

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"launchMethod", wizardLaunchMethod}
		});

		AddHeadersAndSendEvent("wizard.pairing.start", eventToSend);
	}

	public static void NewWizardScreen(string newScreenName) {
		wizardScreenId = newScreenName;
		wizardScreenNumber++;
	}

	/// <summary>
	/// Later calls are ignored once a method is recorded, until LaunchWizardSession clears it.
	/// </summary>
	public static void SetWizardPairingMethod(string method) {
		if (string.IsNullOrEmpty(wizardPairingMethod)) {
			wizardPairingMethod = method;
		} 
	}
	
	/// <summary>
	/// Falls back to the close reason when no method was recorded, renames a successful connection,
	/// and writes the result back to the field. For example, with nothing set and closeReason
	/// "ConnectionSucceed", the result is "TutoNeeded".
	/// </summary>
	private static string GetWizardPairingMethod(string closeReason) {
		if (string.IsNullOrEmpty(wizardPairingMethod)) {
			wizardPairingMethod = closeReason;
		} 
		
		if (wizardPairingMethod == "ConnectionSucceed")
		{
			wizardPairingMethod = "TutoNeeded";
		}
		
		return wizardPairingMethod;
	}

	/// <summary>
	/// Reads the wizard counters without resetting them; the pairing method is resolved while the
	/// payload is being built.
	/// </summary>
	public static void CloseWizardSession(string closeReason, bool connectionSucceeded) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"launchMethod",     wizardLaunchMethod},
			{"wizardScreenId",   wizardScreenId},
			{"wizardScreenNb",   wizardScreenNumber},
			{"closedWizard",     closeReason},
			{"pairingSuccessful", connectionSucceeded},
			{"pairingMethod",    GetWizardPairingMethod(closeReason)}
		});

		AddHeadersAndSendEvent("wizard.pairing.stop", eventToSend); 
	}

	#endregion

	#region Photobooth

	/// <summary>
	/// Session counters restart at zero, while photoboothVisitNumber keeps rising for the life of
	/// the process and the PlayerPrefs total survives restarts. For example, a third visit this run
	/// with 10 stored gives visitNb 3 and totalVisitNb 11.
	/// </summary>
	public static void LaunchPhotoboothSession(string launchMethod) {
		photoboothPhotoNb = 0;
		photoboothLaunchMethod = launchMethod;
		photoboothVisitNumber++;
		photoboothLaunchTime = System.DateTime.Now;
		photoboothTimeSpent = 0;
		galleryVisitNumber = 0;
		deletePhotoNumber = 0;

		// Read, add one and write back, so the stored total counts every launch across app runs.
		int totalVisits = UnityEngine.PlayerPrefs.GetInt("PhotoboothVisitsTotal", 0) + 1;
		UnityEngine.PlayerPrefs.SetInt("PhotoboothVisitsTotal", totalVisits);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"launchMethod", photoboothLaunchMethod},
			{"visitNb",      photoboothVisitNumber},
			{"totalVisitNb", totalVisits}
		});

		AddHeadersAndSendEvent("photobooth.start", eventToSend);
	}

	/// <summary>
	/// Increments both the session photo count and the persisted total before reporting them, so
	/// the first photo reports photoNb 1.
	/// </summary>
	public static void TakePhotoboothPicture(int propId, string photoName) {
		photoboothPhotoNb++;
		int photosTaken = UnityEngine.PlayerPrefs.GetInt("PhotoboothPhotosTotal", 0) + 1;
		UnityEngine.PlayerPrefs.SetInt("PhotoboothPhotosTotal", photosTaken);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"launchMethod",       photoboothLaunchMethod},
			{"accessoryUsedId",    propId},
			{"photoName",          photoName},
			{"photoNb",            photoboothPhotoNb},
			{"totalPhotoNb",       photosTaken}
		});

		AddHeadersAndSendEvent("photobooth.picture.taken", eventToSend);
	}

	/// <summary>
	/// Reports a received photo without touching any counter.
	/// </summary>
	public static void ReceivePhotoboothPicture(string photoName) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"photoName", photoName}
		});

		AddHeadersAndSendEvent("photobooth.picture.received", eventToSend);
	}

	/// <summary>
	/// Only counted here; the value is reported by ClosePhotoboothSession.
	/// </summary>
	public static void EnterGallery() {
		galleryVisitNumber++;
	}

	/// <summary>
	/// Like EnterGallery, this is counted silently for the stop event.
	/// </summary>
	public static void DeletePhoto() {
		deletePhotoNumber++;
	}

	/// <summary>
	/// Duration is the seconds since launch or the last ResumeTimers, truncated by the int cast,
	/// plus the seconds banked by SuspendTimers. For example, 30 banked and 45.9 elapsed gives 75.
	/// The photoNb argument is sent as galleryPhotoNb, separate from the session photo counter.
	/// </summary>
	public static void ClosePhotoboothSession(int photoNb) {
		System.TimeSpan currentSessionTime = System.DateTime.Now - photoboothLaunchTime;

		int timeSpentOnLastSession = (int)currentSessionTime.TotalSeconds + photoboothTimeSpent;
		int totalTimeSpent = UnityEngine.PlayerPrefs.GetInt("PhotoboothTimeSpentTotal", 0) + timeSpentOnLastSession;
		UnityEngine.PlayerPrefs.SetInt("PhotoboothTimeSpentTotal", totalTimeSpent);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"launchMethod",       photoboothLaunchMethod},
			{"photoNb",            photoboothPhotoNb},
			{"totalPhotoNb",       UnityEngine.PlayerPrefs.GetInt("PhotoboothPhotosTotal", 0)},
			{"timeSpent",          timeSpentOnLastSession},
			{"totalTimeSpent",     totalTimeSpent},
			{"galleryVisitNb",     galleryVisitNumber},
			{"deleteNb",           deletePhotoNumber},
			{"galleryPhotoNb",     photoNb}
		});

		AddHeadersAndSendEvent("photobooth.stop", eventToSend);
	}

	#endregion

	#region Just Dance TV

	/// <summary>
	/// Follows the photobooth launch pattern: session interactions and banked time reset, while the
	/// in-process visit count and the stored total each grow by one.
	/// </summary>
	public static void LaunchJdtvSession() {
		interactionNumber = 0;
		jdtvLaunchTime = System.DateTime.Now;
		jdtvTimeSpent = 0;
		jdtvVisitNumber++;

		int totalVisits = UnityEngine.PlayerPrefs.GetInt("JdtvVisitsTotal", 0) + 1;
		UnityEngine.PlayerPrefs.SetInt("JdtvVisitsTotal", totalVisits);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"visitNb",      jdtvVisitNumber},
			{"totalVisitNb", totalVisits}
		});

		AddHeadersAndSendEvent("jdtv.start", eventToSend);
	}

	/// <summary>
	/// The visit total is read back from PlayerPrefs, so it matches what LaunchJdtvSession last
	/// stored.
	/// </summary>
	public static void JdtvInteraction(string interactionType, string videoUgcId) {
		interactionNumber++;
		int interactions = UnityEngine.PlayerPrefs.GetInt("JdtvInteractionsTotal", 0) + 1;
		UnityEngine.PlayerPrefs.SetInt("JdtvInteractionsTotal", interactions);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"interaction",     interactionType},
			{"videoUgcId",      videoUgcId},
			{"visitNb",         jdtvVisitNumber},
			{"totalVisitNb",    UnityEngine.PlayerPrefs.GetInt("JdtvVisitsTotal", 0)},
			{"interactionNb",   interactionNumber},
			{"totalInteractionNb", interactions}
		});

		AddHeadersAndSendEvent("jdtv.action", eventToSend);
	}

	/// <summary>
	/// Computes the duration the same way as ClosePhotoboothSession and adds it to the stored jdtv
	/// time total.
	/// </summary>
	public static void CloseJdtvSeesion() {
		System.TimeSpan currentSessionTime = System.DateTime.Now - jdtvLaunchTime;

		int timeSpentOnLastSession = (int)currentSessionTime.TotalSeconds + jdtvTimeSpent;
		int totalTimeSpent = UnityEngine.PlayerPrefs.GetInt("JdtvTimeSpentTotal", 0) + timeSpentOnLastSession;
		UnityEngine.PlayerPrefs.SetInt("JdtvTimeSpentTotal", totalTimeSpent);
		
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"interactionNb", interactionNumber},
			{"totalInteractionNb", UnityEngine.PlayerPrefs.GetInt("JdtvInteractionsTotal", 0)},
			{"timeSpent", timeSpentOnLastSession},
			{"totalTimeSpent", totalTimeSpent}
		});

		AddHeadersAndSendEvent("jdtv.stop", eventToSend);
	}

	#endregion
	
	#region Sharing

	/// <summary>
	/// Nothing in this class resets shareNumber, so nbShare counts shares since the process
	/// started, while totalNbShare persists across runs.
	/// </summary>
	public static void ShareAction(string contentType, string id, string feature) {
		shareNumber++;
		int totalShare = UnityEngine.PlayerPrefs.GetInt("ShareTotal", 0) + 1;
		UnityEngine.PlayerPrefs.SetInt("ShareTotal", totalShare);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"contentType",   contentType},
			{"contentID",     id},
			{"feature",       feature},
			{"nbShare",       shareNumber}, 
			{"totalNbShare",  totalShare}
		});

		AddHeadersAndSendEvent("content.share", eventToSend);
	}

	#endregion

	#region Pairing

	/// <summary>
	/// The title label joins a fixed prefix with the game version number. A null deviceName or
	/// titleId becomes an explicit JSON null.
	/// </summary>
	public static void LaunchJdControllerSession(string platform, string deviceName, string deviceIp, int gameVersion, string titleId, int protocolVersion) {
		pairingDevice = platform;
		pairingTitle = "Just Dance " + gameVersion;
		pairingLaunchTime = System.DateTime.Now;
		pairingTimeSpent = 0;

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"pairingDevice",   pairingDevice},
			{"pairingName",     deviceName == null ? new LightJSON.JSON(LightJSON.JSON.ValueType.NULL) : new LightJSON.JSON(deviceName)},
			{"pairingIP",       deviceIp},
			{"pairingTitle",    pairingTitle},
			{"pairingProtocolVersion", protocolVersion},
			{"pairingSKU",      titleId == null ? new LightJSON.JSON(LightJSON.JSON.ValueType.NULL) : new LightJSON.JSON(titleId)}
		});

		AddHeadersAndSendEvent("jdController.start", eventToSend);
	}

	/// <summary>
	/// Uses the same duration formula as the other Close methods, accumulated under its own
	/// PlayerPrefs key; the device and title come from the last launch.
	/// </summary>
	public static void CloseJdControllerSession() {
		System.TimeSpan currentSessionTime = System.DateTime.Now - pairingLaunchTime;

		int timeSpentOnLastSession = (int)currentSessionTime.TotalSeconds + pairingTimeSpent;
		int totalTimeSpent = UnityEngine.PlayerPrefs.GetInt("PairingTimeTotal", 0) + timeSpentOnLastSession;
		UnityEngine.PlayerPrefs.SetInt("PairingTimeTotal", totalTimeSpent);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"pairingDevice",  pairingDevice},
			{"pairingTitle",   pairingTitle},
			{"timeSpent",      timeSpentOnLastSession},
			{"totalTimeSpent", totalTimeSpent}
		});

		AddHeadersAndSendEvent("jdController.stop", eventToSend);
	}

	#endregion

	#region Edition

	/// <summary>
	/// Sends the card's starting values without keeping any state.
	/// </summary>
	public static void LaunchEditDancerCardSession(string action, string nickname, int idSkin, int idAvatar) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"action",   action},
			{"nickname", nickname},
			{"skin",     idSkin},
			{"avatar",   idAvatar}
		});

		AddHeadersAndSendEvent("dancercard.start", eventToSend);
	}

	public static void CloseEditDancerCardSession(string newNickname, int newSkin, int newAvatar) {
		// The unchanged case is a null nickname with skin and avatar both -1; any other value
		// counts as a change, so (null, 3, -1) gives true.
		bool hasModifiedDancerCard = !(newNickname == null && newSkin == -1 && newAvatar == -1);

		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"hasModifiedDancerCardID",  hasModifiedDancerCard},
			{"newNickname", newNickname == null ? new LightJSON.JSON(LightJSON.JSON.ValueType.NULL) : new LightJSON.JSON(newNickname)},
			{"newSkin",     newSkin},
			{"newAvatar",   newAvatar}
		});

		AddHeadersAndSendEvent("dancercard.stop", eventToSend);
	}

	#endregion

	#region Notifications

	public static void PushNotificationLaunch(int notifId, string title) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"ID", notifId},
			{"title", title}
		});

		AddHeadersAndSendEvent("push.notifications", eventToSend);
	}

	#endregion

	#region Popup

	public static void CloseUpsell(string name, string action) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"PopUp_Name", name},
			{"Action", action}
		});

		AddHeadersAndSendEvent("popup.upsell", eventToSend);
	}

	#endregion

	#region Errors

	public static void ErrorEvent(string errorName) {
		var eventToSend = new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>(){
			{"errorId", errorName}
		});

		AddHeadersAndSendEvent("error", eventToSend);
	}

	#endregion

	#region General Session

	/// <summary>
	/// Starts the app-wide session. Screen tracking restarts, and the stored session number rises
	/// by one; the first run gives 1, since GetInt returns 0 when the key is missing. Device, OS,
	/// version and country are cached for the headers. No event is sent here.
	/// </summary>
	public static void LaunchTrackingSession() {
		screenNumber = 0;
		screenName = string.Empty;
		sessionNumber = UnityEngine.PlayerPrefs.GetInt("SessionNumber") + 1;
		UnityEngine.PlayerPrefs.SetInt("SessionNumber", sessionNumber);

		deviceModel = UnityEngine.SystemInfo.deviceModel;
		operatingSystem = UnityEngine.SystemInfo.operatingSystem;
		applicationVersion = UnityEngine.Application.version;

		#region Current Country

		// Requires the localization manager singleton to exist when this runs.
		country = LanmeRo.Localization.LocalizationManager.Instance.GetSystemCountry();

		#endregion
	}

	public static void NewCurrentScreen(string newScreen) {
		// Removes every "(Clone)" that Unity appends to instantiated object names, so
		// "Menu(Clone)" becomes "Menu".
		System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"\(Clone\)");
		screenName = rgx.Replace(newScreen, string.Empty);
		screenNumber++;

		// The payload is empty; screen and screenNb arrive through the common headers.
		AddHeadersAndSendEvent("screen.name", new LightJSON.JSON(new System.Collections.Generic.Dictionary<string, LightJSON.JSON>()));
	}

	/// <summary>
	/// Adds the headers onto the caller's JSON object in place, reading the cached session fields
	/// and the live connection type at send time.
	/// </summary>
	private static void AddHeadersAndSendEvent(string tag, LightJSON.JSON eventJson) {
		// These headers are to be had to every API call
		eventJson.SetField("sessionNb",          sessionNumber);
		eventJson.SetField("deviceModel",        deviceModel);
		eventJson.SetField("deviceOS",           operatingSystem);
		eventJson.SetField("screen",             screenName);
		eventJson.SetField("screenNb",           screenNumber);
		eventJson.SetField("connectionType",     GetInternetConnectionType());
		eventJson.SetField("appVersion",         applicationVersion);
		eventJson.SetField("country",            country);
		
		OnlineEngine.Tracking.SendEvent(tag, eventJson);
	}

	/// <summary>
	/// Any reachability value outside the three handled ones yields an empty string.
	/// </summary>
	private static string GetInternetConnectionType() {
		switch (UnityEngine.Application.internetReachability) {
			case UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork:
				return "WiFi";
			case UnityEngine.NetworkReachability.ReachableViaCarrierDataNetwork:
				return "Mobile Data";
			case UnityEngine.NetworkReachability.NotReachable:
				return "Not connected";
			default: 
				return string.Empty;
		}
	}

	/// <summary>
	/// Banks the seconds elapsed on all three clocks at once, whichever sessions are open.
	/// ResumeTimers has to follow before a Close call, or the interval before the pause is counted
	/// twice.
	/// </summary>
	public static void SuspendTimers()
	{
		jdtvTimeSpent += (int)(System.DateTime.Now - jdtvLaunchTime).TotalSeconds;
		photoboothTimeSpent += (int)(System.DateTime.Now - photoboothLaunchTime).TotalSeconds;
		pairingTimeSpent += (int)(System.DateTime.Now - pairingLaunchTime).TotalSeconds;
	}

	/// <summary>
	/// Restarts all three clocks at the current time, so the paused interval is left out of later
	/// durations.
	/// </summary>
	public static void ResumeTimers()
	{
		jdtvLaunchTime = System.DateTime.Now;
		photoboothLaunchTime = System.DateTime.Now;
		pairingLaunchTime = System.DateTime.Now;
	}

	#endregion
}
