using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using LanmeRo;
using LanmeRo.ConsoleConnection;
using LanmeRo.JDTV;
using LanmeRo.Localization;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Photo;
using LanmeRo.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The screens' jobs that need no console, on the start's scene: popups, the back key, help, localization, the wizard.
public class ScreenTests : ScreenScene
{
    private static string Loc(int id)
    {
        return LocalizationManager.Instance.GetLocalizedString(id);
    }

    private static GameObject AppPopup
    {
        get { return Shown(UI.appPopupLayer); }
    }

    // The phone's back key, as UIManagerScript.Update sees it in the next frame.
    private static void Back()
    {
        Input.PressKey(KeyCode.Escape);
        Frames(3);
    }

    private static bool Until(Func<bool> condition)
    {
        return PlayerLoop.Run(condition, 5);
    }

    [Fact]
    public void PopupLayersShowAndClearTheirScreensAndATimeoutClosesOne()
    {
        var layers = new (GameObject layer, Action<GameObject> display)[]
        {
            (UI.gamePopupLayer, UI.DisplayGamePopupScreen),
            (UI.waitingLayer, UI.DisplayWaitingScreen),
            (UI.appPopupLayer, screen => UI.DisplayAppPopupScreen(screen)),
        };
        foreach (var (layer, display) in layers)
        {
            var first = new GameObject("first");
            var second = new GameObject("second");
            display(first);
            Assert.True(Until(() => Shown(layer) == first));
            display(second);
            Assert.True(Until(() => Shown(layer) == second && first == null));
            display(null);
            Assert.True(Until(() => Shown(layer) == null && second == null));
        }

        var timed = new GameObject("timed");
        UI.DisplayAppPopupScreen(timed, 0.3f);
        Assert.True(Until(() => AppPopup == timed));
        Frames(2);
        Assert.Same(timed, AppPopup);
        Assert.True(Until(() => AppPopup == null));
    }

    [Fact]
    public void BackOnTheLandingScreenAsksToQuitClosesOnBackOrNoAndQuitsOnYes()
    {
        Use("errorPopupPrefab", ErrorPopup());
        UI.DisplayLanding();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        Back();
        var popup = AppPopup.GetComponent<ErrorPopupController>();
        Assert.Equal(Loc(12912), popup.title);
        Back();
        Assert.True(Until(() => AppPopup == null));

        Back();
        Assert.NotNull(AppPopup);
        AppPopup.GetComponent<ErrorPopupController>().noButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(Until(() => AppPopup == null));

        Back();
        var quit = typeof(PlayerLoop).GetField("QuitRequested", BindingFlags.NonPublic | BindingFlags.Static);
        AppPopup.GetComponent<ErrorPopupController>().yesButton.GetComponent<Button>().onClick.Invoke();
        Assert.True((bool)quit.GetValue(null));
        // The test process goes on: the stand-in's quit is undone, and back closes the popup.
        quit.SetValue(null, false);
        Back();
        Assert.True(Until(() => AppPopup == null));
    }

