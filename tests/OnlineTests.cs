using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanmeRo;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.JDTV;
using LanmeRo.Localization;
using LanmeRo.Models;
using LanmeRo.Network;
using LightJSON;
using Playground;
using UnityEngine;
using UnityEngine.UI;
using uPromise;
using UTNotifications;
using Xunit;

// The online services' stand-in of the test run. The scene's ServiceLocator keeps the address it first reached (the
// app's rule), so the tests share this one; it stops with the run.
public static class OnlineRun
{
    /// <summary>
    /// Created when OnlineRun is first used. AppScene.Ensure reads its Url to write
    /// online-config.json, so that file and the addresses set in Ensure name the same server.
    /// </summary>
    public static readonly OnlineStandIn StandIn = new OnlineStandIn();

    // The start's scene, its online settings on the stand-in as online-config.json sets the start's.
    public static OnlineStandIn Ensure()
    {
        // AppScene.Ensure builds the scene only on its first call, so each later test pays only
        // for the two address assignments after it. Those assignments are reapplied every time.
        AppScene.Ensure();
        // Url ends with a slash, as the appended "profile/" here and the expected "v2/route"
        // address in the bootstrap test show.
        ServiceLocator.ServicesUrl = StandIn.Url;
        NotificationManager.RegistrationUrl = StandIn.Url + "profile/";
        return StandIn;
    }

    // Runs frames until the promise settles; says whether it settled as expected.
    public static bool Settles(Promise promise, bool resolved = true)
    {
        // Nullable so the wait can tell "not settled yet" (null) apart from resolved (true) and
        // failed (false).
        bool? result = null;
        // Both handlers are attached before any frame runs, so a settlement during the loop is
        // always recorded.
        promise.Then(() => result = true).Fail(() => result = false);
        // Returns false when 10 s pass without settling, and also when the promise settled the
        // other way. So Settles(p, false) passes only for a rejection, and a resolution fails it.
        return PlayerLoop.Run(() => result.HasValue, 10) && result == resolved;
    }

    /// <summary>
    /// The path is matched as a prefix, so "/profile/v2/profiles" also counts requests with a
    /// query, and "/profile/?" picks only the push registrations. Where keeps the log's order, so
    /// callers use Last() for the newest request.
    /// </summary>
    public static OnlineStandIn.Request[] Requests(string method, string path)
    {
        return StandIn.Requests.Where(request => request.Method == method && request.Path.StartsWith(path)).ToArray();
    }

    // The landing screen, signed in, once its dancer card (which refreshes the profile when it starts) has asked for
    // the profile.
    public static GameObject Landing()
    {
        // Counted before the screen opens, so only a read made by this landing ends the wait. A
        // read left over from an earlier test would otherwise satisfy the condition immediately.
        int reads = Requests("GET", "/profile/v2/profiles").Length;
        var landing = ScreenScene.Landing();
        // Waiting here also keeps this refresh from arriving late and inflating the read counts
        // that later tests take.
        Assert.True(PlayerLoop.Run(() => Requests("GET", "/profile/v2/profiles").Length > reads, 10));
        return landing;
    }

    // The video channel from the landing screen's button, signed in: its screen once the first category's items show.
    // Its quit button or the back key leaves it.
    public static GameObject OpenVideoChannel(GameObject landing)
    {
        ScreenScene.Tap(landing, "JDTVButton");
        // Read again on every frame, because the shown screen changes while the channel loads.
        Func<GameObject> screen = () => ScreenScene.ShownScreen;
        // Waits for at least one ItemUI, meaning the first category's items are in, not just the
        // screen.
        Assert.True(PlayerLoop.Run(() => screen() != null && screen().GetComponentsInChildren<ItemUI>().Length > 0, 10));
        return ScreenScene.CurrentScreen;
    }

