/*
 * Draws an immediate-mode debug menu on the object that also holds a PlaygroundInitializer. While
 * logged out, a tap anywhere starts authentication. Once logged in, and while no flow is open, it
 * shows a greeting and buttons for logout, application-used and metadata requests. A friends
 * button is always drawn. The static constructor hooks the initializer's start and destroy so that
 * the nested EventHandler is registered and unregistered with the events client. That handler
 * writes the menu's login and first-party fields and pauses time while a flow is open. Each button
 * stores a pending future in a field, and Update polls it every frame, shows a timed message, then
 * disposes it and clears the field.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Playground;
using UbiServices;
using Facade = Playground.Facade;

public class PlaygroundMenu : MonoBehaviour
{
    /// <summary>
    /// Writes straight into the owning menu's private fields, since a nested class can reach them.
    /// </summary>
    public class EventHandler : EventHandlerInterface
    {
        private PlaygroundMenu m_playgroundMenu;

        public EventHandler(PlaygroundMenu playgroundMenu)
        {
            m_playgroundMenu = playgroundMenu;
            // Starts true so the logged-in controls can show before any flow has opened.
            FlowClosed = true;
        }

        public bool FlowClosed { get; set; }

        public override void OnAuthenticationSucceeded(Playground.Credentials credentials)
        {
            Debug.Log("[Playground Event]: User logged in with credentials: " + credentials.GetCredentialsType().ToString());
            // The profile is requested only if the facade confirms the login, and GetUplayProfile
            // skips it while an earlier request is still pending.
            if (m_playgroundMenu.IsAuthenticated() == true)
            {
                m_playgroundMenu.loggedIn = true;
                m_playgroundMenu.GetUplayProfile();
            }
        }

        public override void OnFirstPartyConnected(Playground.AccountType accountType, string firstPartyId)
        {
            m_playgroundMenu.firstPartyName = firstPartyId;
            m_playgroundMenu.firstPartyAccountType = accountType;
        }

        public override void OnLogoutSucceeded()
        {
            m_playgroundMenu.loggedIn = false;
            m_playgroundMenu.firstPartyName = null;
            // Resetting to the default account type makes OnGUIAuthInfo take its default case,
            // which clears the first-party name.
            m_playgroundMenu.firstPartyAccountType = AccountType.AccountType_Uplay;
        }

        public override void OnFlowOpened(Playground.Flows flow)
        {
            FlowClosed = false;

            // A time scale of 0 also makes Time.deltaTime 0, so output messages stop counting down
            // until the flow closes and the scale returns to 1.
            Time.timeScale = 0f;
        }

        public override void OnFlowClosed(Playground.Flows flow, bool flowClosedOnHardwareBackButton)
        {
            Debug.Log("[Playground Event]: Flow closed !!");

            FlowClosed = true;

            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Runs once for the type. The static handlers find the menu with GetComponent on the
    /// initializer, so the menu must sit on the same GameObject.
    /// </summary>
    static PlaygroundMenu()
    {
        PlaygroundInitializer.OnPostPlaygroundStart += OnPostPlaygroundStart;
        PlaygroundInitializer.OnPrePlaygroundDestroy += OnPrePlaygroundDestroy;
    }

    static void OnPostPlaygroundStart(PlaygroundInitializer initializer)
    {
        if (initializer != null && initializer.PlaygroundFacade != null)
        {
            PlaygroundMenu menu = initializer.GetComponent<PlaygroundMenu>();

            if (menu != null)
            {
                initializer.PlaygroundFacade.GetEventsClient().RegisterEventCallback(menu.eventHandler);
            }
        }
    }

    static void OnPrePlaygroundDestroy(PlaygroundInitializer initializer)
    {
        if (initializer != null && initializer.PlaygroundFacade != null)
        {
            PlaygroundMenu menu = initializer.GetComponent<PlaygroundMenu>();

            if (menu != null)
            {
                initializer.PlaygroundFacade.GetEventsClient().UnregisterEventCallback(menu.eventHandler);

                List<System.IDisposable> disposableInteraces = new List<System.IDisposable>()
                {
                    menu.m_flowEventHandler
                };
                // Null entries are skipped, so a menu whose handler was never created disposes
                // nothing.
                disposableInteraces.Where(d => d != null).ToList().ForEach(d => d.Dispose());
            }
        }
    }

    /// <summary>
    /// Created lazily, so registration and unregistration both get the same instance.
    /// </summary>
    EventHandler eventHandler
    {
        get
        {
            if (m_flowEventHandler == null)
            {
                m_flowEventHandler = new EventHandler(this);
            }

            return m_flowEventHandler;
        }
    }

    void Awake()
    {
        playgroundInitializer = GetComponent<PlaygroundInitializer>();
    }

    void LaunchAuthentication()
    {
        playgroundInitializer.LaunchAuthentication();
        // Clears any earlier result message when a new login starts.
        ClearOutput();
    }

    bool IsAuthenticated()
    {
        Facade facade = playgroundInitializer.PlaygroundFacade;
        // With no facade, this counts as not authenticated.
        return (facade != null) ? facade.GetAuthenticationClient().IsAuthenticated() : false;
    }

    void Logout()
    {
        Facade facade = playgroundInitializer.PlaygroundFacade;
        if(facade != null)
        {
            AuthenticationClient authClient = facade.GetAuthenticationClient();
            logoutFuture = authClient.Logout();
        }
    }

    void GetUplayProfile()
    {
        Facade facade = playgroundInitializer.PlaygroundFacade;
        // The null check on the future stops a second request while one is pending.
        if (facade != null && getProfileFuture == null)
        {
            getProfileFuture = facade.GetProfileClient().GetUserProfile(new Playground.Guid(), 2u);
        }
    }

    SessionInfo GetSessionInfo()
    {
        if (playgroundInitializer.UbiservicesFacade != null)
        {
            return playgroundInitializer.UbiservicesFacade.getAuthenticationClient().getSessionInfo();
        }

        return null;
    }

    /// <summary>
    /// Centres the title and output at 600 wide and stacks the right-hand buttons upward from the
    /// bottom. On a 1920x1080 screen, each button has x = 1920 - 300 - 20 = 1600, and the y values
    /// for indices 0 to 3 are 1080 - 20 - (i+1)*145, giving 915, 770, 625 and 480.
    /// </summary>
    void RefreshMenu()
    {
        int width       = 300;
        int height      = 125;
        int margin      = 20;

        int panelIndex;

        // MENU_TITLE
        helloRect.Set((Screen.width / 2) - width, margin, 2 * width, height);

        // MENU_OUTPUT
        outputRect.Set((Screen.width / 2) - width, height + margin + margin, 2 * width, height);


        // LOGOUT
        panelIndex = 0;
        logoutRect.Set(Screen.width - width - margin, Screen.height - margin - (panelIndex + 1) * (height + margin), width, height);

        panelIndex++;
        // GET_APPLICATION_USED
        getApplicationUsedRect.Set(Screen.width - width - margin, Screen.height - margin - (panelIndex + 1) * (height + margin), width, height);

        panelIndex++;
        // APPLICATION_METADATA
        getApplicationMetadataRect.Set(Screen.width - width - margin, Screen.height - margin - (panelIndex + 1) * (height + margin), width, height);

        panelIndex++;
        // FRIENDS
        launchFriendsRect.Set(Screen.width - width - margin, Screen.height - margin - (panelIndex + 1) * (height + margin), width, height);

        panelIndex++;
    }

    void OnGUI()
    {
        // Null when Awake found no initializer on this object; nothing is drawn then.
        if(playgroundInitializer == null)
        {
            return;
        }
        
        RefreshMenu();

        OnGUIExit();

        OnGUITap();
        // Both calls test loggedIn in opposite ways, so only one of them acts in a given pass.
        OnLoggedIn();

        OnGUIOutput();
        
        OnGUIFriends();
    }

    void OnLoggedIn()
    {
        if(loggedIn && eventHandler.FlowClosed)
        {
            OnGUIAuthInfo();
            OnGUILogout();
            OnGUIGetApplicationUsed();
            OnGUIGetApplicationMetadata();
        }
    }

    void OnGUITap()
    {
        if(loggedIn)
        {
            return;
        }

        switch (Event.current.type)
        {
        case EventType.MouseDown:
            {
                if(playgroundInitializer.PlaygroundFacade != null)
                {
                    LaunchAuthentication();
                }

                // Use() marks the mouse-down as consumed so that later controls in this pass
                // ignore it. This happens even when no facade exists to start a login.
                Event.current.Use();
                break;
            }
        default:
            {
                break;
            }
        }
    }

    void OnGUILogout()
    {
        // The label switches to a pending text while a logout request is stored.
        if (GUI.Button(logoutRect, (logoutFuture == null) ? "<size=20>Logout </size>" : "<size=20>Logging out... </size>"))
        {
            Facade facade = playgroundInitializer.PlaygroundFacade;

            // A logout is started only while the session has not expired.
            if (facade != null && (!facade.GetAuthenticationClient().IsSessionExpired()))
            {
                Logout();
            }
        }
    }

    void OnGUIExit()
    {
        if (playgroundInitializer.PlaygroundFacade == null)
        {
            return;
        }
    }

    void OnGUIAuthInfo()
    {
        string helloMsg = null;

        // The skin's Label style is shared, so the colour, alignment and size set here carry over
        // to other labels drawn with that style.
        GUIStyle style = GUI.skin.GetStyle("Label");

        switch (firstPartyAccountType)
        {
        case AccountType.AccountType_Steam:
            {
                style.normal.textColor = Color.green;
                break;
            }
        case AccountType.AccountType_SonyNetwork:
            {
                style.normal.textColor = Color.cyan;
                break;
            }
        case AccountType.AccountType_Facebook:
            {
                style.normal.textColor = Color.blue;
                break;
            }
        default:
            {
                // Every other account type, including the default set at logout, clears the name,
                // so no "from" part is added.
                firstPartyName = string.Empty;
                break;
            }
        }

        // A pending request shows the waiting text. Once the request is gone, a missing name or id
        // shows the failure text, so a failed profile request leads there.
        if (getProfileFuture != null)
        {
            helloMsg = "Retrieving uplay profile...";
        }
        else if (uplayProfileName != null && uplayProfileId != null)
        {
            helloMsg = "Hello " + uplayProfileName + " - " + uplayProfileId;

            if (firstPartyName != string.Empty)
            {
                // The account type's name, without the enum's "AccountType_" prefix.
                helloMsg += " from " + firstPartyAccountType.ToString().Substring("AccountType_".Length) + "(" + firstPartyName + ")";
            }
        }
        else
        {
            helloMsg = "Failed to retrieve uplay profile!";
        }

        if (helloMsg != null)
        {
            style.alignment = TextAnchor.UpperCenter;
            style.fontSize = 20;

            GUI.Label(helloRect, helloMsg, style);
        }
    }

    void OnGUIGetApplicationUsed()
    {
        // Pressing again while a request is pending starts no other one.
        if (GUI.Button(getApplicationUsedRect, (getApplicationUsedFuture == null) ? "<size=20>Get Application Used</size>" : "<size=20>Requesting...</size>") && getApplicationUsedFuture == null)
        {
            Facade facade = playgroundInitializer.PlaygroundFacade;
            getApplicationUsedFuture = facade.GetApplicationClient().GetApplicationUsed();
        }
    }

    void OnGUIGetApplicationMetadata()
    {
        // Same pattern, with the stored metadata result acting as the pending flag.
        if (GUI.Button(getApplicationMetadataRect, (getApplicationMetadataResult == null) ? "<size=20>US: Get Application MetaData</size>" : "<size=20>Requesting...</size>") && getApplicationMetadataResult == null)
        {
            UbiServices.ApplicationClient.ApplicationsFilter appsFilter = new UbiServices.ApplicationClient.ApplicationsFilter();

            getApplicationMetadataResult = playgroundInitializer.UbiservicesFacade.getApplicationClient().getMetadata(appsFilter);
        }
    }

    void OnGUIFriends()
    {
        if (GUI.Button(launchFriendsRect, "<size=20>Friends</size>"))
        {
            playgroundInitializer.LaunchFriends();
        }
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Uses Android's Java bridge; on Android, Escape is the back button, and this sends
            // the app to the background instead of quitting it.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

            jo.Call<bool>("moveTaskToBack", true);
        }


        // Each poll disposes its future and clears the field once it finishes, which restores the
        // button label.
        UpdateGetApplicationUsed();
        UpdateGetApplicationMetadata();
        UpdateLogout();
        UpdateGetProfile();

        UpdateOutput();
    }

    void UpdateGetProfile()
    {
        // On failure, the profile name and id keep their earlier values, which are null if no
        // fetch ever succeeded.
        if (getProfileFuture != null && getProfileFuture.IsProcessing() == false)
        {
            if (getProfileFuture.HasSucceeded() == true)
            {
                // The using block disposes the profile after its two strings are read.
                using (UplayProfile uplayProfile = getProfileFuture.GetResult())
                {
                    uplayProfileName = uplayProfile.usProfile.nameOnPlatform;
                    uplayProfileId = uplayProfile.usProfile.profileId.GetString();
                }
            }

            getProfileFuture.Dispose();
            getProfileFuture = null;
        }
    }

    void UpdateGetApplicationUsed()
    {
        if (UpdateAsyncInterface(getApplicationUsedFuture, "Get application used success!", "Get application used failed:") == true)
        {
            getApplicationUsedFuture.Dispose();
            getApplicationUsedFuture = null;
        }
    }

    void UpdateGetApplicationMetadata()
    {
        if (getApplicationMetadataResult != null && getApplicationMetadataResult.isProcessing() == false)
        {
            if (getApplicationMetadataResult.hasSucceeded() == true)
            {
                ShowOutput("Get application metadata success!", 3f);
            }
            else if (getApplicationMetadataResult.hasFailed() == true)
            {
                ShowOutput("Get application metadata failed: " + getApplicationMetadataResult.getError().m_description.getUtf8(), 10f);
            }

            getApplicationMetadataResult.Dispose();
            getApplicationMetadataResult = null;
        }
    }

    void UpdateLogout()
    {
        if (UpdateAsyncInterface(logoutFuture, "Logout Succeed !", "Logout failed:"))
        {
            logoutFuture.Dispose();
            logoutFuture = null;
        }
    }

    /// <summary>
    /// Returns true only for a future that has finished and succeeded or failed; the caller then
    /// disposes it. Null, pending, or finished with neither status returns false, and the future
    /// stays stored.
    /// </summary>
    bool UpdateAsyncInterface(AsyncInterface future, string success, string error)
    {
        if (future != null && (future.IsProcessing() == false))
        {

            if (future.HasSucceeded() == true)
            {
                // An empty success text shows no message but still counts as finished.
                if (success.Length > 0)
                {
                    ShowOutput(success, 3f);
                }
                
                return true;
            }

            if (future.HasFailed() == true)
            {
                // Failures stay on screen for 10 seconds, successes for 3.
                ShowOutput(error + future.GetError().description, 10f);

                return true;
            }
        }

        return false;
    }

    void ClearOutput()
    {
        // A null text hides the output label, and a zero duration stops the countdown.
        ShowOutput(null, 0.0f);
    }

    void ShowOutput(string output, float duration)
    {
        outputText = output;
        outputDuration = duration;
    }

    void OnGUIOutput()
    {
        if (outputText != null)
        {
            GUI.Label(outputRect, outputText);
        }
    }

    void UpdateOutput()
    {
        // A text with no positive duration stays until it is replaced. A 3-second message at 60
        // frames per second clears after about 180 frames.
        if (outputText != null && outputDuration > 0)
        {
            outputDuration -= Time.deltaTime;

            if (outputDuration < 0)
            {
                outputText = null;
            }
        }
    }

    private PlaygroundInitializer playgroundInitializer;

    private EventHandler    m_flowEventHandler          = null;

    private Rect launchFriendsRect = new Rect(0,0,0,0);

    //Get application used
    private FutureApplicationUsedVector getApplicationUsedFuture = null;
    private Rect getApplicationUsedRect = new Rect(0, 0, 0, 0);

    //Get application metadata
    private sdk_AsyncResult_Vector_ApplicationInfo getApplicationMetadataResult = null;
    private Rect getApplicationMetadataRect = new Rect(0, 0, 0, 0);

    // Logout
    private FutureVoid logoutFuture = null;

    private Rect logoutRect = new Rect(0, 0, 0, 0);
    private Rect helloRect = new Rect(0, 0, 0, 0);
    private Rect outputRect = new Rect(0, 0, 0, 0);

    // First party
    private string firstPartyName;
    private AccountType firstPartyAccountType;

    // Uplay account
    private FutureUplayProfile getProfileFuture;
    private string uplayProfileName;
    private string uplayProfileId;

    /// <summary>
    /// Set by the event handler after a confirmed login and cleared on logout; it chooses between
    /// tap-to-login and the logged-in buttons.
    /// </summary>
    private bool loggedIn = false;

    private string outputText = null;
    /// <summary>
    /// Seconds left before outputText is cleared, counted down in UpdateOutput.
    /// </summary>
    private float outputDuration = 0f;
}