    [Fact]
    public void BackKeyClosesOrLeavesEachScreenAsUIManagerScriptNamesIt()
    {
        Use("licensesPrefab", Licenses());
        Use("helpWizardContainerPrefab", WizardContainer());
        Use("manualIPContentPrefab", ManualIP());
        var help = new GameObject("help", typeof(TutorialController)).GetComponent<TutorialController>();

        // Licenses go back to help; disconnected, any other screen goes back to the landing screen.
        help.ShowLicenses();
        Assert.Equal("LicensesScreen", CurrentScreen.tag);
        Back();
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // The wizard's back button: to help when opened from help, else to the landing screen.
        help.ShowManualIp();
        Assert.Equal("ConnectionWizard", CurrentScreen.tag);
        Back();
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        ConnectionManager.Instance.ShowManualIPScreen(true);
        Assert.Equal("ConnectionWizard", CurrentScreen.tag);
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // An app popup: its button tagged Back is pressed (the welcome screen's closes it), else it is cleared.
        bool pressed = false;
        var popup = new GameObject("popup");
        var close = Child(popup, "Close", typeof(Button), typeof(WelcomeButton));
        close.tag = "Back";
        close.GetComponent<Button>().onClick.AddListener(() => pressed = true);
        close.GetComponent<Button>().onClick.AddListener(close.GetComponent<WelcomeButton>().HideWelcomeScreen);
        UI.DisplayAppPopupScreen(popup);
        Assert.True(Until(() => AppPopup == popup));
        Back();
        Assert.True(pressed);
        Assert.True(Until(() => AppPopup == null));
        UI.DisplayAppPopupScreen(new GameObject("plain"));
        Assert.True(Until(() => AppPopup != null));
        Back();
        Assert.True(Until(() => AppPopup == null));

        // Photo, then gallery: the gallery keeps the key while it handles it, else goes back to the photo screen.
        new GameObject("photo", typeof(PhotoButton)).GetComponent<PhotoButton>().OpenPhoto();
        Assert.True(Until(() => AppPopup != null && AppPopup.name == "photoScreenPrefab(Clone)"));
        PhotoScreen.OnOpenGalleryScreen();
        Assert.True(Until(() => AppPopup.name == "galleryScreenPrefab(Clone)"));
        UI.BackButtonHandled = true;
        Back();
        Assert.Equal("galleryScreenPrefab(Clone)", AppPopup.name);
        UI.BackButtonHandled = false;
        Back();
        Assert.True(Until(() => AppPopup.name == "photoScreenPrefab(Clone)"));
        Assert.True(UI._photoScreenOpened && !UI._galleryScreenOpened);
        Back();
        Assert.True(Until(() => AppPopup == null));
        Assert.False(UI._photoScreenOpened);

        // The dancer card and JDTV (whose screens open after an online refresh) go back to the landing screen.
        UI.ShowTutorial();
        UI.DancerCardScreenOpened = true;
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);
        Assert.False(UI.DancerCardScreenOpened);
        UI.ShowTutorial();
        var jdtv = new GameObject("jdtv");
        jdtv.SetActive(false);
        JDTVScreenController.Instance = jdtv.AddComponent<JDTVScreenController>();
        UI._jdtvScreenOpened = true;
        Back();
        JDTVScreenController.Instance = null;
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);
        Assert.False(UI._jdtvScreenOpened);
    }

    [Fact]
    public void HelpOpensTheWebPageTheLicensesTheManualIPScreenTheFeedbackAndThePrivacyPageOfTheLanguage()
    {
        Use("licensesPrefab", Licenses());
        Use("helpWizardContainerPrefab", WizardContainer());
        Use("manualIPContentPrefab", ManualIP());
        var help = new GameObject("help", typeof(TutorialController), typeof(PrivacyPolicyButton));

        Assert.Contains("Application.OpenURL http://publisher.example", Output(help.GetComponent<TutorialController>().SendToVallaraWebpage));

        help.GetComponent<TutorialController>().ShowLicenses();
        CurrentScreen.transform.Find("BtnClose").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);

        help.GetComponent<TutorialController>().ShowManualIp();
        var wizard = CurrentScreen;
        Assert.Equal(Loc(12981), wizard.transform.Find("Container/Title Text").GetComponent<Text>().text);
        Assert.Equal(Loc(12044), wizard.transform.Find("Top Menu/Text").GetComponent<Text>().text);
        Assert.True(wizard.transform.Find("Top Menu/Back").GetComponent<ExitHelpWizardButton>().LaunchedFromHelp);
        Assert.Equal(new[] { "PS4", "XBox One", "Wii U", "PC" }, wizard.GetComponentInChildren<ManualIPContent>().platformDropdown.options);

        // Without a session (the online services are not here) the survey opens without the profile id.
        var feedback = Output(() =>
        {
            help.GetComponent<TutorialController>().GiveFeedback();
            Until(() => CurrentScreen.name == "tutorialPrefab(Clone)");
        });
        Assert.Contains("Application.OpenURL https://www.research.net/r/GD7HSC6\n", feedback);
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        // Signed in (on the online services' stand-in), it carries the profile id.
        OnlineRun.Ensure();
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Login()));
        try
        {
            feedback = OnlineRun.Printed(help.GetComponent<TutorialController>().GiveFeedback, "research.net");
            Assert.Matches("Application.OpenURL https://www.research.net/r/GD7HSC6\\?UplayID=[0-9a-f-]{36}\n", feedback);
        }
        finally
        {
            Assert.True(OnlineRun.Settles(OnlineEngine.Session.Logout()));
        }

        var culture = CultureInfo.CurrentUICulture;
        try
        {
            foreach (var (language, page) in new[] { ("fr-FR", "FR"), ("ja-JP", "JPN"), ("en-GB", "US"), ("ko-KR", "US") })
            {
                CultureInfo.CurrentUICulture = new CultureInfo(language);
                Assert.Contains("Application.OpenURL http://privacy-links.example/?a=PrivacyPolicy" + page + "\n",
                    Output(help.GetComponent<PrivacyPolicyButton>().OpenLink));
            }
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void LocalizationGivesTheMachineLanguageElseEnglishFillsValuesDropsMarkersAndShowsIdsInDebug()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            new GameObject("LocalizationManager", typeof(LocalizationManager));
            Assert.Equal("Oui", Loc(12907));
            Assert.Equal("Yes", LocalizationManager.Instance.GetEnglishLocalizedString(12907));
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            new GameObject("LocalizationManager", typeof(LocalizationManager));
            Assert.Equal("Yes", Loc(12907));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
            // The machine's language again, as the scene's manager has it.
            new GameObject("LocalizationManager", typeof(LocalizationManager));
        }
        var values = new System.Collections.Generic.Dictionary<string, string> { { "PLATFORM", "Wii U" }, { "GAMEVERSION", "2015" } };
        Assert.Equal("This App is not compatible with the Wii U version of Just Dance 2015.", LocalizationManager.Instance.GetLocalizedString(12976, values));
        Assert.Equal("Send this message", Loc(12163));
        Assert.Equal("<MISSING_PHONE:999999>", Loc(999999));
        Assert.Equal(string.Empty, Loc(0));

        var text = new GameObject("text");
        text.SetActive(false);
        text.AddComponent<LocalizedText>().SetLocId(12044);
        text.SetActive(true);
        Assert.Equal("Back", text.GetComponent<Text>().text);
        text.GetComponent<LocalizedText>().SetLocId(12040);
        Assert.Equal("Cancel", text.GetComponent<Text>().text);

        var debug = new GameObject("debug", typeof(Text)).AddComponent<DebugLocaButton>();
        debug.buttonText = debug.GetComponent<Text>();
        Frames(1);
        Assert.Equal("String Id Display Off", debug.buttonText.text);
        debug.ToggleDebugLocas();
        Assert.Equal("[12907] Yes", Loc(12907));
        Assert.Equal("String Id Display On", debug.buttonText.text);
        debug.ToggleDebugLocas();
        Assert.Equal("Yes", Loc(12907));
    }

    [Fact]
    public void WizardAsksThePlatformThenTheGameThenPressAThenTheNetworkThenFails()
    {
        Use("helpWizardContainerPrefab", WizardContainer());
        var platformButton = Prefab("imageButtonPrefab", typeof(Button));
        Child(platformButton, "Image", typeof(RawImage));
        Use("imageButtonPrefab", platformButton);
        var gameButton = Prefab("gameButtonPrefab", typeof(Button));
        Child(gameButton, "Text", typeof(Text));
        Use("gameButtonPrefab", gameButton);
        Use("otherContentPrefab", Buttons("otherContentPrefab", "Text", "btn_Continue"));
        Use("wizardErrorScreenPrefab", Buttons("wizardErrorScreenPrefab", "Container/Text", "Container/btn_OK"));
        Use("sameNetworkContentPrefab", Buttons("sameNetworkContentPrefab", "btn_Yes", "btn_DontKnow"));
        Use("wizardFailScreenPrefab", Buttons("wizardFailScreenPrefab", "Container/btn_Retry", "Container/btn_Manually"));
        var pressA = Prefab("pressAContentPrefab", typeof(PressAContent));
        var content = pressA.GetComponent<PressAContent>();
        content.mainScreen = Child(pressA, "Main", typeof(RawImage)).GetComponent<RawImage>();
        content.deviceScreen = Child(pressA, "Device", typeof(RawImage)).GetComponent<RawImage>();
        content.titleMainScreen = Child(pressA, "Title", typeof(Text)).GetComponent<Text>();
        content.launchTheGameText = Child(pressA, "Launch", typeof(Text)).GetComponent<Text>();
        content.btnOk = Child(pressA, "btn_OK", typeof(Button)).GetComponent<Button>();
        Use("pressAContentPrefab", pressA);
        ConsoleDiscoveryAgentCustomJD.BroadcastAddress = IPAddress.Loopback;
        var wizard = ConnectionManager.Instance;
        Func<GameObject, string> titleOf = screen => screen.transform.Find("Container/Title Text")?.GetComponent<Text>().text;
        Func<string> title = () => titleOf(CurrentScreen);
        Func<string, Button> button = path => CurrentScreen.transform.Find("Scroll View/Viewport/" + path).GetComponent<Button>();

        // As the play button does before its discovery finds no console.
        Statistics.LaunchWizardSession("PlayButton");
        wizard.ResetWizardValues();
        wizard.ShowAppropriateHelpWizardScreen();
        Assert.Equal(Loc(12961), title());
        Assert.Equal(4, CurrentScreen.GetComponentsInChildren<RawImage>().Length);
        button("listContentPrefab(Clone)/otherContentPrefab(Clone)/btn_Continue").onClick.Invoke();
        Assert.Equal(Loc(12970), CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        CurrentScreen.transform.Find("Container/btn_OK").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        wizard.ShowAppropriateHelpWizardScreen();
        button("listContentPrefab(Clone)/imageButtonPrefab(Clone)").onClick.Invoke();
        Assert.Equal(Loc(12962), title());
        var games = CurrentScreen.GetComponentsInChildren<Button>().Where(b => b.name == "gameButtonPrefab(Clone)").ToArray();
        Assert.Equal(new[] { "2017", "2016", "2015" }, games.Select(b => b.GetComponentInChildren<Text>().text));
        games[0].onClick.Invoke();
        Assert.Equal(Loc(12963), title());
        Assert.Equal("Title Screen (Press X)", CurrentScreen.GetComponentInChildren<PressAContent>().titleMainScreen.text);

        // No console answers the discovery: the same-network question, then the fail screen.
        CurrentScreen.GetComponentInChildren<PressAContent>().btnOk.onClick.Invoke();
        Assert.True(PlayerLoop.Run(() => titleOf(ShownScreen) == "Have you connected your phone and  PS4 to the same Wi-Fi network?", 10));
        button("sameNetworkContentPrefab(Clone)/btn_Yes").onClick.Invoke();
        Assert.True(PlayerLoop.Run(() => ShownScreen.name == "wizardFailScreenPrefab(Clone)", 10));

        // PC skips the game; Wii U's 2015 game is not compatible; a game not in the list is not either.
        wizard.ResetWizardValues();
        wizard.OnPlatformSelected(ConsoleServer.ConsoleType.PC);
        Assert.Equal(Loc(12963), title());
        wizard.ResetWizardValues();
        wizard.OnPlatformSelected(ConsoleServer.ConsoleType.WIIU);
        wizard.OnGameSelected(2015);
        Assert.Equal("This App is not compatible with the Wii U version of Just Dance 2015.", CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        wizard.ResetWizardValues();
        wizard.ShowAppropriateHelpWizardScreen();
        wizard.OnGameSelected(0);
        Assert.Equal(Loc(12971), CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        wizard.ResetWizardValues();
    }
}