    // What the app prints while the action runs and then until the text shows (or 10 s pass).
    public static string Printed(Action action, string text)
    {
        // The old writer is restored in finally even if the action or the wait throws; otherwise
        // later tests would keep printing into this StringWriter.
        var old = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // Console.SetOut installs a synchronized wrapper whose writes lock on the wrapper itself.
        // Locking Console.Out therefore keeps this read from interleaving with a write from
        // another thread.
        Func<string> printed = () => { lock (Console.Out) return output.ToString(); };
        try
        {
            action();
            // The wait's result is ignored. The output is returned whether or not the text
            // appeared, and the caller's asserts decide.
            PlayerLoop.Run(() => printed().Contains(text), 10);
        }
        finally
        {
            Console.SetOut(old);
        }
        // Read after the old writer is back, so nothing more can be added to it.
        return output.ToString();
    }
}

// The online jobs, each from the app's own entry point in the start's scene, on the stand-ins; each test leaves the
// scene signed out, as it starts.
public class OnlineTests : ScreenScene
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this initializer prepares the scene and
    /// settings before every test.
    /// </summary>
    private readonly OnlineStandIn _online = OnlineRun.Ensure();

    public override void Dispose()
    {
        // Base cleanup runs first, then the logout is awaited. A logout that fails or times out
        // fails the test that has just run.
        base.Dispose();
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Logout()));
    }

    /// <summary>
    /// Login, then Refresh, whose credentials are captured in the Then callback. Each Assert stops
    /// the test on failure, so the returned value is always what Refresh resolved with.
    /// </summary>
    private static SessionService.PlayerCredentials SignIn()
    {
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Login()));
        SessionService.PlayerCredentials credentials = default;
        Assert.True(OnlineRun.Settles(OnlineEngine.Session.Refresh().Then(c => credentials = c)));
        return credentials;
    }

    /// <summary>
    /// Registered on the SDK's events client. ProfileReadsAtSignIn stores the profile read count at
    /// the moment of sign-in, so the test can tell reads made after that sign-in from earlier ones.
    /// </summary>
    private class SdkEvents : EventHandlerInterface
    {
        public int SignIns, Logouts, ProfileReadsAtSignIn;
        public override void OnAuthenticationSucceeded(Credentials credentials)
        {
            SignIns++;
            ProfileReadsAtSignIn = OnlineRun.Requests("GET", "/profile/v2/profiles").Length;
        }
        public override void OnLogoutSucceeded() { Logouts++; }
    }

    [Fact]
    public void SignInGivesTheAccountsTokenAndSwitchingAccountLogsOutSignsInAndReloadsTheProfile()
    {
        var credentials = SignIn();

        Assert.Equal("stand-in-jmcs-token", credentials.JmcsToken);
        var accounts = OnlineRun.Requests("POST", "/account/v1/accounts").Last();
        // The session ticket from Refresh follows the "Vallara_v1 " prefix.
        Assert.Equal("Vallara_v1 " + credentials.SessionTicket, accounts.Headers["Authorization"]);
        Assert.Equal("YOUR_APPLICATION_ID", accounts.Headers["Vallara-AppId"]);
        Assert.Equal("jdcompanion-android", accounts.Headers["X-SkuId"]);
        var language = LocalizationManager.Instance.GetSystemLanguage();
        // Language, a dash, country, a comma, then language again: "en" and "US" give "en-US,en".
        Assert.Equal(language + "-" + LocalizationManager.Instance.GetSystemCountry() + "," + language, accounts.Headers["Accept-Language"]);

        // The help screen's switch account, confirmed.
        var sdk = GameObject.Find("OnlineEngine").GetComponent<PlaygroundInitializer>().PlaygroundFacade.GetEventsClient();
        // Counters start at zero after SignIn, so they count only what happens during the account
        // switch.
        var events = new SdkEvents();
        sdk.RegisterEventCallback(events);
        try
        {
            Tap(OnlineRun.Landing(), "HelpButton");
            Tap(CurrentScreen, "BtnSwitchAccount");
            Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) != null, 5));
            Tap(Shown(UI.appPopupLayer), "yesButton");
            // The profile is read again once the new account has signed in.
            Assert.True(PlayerLoop.Run(() => events.SignIns > 0 && OnlineRun.Requests("GET", "/profile/v2/profiles").Length > events.ProfileReadsAtSignIn, 10));
        }
        finally
        {
            // Unregistered in finally so the callback cannot count events from later tests.
            sdk.UnregisterEventCallback(events);
        }
        // Exactly one logout and one sign-in: the switch does not repeat either step.
        Assert.Equal(1, events.Logouts);
        Assert.Equal(1, events.SignIns);
    }

    [Fact]
    public void TheAccountsTokenIsTheJmcsTokenOfTheHelloWhenConnectingToTheConsole()
    {
        SignIn();
        // As the Play button does before the connection flow.
        Statistics.LaunchWizardSession("PlayButton");
        var socket = WSManagerScript.Instance;
        using (var console = ConsoleStandIn.Start(new ConsoleStandIn.Options { Data = "{\"messages\":[]}" }))
        {
            try
            {
                // The console type, 2017 and the loopback address are passed exactly as the manual
                // connection screen's fields would be.
                ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
                Assert.True(PlayerLoop.Run(() => socket.connectionState == WSManagerScript.ConnectionState.Connected, 10));
            }
            finally
            {
                // Disconnected in finally so the socket is not left open for other tests. The wait
                // for Disconnected is not asserted.
                socket.Disconnect();
                PlayerLoop.Run(() => socket.connectionState == WSManagerScript.ConnectionState.Disconnected, 10);
            }
            // Each line starting with "WS " carries JSON after those three characters. The hello
            // is the first such root whose __class matches; First throws if the console received
            // none.
            var hello = console.Received.Where(line => line.StartsWith("WS ")).Select(line => JSON.Parse(line.Substring(3)).GetField("root"))
                .First(root => root.GetFieldAsString("__class") == "JD_PhoneDataCmdHandshakeHello");
            Assert.Equal("stand-in-jmcs-token", hello.GetFieldAsString("jmcsToken"));
        }
    }

    // Taps an item of the step's carousel: the first tap focuses it, the second validates it.
    private static void Pick(DancerProfileManager.EditionState step, string image)
    {
        // Waits for the manager to reach the step, so the carousel searched belongs to that step.
        Assert.True(PlayerLoop.Run(() => DancerProfileManager.Instance.CurrentEditionState == step, 5));
        // Single throws when no item, or more than one, has a URL ending with the image, so a
        // missing or ambiguous item fails the test.
        var item = CurrentScreen.GetComponentsInChildren<CarouselItemScript>().Single(i => i.image.ImageUrl.EndsWith(image));
        // No pointer data is needed; the null event is passed straight to the button's handler.
        item.button.OnPointerClick(null);
        item.button.OnPointerClick(null);
    }

    // The landing's dancer card button: it refreshes the profile, then shows the edit name screen.
    private static ChangeNameScreen EditName()
    {
        Tap(Landing(), "DancerProfileButton");
        // Ten seconds are allowed because the button refreshes the profile before the name step is
        // reached.
        Assert.True(PlayerLoop.Run(() => DancerProfileManager.Instance.CurrentEditionState == DancerProfileManager.EditionState.Name, 10));
        return CurrentScreen.GetComponentInChildren<ChangeNameScreen>();
    }

    [Fact]
    public void TheFirstProfileRefreshPostsTheDefaultAndTheEditFlowUploadsTheNewNameAvatarAndSkin()
    {
        var credentials = SignIn();
        var manager = DancerProfileManager.Instance;
        Assert.NotNull(EditName());

        // The run's first refresh found no profile on the stand-in: it posted the default, then used it.
        var created = JSON.Parse(OnlineRun.Requests("POST", "/profile/v2/profiles").First().Body);
        // The posted default's platformId is the signed-in account's ProfileId.
        Assert.Equal(credentials.ProfileId, created.GetFieldAsString("platformId"));
        Assert.Equal(credentials.Name, manager.DancerInfo.UserNickname);
        Assert.Equal(507, manager.DancerInfo.AvatarId);
        Assert.Equal(54, manager.DancerInfo.SkinId);
        // The back key leaves the edit name screen for the landing screen.
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        // The edit flow: name, avatar and skin steps; the last one saves, then its popup's OK closes it.
        var nameScreen = EditName();
        nameScreen.InputPlayerName.text = "Stand-in Dancer";
        // Assigning text in code does not raise onEndEdit, so the test raises it with the new
        // name, as finishing the edit would.
        nameScreen.InputPlayerName.onEndEdit.Invoke(nameScreen.InputPlayerName.text);
        Tap(nameScreen.gameObject, "ContinueButton");
        Pick(DancerProfileManager.EditionState.Avatar, "/avatars/508.png");
        Pick(DancerProfileManager.EditionState.Skin, "/skins/55.png");
        // The popup appears once the skin step has saved.
        Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) != null, 5));
        Tap(Shown(UI.appPopupLayer), "BtnOk");
        // Waiting for the popup layer to empty confirms that OK closed the popup before the edit
        // state and screen are checked.
        Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) == null, 5));
        Assert.Equal(DancerProfileManager.EditionState.None, manager.CurrentEditionState);
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);

        Assert.True(OnlineRun.Settles(manager.DancerInfo.Refresh(DancerProfileInfo.GateType.None)));
        Assert.Equal("Stand-in Dancer", manager.DancerInfo.UserNickname);
        Assert.Equal(508, manager.DancerInfo.AvatarId);
        Assert.Equal(55, manager.DancerInfo.SkinId);
    }

    [Fact]
    public void TheJdtvButtonLoadsProfileAndSongsThenShowsTheCategoriesAndItemsOfTheNetworksModels()
    {
        SignIn();
        var landing = OnlineRun.Landing();
        // Counted after Landing, which already waited for its own read, so only the channel's
        // profile read can raise the count.
        int profileReads = OnlineRun.Requests("GET", "/profile/v2/profiles").Length;
        GameObject channel = null;
        Assert.DoesNotContain("Exception", Output(() => channel = OnlineRun.OpenVideoChannel(landing)));
        Assert.True(OnlineRun.Requests("GET", "/profile/v2/profiles").Length > profileReads);
        Assert.NotEmpty(OnlineRun.Requests("GET", "/songdb/v1/songs"));

        // A tab per category, and the first category's items with their song, dancer, views and likes.
        Assert.Equal(new[] { "Community", "Official", "Trending" }, channel.GetComponentsInChildren<CategoryUI>().Select(c => c.TextboxLabel.text));
        var items = channel.GetComponentsInChildren<ItemUI>();
        // The track name is read from the item's text under that path, in the order the items
        // appear in the hierarchy.
        Assert.Equal(new[] { "Sunny Step", "Night Drive" }, items.Select(i => i.transform.Find("Content/DetailsContainer/Details/TrackName").GetComponent<Text>().text));
        Assert.Equal("Mila", items[0].UserUi.Name.text);
        Assert.Equal("41", items[0].Views.transform.Find("ViewsNumber").GetComponent<Text>().text);
        Assert.Equal(new[] { "7", "1" }, items.Select(i => i.LikeNumber.text));
        // The back key leaves the channel for the landing screen.
        Back();
        Assert.Equal("landingScreenPrefab", CurrentScreen.name);
        // The back key also clears the UI manager's flag that the channel screen is open.
        Assert.False(UI._jdtvScreenOpened);

        List<CategoryModel> categories = null;
        List<JDTVModel> community = null, official = null;
        LanmeRo.JDTV.Network.Instance.GetCategories(c => categories = c, null);
        LanmeRo.JDTV.Network.Instance.GetJDTVModelsList(0, "0", m => community = m, null, true);
        // Waits for the categories and the first list; the official list is then requested and
        // read straight after the call.
        Assert.True(PlayerLoop.Run(() => categories != null && community != null, 10));
        LanmeRo.JDTV.Network.Instance.GetJDTVModelsList(0, "1", m => official = m, null, false);

        Assert.Equal(new[] { "Community", "Official", "Trending" }, categories.Select(c => c.Label));
        Assert.Equal(_online.Url + "images/jdtv/community.png", categories[0].LogoUrl);
        Assert.Equal("No videos yet", categories[0].EmptyText);
        // The third item's song is not in the song database: it is left out.
        Assert.Equal(new[] { "Sunny Step", "Night Drive" }, community.Select(m => m.TrackName));
        Assert.Equal("The Stand-ins", community[0].Artist);
        Assert.Equal(JDTVModel.AUTODANCE, community[0].VideoType);
        Assert.Equal(_online.Url + "videos/ugc-1001.mp4", community[0].VideoUrl);
        Assert.Equal("Mila", community[0].User.Name);
        Assert.Equal(_online.Url + "images/avatars/508.png", community[0].User.AvatarUrl);
        Assert.Equal(JDTVModel.JDMACHINE, community[1].VideoType);
        Assert.True(community[1].Liked);
        // Single also checks that the official category has exactly one model.
        Assert.Equal(JDTVModel.VALDEMEX_VIDEOS, official.Single().VideoType);
        Assert.Equal("Behind the moves", official.Single().OfficialInfo.Title);
    }

    [Fact]
    public void ALongCategoryPagesByPositionItsRowsFollowAFlingAPullRefreshesItAndADragDuringATabSlideKeepsTheTab()
    {
        SignIn();
        var channel = OnlineRun.OpenVideoChannel(OnlineRun.Landing());
        try
        {
            // The third tab, once all its items are in (a category's tab takes clicks a second apart).
            PlayerLoop.Run(null, 1.1f);
            Tap(channel.GetComponentsInChildren<CategoryUI>()[2].gameObject);
            Func<ItemListController[]> lists = () => channel.GetComponentsInChildren<ItemListController>();
            // Waits for exactly one list holding all nine of the category's items.
            Assert.True(PlayerLoop.Run(() => lists().Length == 1 && lists()[0].GetComponentsInChildren<ItemUI>().Length == 9, 5));
            var list = lists()[0];
            List<JDTVModel> page = null;
            LanmeRo.JDTV.Network.Instance.GetJDTVModelsList(1, "2", m => page = m, null, false);
            // Range(2, 7) is the seven ids 2 through 8.
            Assert.Equal(Enumerable.Range(2, 7), page.Select(m => m.Id));

            // Rows two above to four below the first shown one keep their content: a fling of three rows at once
            // shows rows 2 to 7. The scroll view's event gives the list its position.
            list.OnScrollValueChanged(new Vector2(0, 0.9f));
            // One row's step is a child's height plus the layout's bottom padding.
            var row = list.transform.GetChild(0).GetComponent<RectTransform>().rect.height + list.GetComponent<JDTVLayoutGroup>().padding.bottom;
            // Moves the list by 3.5 row steps in one go.
            list.transform.localPosition = new Vector3(0, 3.5f * row, 0);
            list.OnScrollValueChanged(new Vector2(0, 0.5f));
            // For each of the nine rows, the first child is active exactly for indices 2 to 7.
            Assert.Equal(Enumerable.Range(0, 9).Select(i => i >= 2 && i <= 7), Enumerable.Range(0, 9).Select(i => list.transform.GetChild(i).GetChild(0).gameObject.activeSelf));

            // Back to the first tab: a drag that starts and ends while its page slides in leaves the page.
            var swipe = channel.GetComponentInChildren<SwipeHandler>();
            // The same one-second wait between tab clicks as before the first tap.
            PlayerLoop.Run(null, 1.1f);
            Tap(channel.GetComponentsInChildren<CategoryUI>()[0].gameObject);
            // Two frames, so the page has started sliding but has not finished when the drag
            // begins.
            Frames(2);
            // Pressed at x 100 and released at x 50: a leftward drag of 50 units.
            var drag = new UnityEngine.EventSystems.PointerEventData { pressPosition = new Vector2(100, 0), position = new Vector2(50, 0) };
            swipe.OnBeginDrag(drag);
            swipe.OnEndDrag(drag);
            PlayerLoop.Run(null, 0.5f);
            // The first category's two items still show, so the drag did not change the tab.
            Assert.Equal(new[] { "Sunny Step", "Night Drive" }, channel.GetComponentsInChildren<ItemUI>().Select(i => i.JdtvModel.TrackName));

            // A pull past the top while the list is still adding its items refreshes it: the old list's items stop.
            PlayerLoop.Run(null, 1.1f);
            Tap(channel.GetComponentsInChildren<CategoryUI>()[2].gameObject);
            Assert.True(PlayerLoop.Run(() => channel.GetComponentsInChildren<ItemUI>().Length >= 3, 5));
            list = channel.GetComponentInChildren<ItemListController>();
            // Values above 1 put the list past its top; 3 and then 1.2 make the pull.
            list.OnScrollValueChanged(new Vector2(0, 3f));
            list.OnScrollValueChanged(new Vector2(0, 1.2f));
            PlayerLoop.Run(null, 1.5f);
            // Sorted because the items can arrive in any order. Range(1, 9) gives ugc-3001 to
            // ugc-3009, so a leftover item from the old list would show up as an extra or
            // duplicate id.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => "ugc-300" + i), list.GetComponentsInChildren<ItemUI>().Select(i => i.JdtvModel.UgcId).OrderBy(id => id));
        }
        finally
        {
            Tap(channel, "BtnQuit");
        }
    }

    [Fact]
    public void AnItemsLikeAndReportAndAnUnlikeAndAViewReachTheStandInWithTheUgcId()
    {
        SignIn();
        // The item's like, report, unlike and view requests so far (MediaVideoTests' player posts a view of it too).
        Func<int[]> sent = () => new[] { ("PUT", "like"), ("POST", "reports"), ("DELETE", "like"), ("POST", "views") }
            .Select(request => OnlineRun.Requests(request.Item1, "/ugc/v2/ugcs/ugc-1001/" + request.Item2).Length).ToArray();
        var before = sent();
        var channel = OnlineRun.OpenVideoChannel(OnlineRun.Landing());
        var item = channel.GetComponentsInChildren<ItemUI>()[0];
        try
        {
            Tap(item.gameObject, "Content/ExtraLayer/LikeButton");
            // The first tap likes the item, so the count shown goes from 7 to 8.
            Assert.True(PlayerLoop.Run(() => item.LikeNumber.text == "8", 5));
            Assert.True(item.JdtvModel.Liked);
            Tap(item.gameObject, "Content/ExtraLayer/LikeButton");
            Tap(item.gameObject, "Content/ExtraLayer/ReportButton");
            Assert.True(PlayerLoop.Run(() => Shown(UI.appPopupLayer) != null, 5));
            Tap(Shown(UI.appPopupLayer), "yesButton");
            // No screen unlikes; the player's view at 40 % is MediaVideoTests' job.
            Assert.True(OnlineRun.Settles(OnlineEngine.Ugc.Unlike("ugc-1001")));
            Assert.True(OnlineRun.Settles(OnlineEngine.Ugc.View("ugc-1001")));
            // The HttpWebRequest engine sends the request's method too.
            var webRequest = new HttpEngine_WebRequest();
            // A second UgcService on HttpEngine_WebRequest with a locator of its own; its Unlike
            // is the second DELETE counted below.
            Assert.True(OnlineRun.Settles(new UgcService(webRequest, new ServiceLocator(webRequest, "app", "space", "1.0", "default")).Unlike("ugc-1001")));
        }
        finally
        {
            Tap(channel, "BtnQuit");
        }
        // DELETE rises by two, one for each direct Unlike call, and views by one for the direct
        // View call.
        Assert.Equal(new[] { before[0] + 1, before[1] + 1, before[2] + 2, before[3] + 1 }, sent());
    }

    [Fact]
    public void StatisticsEventsReachTheAnalyticsStandInWithTheCommonHeaders()
    {
        // Read before the sessions below, so each expected total is the stored value plus one.
        int jdtvVisits = PlayerPrefs.GetInt("JdtvVisitsTotal", 0), photoboothVisits = PlayerPrefs.GetInt("PhotoboothVisitsTotal", 0);
        var printed = OnlineRun.Printed(() =>
        {
            Statistics.NewCurrentScreen("jdTVScreenPrefab(Clone)");
            Statistics.LaunchJdtvSession();
            Statistics.LaunchPhotoboothSession("LandingScreenButton");
            Statistics.JdtvInteraction("Like", "ugc-1001");
        }, "jdtv.action");

        // The text after "[Analytics] " (12 characters) is split at its first space into event
        // name and JSON. ToDictionary throws if an event name appears twice.
        var events = printed.Split('\n').Where(line => line.Contains("[Analytics] "))
            .Select(line => line.Substring(line.IndexOf("[Analytics] ") + 12).Split(new[] { ' ' }, 2))
            .ToDictionary(e => e[0], e => JSON.Parse(e[1]));
        Assert.Equal(new[] { "screen.name", "jdtv.start", "photobooth.start", "jdtv.action" }, events.Keys);
        foreach (var sent in events.Values)
        {
            Assert.Equal(PlayerPrefs.GetInt("SessionNumber"), (int)sent.GetFieldAsNumber("sessionNb"));
            Assert.Equal(SystemInfo.deviceModel, sent.GetFieldAsString("deviceModel"));
            Assert.Equal(SystemInfo.operatingSystem, sent.GetFieldAsString("deviceOS"));
            // The screen set from "jdTVScreenPrefab(Clone)" is sent without its "(Clone)" suffix.
            Assert.Equal("jdTVScreenPrefab", sent.GetFieldAsString("screen"));
            Assert.Equal("WiFi", sent.GetFieldAsString("connectionType"));
            Assert.Equal(Application.version, sent.GetFieldAsString("appVersion"));
            Assert.Equal(LocalizationManager.Instance.GetSystemCountry(), sent.GetFieldAsString("country"));
        }
        Assert.Equal("ugc-1001", events["jdtv.action"].GetFieldAsString("videoUgcId"));
        // Each mode counts its own visits.
        Assert.Equal(jdtvVisits + 1, (int)events["jdtv.action"].GetFieldAsNumber("totalVisitNb"));
        Assert.Equal(photoboothVisits + 1, (int)events["photobooth.start"].GetFieldAsNumber("totalVisitNb"));
    }

    [Fact]
    public void ThePushRegistrationReachesTheStandInWithDeviceIdLanguageAndTimeZone()
    {
        string registrationId = null;
        Manager.OnSendRegistrationIdHandler registered = (provider, id) => registrationId = id;
        // The handler is removed right after Initialize, so it records only an id sent during that
        // call.
        Manager.Instance.OnSendRegistrationId += registered;
        Manager.Instance.Initialize(false, 0, false);
        Manager.Instance.OnSendRegistrationId -= registered;

        // Waits for the registration that ends with that id, not for one left by an earlier test.
        Assert.True(PlayerLoop.Run(() => OnlineRun.Requests("GET", "/profile/?").Any(r => r.Path.EndsWith("&gcm_regid=" + registrationId)), 5));
        var path = OnlineRun.Requests("GET", "/profile/?").Last().Path;
        // The path begins with the action, product id and this device's id, then continues with
        // more parameters.
        Assert.StartsWith("/profile/?action=register&productid=632&deviceuid=" + UbimobileToolkit.instance.valdemexDeviceUniqueId() + "&", path);
        // Two lowercase letters between ampersands.
        Assert.Matches("&lang=[a-z]{2}&", path);
        Assert.Contains("&timezone=" + TimeZoneInfo.Local.Id + "&", path);
    }

    [Fact]
    public void OnlineTestLogsInAndLogsTheSongsAndDemoRunsItsCallsOnTheServicesSdk()
    {
        var onlineTest = new GameObject("online test", typeof(OnlineTest));
        // Waits until the song database line is printed, then destroys the component.
        var printed = OnlineRun.Printed(() => onlineTest.GetComponent<OnlineTest>().DoStuff(), "songbd:");
        UnityEngine.Object.Destroy(onlineTest);
        Assert.Contains("Login successful!", printed);
        Assert.Contains("songbd: {\"SunnyStep\":{\"title\":\"Sunny Step\"", printed);

        var demoObject = new GameObject("demo");
        // The object stays inactive while the components are added. Unity does not run Awake on
        // inactive objects, so myLight is set before Demo starts.
        demoObject.SetActive(false);
        demoObject.AddComponent<Demo>().myLight = demoObject.AddComponent<Light>();
        try
        {
            printed = OnlineRun.Printed(() =>
            {
                demoObject.SetActive(true);
                // Held down until finally, so the demo sees the key on the frames it checks.
                Input.PressKey(KeyCode.Space);
            }, "END!!!");
        }
        finally
        {
            // Released in finally so a held key cannot reach later tests.
            Input.ReleaseKey(KeyCode.Space);
            UnityEngine.Object.Destroy(demoObject);
        }
        Assert.Contains("Configuration DONE!!!", printed);
        Assert.Contains("Login Result GOOD!!!", printed);
        Assert.Contains("Logout Result GOOD!!!", printed);
    }

    [Fact]
    public void PlaygroundMenuSignsInOnATapThenRunsItsSignedInActions()
    {
        var menu = GameObject.Find("OnlineEngine").AddComponent<PlaygroundMenu>();
        Func<bool> signedIn = () => menu.GetComponent<PlaygroundInitializer>().PlaygroundFacade.GetAuthenticationClient().IsAuthenticated();
        // The SDK's start registers a menu that stands beside it; the scene's SDK has started already.
        typeof(PlaygroundMenu).GetMethod("OnPostPlaygroundStart", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Invoke(null, new object[] { menu.GetComponent<PlaygroundInitializer>() });
        try
        {
            // A MouseDown event is the tap that makes the menu sign in.
            Event.current.type = EventType.MouseDown;
            Assert.True(PlayerLoop.Run(signedIn, 5));
            // Back to Layout, so the menu's buttons respond only to GUI.Press.
            Event.current.type = EventType.Layout;
            foreach (var button in new[] { "Get Application Used", "Get Application MetaData" })
            {
                // Cleared so a success label from the previous button cannot pass this one's wait.
                GUI.Labels.Clear();
                GUI.Press(button);
                // The button's name is the assert message, so a failure shows which action failed.
                Assert.True(PlayerLoop.Run(() => GUI.Labels.Exists(label => label.EndsWith("success!")), 5), button);
            }
            GUI.Press("Logout");
            Assert.True(PlayerLoop.Run(() => !signedIn(), 5));
        }
        finally
        {
            typeof(PlaygroundMenu).GetMethod("OnPrePlaygroundDestroy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { menu.GetComponent<PlaygroundInitializer>() });
            UnityEngine.Object.Destroy(menu);
            // Unity destroys objects at the end of a frame, so one frame is run to remove the menu
            // before the next test.
            PlayerLoop.RunFrame();
        }
    }

    [Fact]
    public void AServiceCallFailsOnAnErrorStatusAndAFailedBootstrapIsAskedAgainOnTheNextCall()
    {
        SignIn();
        // The 500 answer makes the call reject, which Settles checks with resolved set to false.
        _online.AnswerError("/songdb/v1/songs", 500);
        try
        {
            Assert.True(OnlineRun.Settles(OnlineEngine.SongDatabase.QuerySongDatabase(), false));
        }
        finally
        {
            // Reset to 0 in finally; the next query resolving shows that the normal answer is
            // back.
            _online.AnswerError("/songdb/v1/songs", 0);
        }
        Assert.True(OnlineRun.Settles(OnlineEngine.SongDatabase.QuerySongDatabase()));

        // A locator of its own (the scene's has its addresses already).
        var locator = new ServiceLocator(new HttpEngine_BestHTTP(), "app", "space", "1.0", "default");
        Func<int[]> asked = () => new[] { OnlineRun.Requests("GET", "/v2/applications/app/").Length, OnlineRun.Requests("GET", "/v2/spaces/space/").Length };
        var before = asked();
        _online.AnswerError("/v2/spaces/space/entities", 503);
        try
        {
            // Applications is asked and answers; the failing spaces entities make the request
            // reject.
            Assert.True(OnlineRun.Settles(locator.BuildUbiservicesRequest(2, "/route"), false));
        }
        finally
        {
            _online.AnswerError("/v2/spaces/space/entities", 0);
        }
        string url = null;
        // The retry asks spaces again. The applications answer from the failed call is reused.
        Assert.True(OnlineRun.Settles(locator.BuildUbiservicesRequest(2, "/route").Then(request => url = request.Url)));
        // A third call asks neither, as the counts below show.
        Assert.True(OnlineRun.Settles(locator.BuildUbiservicesRequest(2, "/route")));
        Assert.Equal(_online.Url + "v2/route", url);
        // Applications is asked once in all, and spaces twice: once by the failed call and once by
        // its retry.
        Assert.Equal(new[] { before[0] + 1, before[1] + 2 }, asked());
    }
}
