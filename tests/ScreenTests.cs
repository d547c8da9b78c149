/*
 * Tests screen behaviour that needs no console connection, on the shared scene from ScreenScene.
 * Screens are opened the way a user opens them, by tapping landing and help buttons, pressing the
 * back key, or calling the connection manager the way the wizard does. Each check then waits on
 * the player loop for the shown screen or popup. Some tests change process-wide state: the UI
 * culture, a new LocalizationManager instance, the debug id display, the online session, the quit
 * flag and the wizard's values. Each test puts that state back, in finally blocks where a failure
 * could skip the reset, so that later tests start from the landing scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LanmeRo;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.JDTV;
using LanmeRo.Localization;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Photo;
using LanmeRo.Start;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The screens' jobs that need no console, on the start's scene: popups, the back key, help, localization, the wizard.
public class ScreenTests : ScreenScene
{
    /// <summary>
    /// Looks up a string by id in the current localization manager, which is whichever instance was
    /// created last.
    /// </summary>
    private static string Loc(int id)
    {
        return LocalizationManager.Instance.GetLocalizedString(id);
    }

    private static GameObject AppPopup
    {
        get { return Shown(UI.appPopupLayer); }
    }

    /// <summary>
    /// Runs the player loop until the condition holds, bounded by the same limit of 5 that
    /// ScreenScene uses, and returns whether it held.
    /// </summary>
    private static bool Until(Func<bool> condition)
    {
        return PlayerLoop.Run(condition, 5);
    }

    [Fact]
    public void PopupLayersShowAndClearTheirScreensAndATimeoutClosesOne()
    {
        // Pairs each popup layer with its display call. The app popup goes through a lambda
        // because its display call also takes a timeout.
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
            // Showing a second screen destroys the first; Unity's overloaded == makes the
            // destroyed object compare equal to null.
            Assert.True(Until(() => Shown(layer) == second && first == null));
            display(null);
            Assert.True(Until(() => Shown(layer) == null && second == null));
        }

        var timed = new GameObject("timed");
        // Shown with a 0.3 timeout: it is still there two frames later, then closes without any
        // further call.
        UI.DisplayAppPopupScreen(timed, 0.3f);
        Assert.True(Until(() => AppPopup == timed));
        Frames(2);
        Assert.Same(timed, AppPopup);
        Assert.True(Until(() => AppPopup == null));
    }

    // The start's prefabs: each screen of the builder (the video channel's is OnlineTests') is built and shown with no
    // exception; the console stand-in's default page is a carousel with its rows and items.
    [Fact]
    public void EveryScreenOfTheBuilderIsBuiltAndShownWithNoException()
    {
        // The default page is the setupData of the first message in messages.json, the file the
        // console replies are read from.
        var defaultPage = JSON.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "messages.json"))).GetFieldAsArray("messages")[0].GetField("setupData");
        Func<string, JSON> page = setup => JSON.Parse("{\"__class\":\"JD_PhoneUiData\"," + setup + "}");
        // Two consoles, one with an unrecognized title id, so the console list is built with both
        // kinds of entry.
        var consoles = new List<ConsoleServer>
        {
            new ConsoleServer { IP = "127.0.0.1", Name = "Stand-in", Type = ConsoleServer.ConsoleType.PS4, TitleID = "CUSA04716" },
            new ConsoleServer { IP = "127.0.0.2", Name = "Other", Type = ConsoleServer.ConsoleType.X1, TitleID = "unknown" },
        };
        var screens = new Func<GameObject>[]
        {
            Builder.BuildLandingScreen, Builder.BuildTutorialScreen, Builder.BuildLicenseScreen, Builder.BuildWelcomScreen,
            Builder.BuildControllerTutorialScreen, Builder.BuildLoadingScreen, () => Builder.BuildProfileScreen("Error", true),
            Builder.BuildPhotoScreen, Builder.BuildGalleryScreen, Builder.BuildJDTVFtue, Builder.BuildEditNameScreen,
            () => Builder.BuildEditWithCarouselScreen(JSON.Parse("{\"categories\":[]}"), new HashSet<int>(), 0, true),
            Builder.BuildDancerProfileErorPopup, Builder.BuildDancerProfileFtue, Builder.BuildDancerProfileValidation,
            Builder.BuildSelectYourPlatformScreen, Builder.BuildSelectYourGameVersionScreen,
            () => Builder.BuildPressAScreen(2017, ConsoleServer.ConsoleType.PS4), () => Builder.BuildSameNetworkScreen(ConsoleServer.ConsoleType.PS4),
            () => Builder.BuildNetworkAboutScreen(ConsoleServer.ConsoleType.PC), Builder.BuildFailScreen,
            () => Builder.BuildManualIPScreen(null, 0, false), () => Builder.BuildSelectYourConsoleScreen(consoles),
            () => Builder.BuildWizardErrorScreen("Error"), Builder.BuildWiiUOnlineScreen, Builder.BuildWifiPopup,
            () => Builder.BuildErrorPopup("Error"), Builder.BuildNetworkErrorPopup, () => Builder.BuildSearchFieldPopup(true),
            () => Builder.BuildGenericScreen(defaultPage),
            () => Builder.BuildGenericScreen(page("\"lobbySetup\":{\"coaches\":[{\"image\":\"\"},{\"image\":\"\"}],\"changeProfile\":{\"title\":\"Change\",\"actions\":[]}}")),
            () => Builder.BuildGenericScreen(page("\"gameplaySetup\":{\"coachImage\":\"\",\"text\":\"Dance\",\"pauseSlider\":{\"actions\":[{\"title\":\"Pause\"}]}},\"navigationBar\":[{\"title\":\"Back\"}],\"shortcuts\":[{\"title\":\"Search\"}]")),
            () => Builder.BuildGenericScreen(JSON.Parse("{\"__class\":\"JD_SimplePhoneUiData\",\"displayText\":\"Wait\"}")),
            Builder.BuildUPlayLogin, Builder.BuildGenericUPlayUpsell,
        };
        var items = new List<string>();
        int coaches = 0;
        var output = Output(() =>
        {
            foreach (var build in screens)
            {
                var screen = build();
                // Every screen goes through DisplayUIScreen, and two frames later it must be the
                // one the UI layer shows.
                UI.DisplayUIScreen(screen, true);
                Frames(2);
                Assert.Same(screen, ShownScreen);
                // Item titles are gathered across all screens; only the default page has carousel
                // items, which gives the two titles asserted below.
                items.AddRange(screen.GetComponentsInChildren<CarouselItemScript>().Select(item => item.title.text));
                coaches += screen.GetComponentsInChildren<LanmeRo.Lobby.CoachItemScript>().Length;
            }
            Frames(5);
        });
        // The captured output must contain no exception text from any build, display or frame.
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(new[] { "Happy", "Tetris" }, items);
        Assert.Equal(2, coaches);
    }

    // The landing screen, with the dancer card, and its buttons, tapped: photo, the video channel and the dancer card
    // (signed out, their sign-in upsell), help; from help, the licenses and the manual-IP screen. Play is the wizard's.
    [Fact]
    public void TheLandingScreensButtonsOpenTheirScreens()
    {
        var landing = Landing();
        // The landing screen places a dancer card, which carries its data setter, under the
        // profile button.
        Assert.NotNull(landing.transform.Find("DancerProfileButton/dancerCardPrefab(Clone)").GetComponent<LanmeRo.DancerProfile.DancerProfileDataSetter>());
        Tap(landing, "PhotoButton");
        Assert.True(Until(() => AppPopup != null && AppPopup.GetComponent<PhotoScreen>() != null));
        // Waits until the back button is interactable, because Tap asserts that before it clicks.
        Assert.True(Until(() => AppPopup.transform.Find("PhotoScreenUI/BtnBack").GetComponent<Button>().interactable));
        Tap(AppPopup, "PhotoScreenUI/BtnBack");
        Assert.True(Until(() => AppPopup == null));

        // While signed out, both buttons open an upsell popup instead of their screen, and closing
        // it leaves the landing screen.
        foreach (var (button, upsell) in new[] { ("JDTVButton", "jdTVFtuePrefab(Clone)"), ("DancerProfileButton", "DancerProfileFtue(Clone)") })
        {
            Tap(Landing(), button);
            Assert.True(Until(() => AppPopup != null && AppPopup.name == upsell), button);
            Tap(AppPopup, "BtnClose");
            Assert.True(Until(() => AppPopup == null));
            Assert.Equal("landingScreenPrefab", CurrentScreen.name);
        }

        Tap(Landing(), "HelpButton");
        var help = CurrentScreen;
        Assert.NotNull(help.GetComponent<TutorialController>());
        // Licenses open from help, and their close button returns to help.
        Tap(help, "BtnLicenses");
        Assert.Equal("LicensesScreen", CurrentScreen.tag);
        Tap(CurrentScreen, "BtnClose");
        help = CurrentScreen;
        Assert.Equal("tutorialPrefab(Clone)", help.name);
        Tap(help, "BtnManualIP");
        var wizard = CurrentScreen;
        Assert.Equal(Loc(12981), wizard.transform.Find("Container/Title Text").GetComponent<Text>().text);
        Assert.Equal(Loc(12044), wizard.transform.Find("Top Menu/Text").GetComponent<Text>().text);
        // The manual-IP wizard opened from help remembers that, which decides where its back
        // button leads.
        Assert.True(wizard.transform.Find("Top Menu/Back").GetComponent<ExitHelpWizardButton>().LaunchedFromHelp);
        // The platform dropdown lists the four console types in this order.
        Assert.Equal(new[] { "PS4", "XBox One", "Wii U", "PC" }, wizard.GetComponentInChildren<ManualIPContent>().platformDropdown.options);
    }

    [Fact]
    public void BackOnTheLandingScreenAsksToQuitClosesOnBackOrNoAndQuitsOnYes()
    {
        Landing();

        // Back on the landing screen opens the quit question as an app popup; a second back closes
        // it.
        Back();
        var popup = AppPopup.GetComponent<ErrorPopupController>();
        Assert.Equal(Loc(12912), popup.title);
        Back();
        Assert.True(Until(() => AppPopup == null));

        Back();
        Assert.NotNull(AppPopup);
        Tap(AppPopup, "noButton");
        Assert.True(Until(() => AppPopup == null));

        Back();
        // The quit flag is a private static field of PlayerLoop, read and reset by reflection.
        var quit = typeof(PlayerLoop).GetField("QuitRequested", BindingFlags.NonPublic | BindingFlags.Static);
        Tap(AppPopup, "yesButton");
        Assert.True((bool)quit.GetValue(null));
        // The test process goes on: the stand-in's quit is undone, and back closes the popup.
        quit.SetValue(null, false);
        Back();
        Assert.True(Until(() => AppPopup == null));
    }

    [Fact]
    public void BackKeyClosesOrLeavesEachScreenAsUIManagerScriptNamesIt()
    {
        // Licenses go back to help; disconnected, any other screen goes back to the landing screen.
        Tap(Landing(), "HelpButton");
        Tap(CurrentScreen, "BtnLicenses");
        Assert.Equal("LicensesScreen", CurrentScreen.tag);
        // Back from licenses goes to help, and back from help goes to the landing screen.
        Back();
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // The wizard's back button: to help when opened from help, else to the landing screen.
        Tap(Landing(), "HelpButton");
        Tap(CurrentScreen, "BtnManualIP");
        Assert.Equal("ConnectionWizard", CurrentScreen.tag);
        Back();
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        // Opened through the connection manager instead of from help, the wizard's back leads to
        // the landing screen.
        ConnectionManager.Instance.ShowManualIPScreen(true);
        Assert.Equal("ConnectionWizard", CurrentScreen.tag);
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // An app popup: its button tagged Back is pressed (the welcome screen's closes it), else it is cleared.
        UI.DisplayAppPopupScreen(Builder.BuildWelcomScreen());
        Assert.True(Until(() => AppPopup != null));
        // The welcome screen has a button tagged Back, which back presses; the plain object has
        // none and is cleared.
        Back();
        Assert.True(Until(() => AppPopup == null));
        UI.DisplayAppPopupScreen(new GameObject("plain"));
        Assert.True(Until(() => AppPopup != null));
        Back();
        Assert.True(Until(() => AppPopup == null));

        // Photo, then gallery: the gallery keeps the key while it handles it, else goes back to the photo screen.
        Tap(Landing(), "PhotoButton");
        Assert.True(Until(() => AppPopup != null && AppPopup.name == "photoScreenPrefab(Clone)"));
        Assert.True(Until(() => AppPopup.transform.Find("PhotoScreenUI/BtnGallery").GetComponent<Button>().interactable));
        Tap(AppPopup, "PhotoScreenUI/BtnGallery");
        Assert.True(Until(() => AppPopup.name == "galleryScreenPrefab(Clone)"));
        // While BackButtonHandled is set, back leaves the gallery in place; once it is cleared,
        // back returns to the photo screen.
        UI.BackButtonHandled = true;
        Back();
        Assert.Equal("galleryScreenPrefab(Clone)", AppPopup.name);
        UI.BackButtonHandled = false;
        Back();
        Assert.True(Until(() => AppPopup.name == "photoScreenPrefab(Clone)"));
        // The opened flags follow the screens: photo stays set and gallery is cleared, then photo
        // is cleared on the last back.
        Assert.True(UI._photoScreenOpened && !UI._galleryScreenOpened);
        Back();
        Assert.True(Until(() => AppPopup == null));
        Assert.False(UI._photoScreenOpened);
    }

    [Fact]
    public void HelpOpensTheWebPageTheFeedbackAndThePrivacyPageOfTheLanguage()
    {
        Tap(Landing(), "HelpButton");
        var help = CurrentScreen;

        // Each help link is checked by capturing what the app prints for its open call.
        Assert.Contains("Application.OpenURL http://publisher.example", Output(() => Tap(help, "BtnWebPage")));

        // Signed out, the survey opens without the profile id.
        var feedback = Output(() =>
        {
            Tap(help, "BtnFeedback");
            // The feedback button rebuilds help, so the test waits for a help screen that is a
            // different instance.
            Until(() => CurrentScreen.name == "tutorialPrefab(Clone)" && CurrentScreen != help);
        });
        Assert.Contains("Application.OpenURL https://www.research.net/r/GD7HSC6\n", feedback);
        Assert.Equal("tutorialPrefab(Clone)", CurrentScreen.name);
        // Signed in (on the online services' stand-in), it carries the profile id.
        help = CurrentScreen;
        // Signs in on the online session; logout is in finally so that later tests run signed out.
        OnlineRun.Ensure();
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Login()));
        try
        {
            // Printed waits for the line containing the filter, since the feedback link is opened
            // only after the session's profile id is read.
            feedback = OnlineRun.Printed(() => Tap(help, "BtnFeedback"), "research.net");
            Assert.Matches("Application.OpenURL https://www.research.net/r/GD7HSC6\\?UplayID=[0-9a-f-]{36}\n", feedback);
        }
        finally
        {
            Assert.True(OnlineRun.Settles(OnlineEngine.Session.Logout()));
        }

        help = CurrentScreen;
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // French and Japanese get their own privacy page, while English (Great Britain) and
            // Korean both fall back to the same page.
            foreach (var (language, page) in new[] { ("fr-FR", "FR"), ("ja-JP", "JPN"), ("en-GB", "US"), ("ko-KR", "US") })
            {
                CultureInfo.CurrentUICulture = new CultureInfo(language);
                Assert.Contains("Application.OpenURL http://privacy-links.example/?a=PrivacyPolicy" + page + "\n",
                    Output(() => Tap(help, "BtnPrivacyPolicy")));
            }
        }
        finally
        {
            // The culture is restored even if an assertion fails, because it is process-wide.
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
            // A new manager created after the culture change becomes the instance Loc reads, so it
            // loads the French strings.
            new GameObject("LocalizationManager", typeof(LocalizationManager));
            Assert.Equal("Oui", Loc(12907));
            Assert.Equal("Yes", LocalizationManager.Instance.GetEnglishLocalizedString(12907));
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            new GameObject("LocalizationManager", typeof(LocalizationManager));
            // Japanese has no strings of its own in this check and falls back to English.
            Assert.Equal("Yes", Loc(12907));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
            // The machine's language again, as the scene's manager has it.
            new GameObject("LocalizationManager", typeof(LocalizationManager));
        }
        var values = new System.Collections.Generic.Dictionary<string, string> { { "PLATFORM", "Wii U" }, { "GAMEVERSION", "2015" } };
        // Both placeholders are filled from the dictionary.
        Assert.Equal("This App is not compatible with the Wii U version of Just Dance 2015.", LocalizationManager.Instance.GetLocalizedString(12976, values));
        Assert.Equal("Send this message", Loc(12163));
        // An unknown id gives a marked missing text containing the id, while id 0 gives an empty
        // string.
        Assert.Equal("<MISSING_PHONE:999999>", Loc(999999));
        Assert.Equal(string.Empty, Loc(0));

        var text = new GameObject("text");
        // The id is set while the object is inactive, and the text appears once it is activated; a
        // later SetLocId on the active object updates it at once.
        text.SetActive(false);
        text.AddComponent<LocalizedText>().SetLocId(12044);
        text.SetActive(true);
        Assert.Equal("Back", text.GetComponent<Text>().text);
        text.GetComponent<LocalizedText>().SetLocId(12040);
        Assert.Equal("Cancel", text.GetComponent<Text>().text);

        var debug = new GameObject("debug", typeof(Text)).AddComponent<DebugLocaButton>();
        debug.buttonText = debug.GetComponent<Text>();
        // One frame lets the button set its first label before it is toggled.
        Frames(1);
        Assert.Equal("String Id Display Off", debug.buttonText.text);
        // Debug display puts the id in brackets before every string; the second toggle turns it
        // off again for the later tests.
        debug.ToggleDebugLocas();
        Assert.Equal("[12907] Yes", Loc(12907));
        Assert.Equal("String Id Display On", debug.buttonText.text);
        debug.ToggleDebugLocas();
        Assert.Equal("Yes", Loc(12907));
    }

    // Play: the controller tutorial on the first press, then the connection flow, whose discovery finds no console.
    [Fact]
    public void PlayShowsTheTutorialOnceThenTheWizardAsksThePlatformThenTheGameThenPressAThenTheNetworkThenFails()
    {
        var wizard = ConnectionManager.Instance;
        Func<GameObject, string> titleOf = screen => screen.transform.Find("Container/Title Text")?.GetComponent<Text>().text;
        Func<string> title = () => titleOf(CurrentScreen);
        Action<string> tap = path => Tap(CurrentScreen, "Scroll View/Viewport/" + path);

        // Removing this preference makes the next Play press count as the first one, which shows
        // the controller tutorial.
        PlayerPrefs.DeleteKey("PlayModeAlreadyLaunched");
        Tap(Landing(), "PlayButton");
        Assert.Equal("controllerTutorialPrefab(Clone)", CurrentScreen.name);
        wizard.ResetWizardValues();
        Tap(Landing(), "PlayButton");
        // The platform question is waited on with a limit of 10, longer than Until's, and it shows
        // four raw images.
        Assert.True(PlayerLoop.Run(() => titleOf(ShownScreen) == Loc(12961), 10));
        Assert.Equal(4, CurrentScreen.GetComponentsInChildren<RawImage>().Length);
        // The "other" choice explains itself with a text and an OK button that returns to the
        // landing screen.
        tap("listContentPrefab(Clone)/otherContentPrefab(Clone)/btn_Continue");
        Assert.Equal(Loc(12970), CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        Tap(CurrentScreen, "Container/btn_OK");
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // Opens a wizard session as the Play button does, then shows the wizard screen that fits
        // the current values.
        Statistics.LaunchWizardSession("PlayButton");
        wizard.ShowAppropriateHelpWizardScreen();
        tap("listContentPrefab(Clone)/imageButtonPrefab(Clone)");
        Assert.Equal(Loc(12962), title());
        var games = CurrentScreen.GetComponentsInChildren<Button>().Where(b => b.name == "gameButtonPrefab(Clone)").ToArray();
        // Game versions are listed newest first; choosing the first one leads to the press-A step.
        Assert.Equal(new[] { "2017", "2016", "2015" }, games.Select(b => b.GetComponentInChildren<Text>().text));
        games[0].onClick.Invoke();
        Assert.Equal(Loc(12963), title());
        Assert.Equal("Title Screen (Press X)", CurrentScreen.GetComponentInChildren<PressAContent>().titleMainScreen.text);

        // No console answers the discovery: the same-network question, then the fail screen.
        tap("pressAContentPrefab(Clone)/btnOk");
        // With no console answering the discovery, the wizard asks whether both devices are on the
        // same Wi-Fi network, and Yes ends on the fail screen.
        Assert.True(PlayerLoop.Run(() => titleOf(ShownScreen) == "Have you connected your phone and  PS4 to the same Wi-Fi network?", 10));
        tap("sameNetworkContentPrefab(Clone)/btn_Yes");
        Assert.True(PlayerLoop.Run(() => ShownScreen.name == "wizardFailScreenPrefab(Clone)", 10));

        // PC skips the game; Wii U's 2015 game is not compatible; a game not in the list is not either.
        wizard.ResetWizardValues();
        // This console type skips the game question and goes straight to the press-A step.
        wizard.OnPlatformSelected(ConsoleServer.ConsoleType.PC);
        Assert.Equal(Loc(12963), title());
        wizard.ResetWizardValues();
        wizard.OnPlatformSelected(ConsoleServer.ConsoleType.WIIU);
        wizard.OnGameSelected(2015);
        Assert.Equal("This App is not compatible with the Wii U version of Just Dance 2015.", CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        // The manual IP screen's PC and 2016 game, which PC does not have: the game question, whose 2016 is not
        // compatible either.
        wizard.ResetWizardValues();
        // A manual connection with a game this console type lacks brings back the game question,
        // where that game is shown as incompatible.
        wizard.ConnectManually(ConsoleServer.ConsoleType.PC, 2016, "127.0.0.1");
        Assert.Equal(Loc(12962), title());
        wizard.OnGameSelected(2016);
        Assert.Equal("This App is not compatible with the PC version of Just Dance 2016.", CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        wizard.ResetWizardValues();
        wizard.ShowAppropriateHelpWizardScreen();
        // A game number that is not in the list gives its own message.
        wizard.OnGameSelected(0);
        Assert.Equal(Loc(12971), CurrentScreen.transform.Find("Container/Text").GetComponent<Text>().text);
        // Cleared so that no wizard values carry over into other tests.
        wizard.ResetWizardValues();
    }
}
