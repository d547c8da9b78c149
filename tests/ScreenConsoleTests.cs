using System;
using System.Linq;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.Carousel;
using LanmeRo.ConsoleConnection;
using LanmeRo.Lobby;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Start;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The console-driven screens, on the start's scene connected to the console stand-in, which sends the messages of
// its data ({"wait": s} pauses between them) and prints the phone's commands.
public class ScreenConsoleTests : ScreenScene
{
    /// <summary>
    /// These are the classes of the connection's own exchange. Sent drops them so its counts start
    /// at the first command a test triggers.
    /// </summary>
    private static readonly string[] Handshake = { "JD_PhoneDataCmdHandshakeHello", "JD_PhoneDataCmdSync", "JD_PhoneDataCmdSyncEnd" };

    private ConsoleStandIn _console;

    public override void Dispose()
    {
        if (WSManagerScript.Instance.connectionState != WSManagerScript.ConnectionState.Disconnected)
            WSManagerScript.Instance.Disconnect();
        PlayerLoop.Run(() => WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Disconnected, 10);
        _console?.Dispose();
        base.Dispose();
    }

    // A command as the console writes it in an action: JSON text.
    private static string Command(string commandClass, string fields = "")
    {
        // The command is a JSON object written as a string value, so every quote is
        // backslash-escaped, fields included. With commandClass X and fields ,"coachId":3 the
        // result is the JSON string "{\"root\":{\"__class\":\"X\",\"coachId\":3}}".
        return "\"{\\\"root\\\":{\\\"__class\\\":\\\"" + commandClass + "\\\"" + fields.Replace("\"", "\\\"") + "}}\"";
    }

    private static string Action(string title, string commandClass, string fields = "")
    {
        // The title may carry an [icon:...] tag; the screens show it without the tag, as the
        // asserts on Preview, Modes and Look at the TV check.
        return "{\"__class\":\"Phone_Action\",\"title\":\"" + title + "\",\"command\":" + Command(commandClass, fields) + "}";
    }

    private static string Page(string setup, string more = "")
    {
        // setup goes inside setupData, and more is appended after it for siblings such as
        // inputSetup. isPopup is 0 here, and the carousel test replaces that text to get 1.
        return "{\"__class\":\"JD_PhoneUiSetupData\",\"isPopup\":0,\"setupData\":{\"__class\":\"JD_PhoneUiData\"," + setup + "}" + more + "}";
    }

    // As the player connects from help: the manual IP screen, the stand-in's address, OK.
    private void Connect(params string[] messages)
    {
        _console = ConsoleStandIn.Start(new ConsoleStandIn.Options { Data = "{\"messages\":[" + string.Join(",", messages) + "]}" });
        Tap(Landing(), "HelpButton");
        Tap(CurrentScreen, "BtnManualIP");
        var manual = CurrentScreen.GetComponentInChildren<ManualIPContent>();
        manual.ipInputField.text = "127.0.0.1";
        Tap(manual.gameObject, "btnOk");
        Assert.True(PlayerLoop.Run(() => WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Connected, 10));
    }

    // The commands the phone sent after its handshake, as the stand-in printed them, once there are that many.
    private string[] Sent(int count)
    {
        // Only lines prefixed "WS " are phone commands; the prefix is cut off and each remaining
        // JSON is parsed to read root.__class.
        Func<string[]> sent = () => _console.Received.Where(line => line.StartsWith("WS ")).Select(line => line.Substring(3))
            .Where(json => !Handshake.Contains(JSON.Parse(json).GetField("root").GetFieldAsString("__class"))).ToArray();
        // Until's result is not checked: on a timeout Sent returns what arrived, and the caller's
        // Assert.Equal then fails on the shorter array.
        Until(() => sent().Length >= count);
        return sent();
    }

    private static string Position(string commandClass, params int[] indexes)
    {
        // Zip stops at the shorter list, so fewer indexes give fewer fields.
        // Position("ChangeRow_PhoneCommandData", 1) gives
        // {"root":{"__class":"ChangeRow_PhoneCommandData","rowIndex":1}}.
        var fields = new[] { "rowIndex", "itemIndex", "actionIndex" }.Zip(indexes, (field, index) => ",\"" + field + "\":" + index);
        return "{\"root\":{\"__class\":\"" + commandClass + "\"" + string.Concat(fields) + "}}";
    }

    private static bool Until(Func<bool> condition)
    {
        // Waits up to ten seconds of player loop and returns whether the condition came true.
        return PlayerLoop.Run(condition, 10);
    }

    [Fact]
    public void ACarouselPageBuildsTheCarouselFocusesItAndItsTapsSendTheirCommands()
    {
        // Row 0 holds Happy, with the actions Dance and an icon-tagged Preview, then Locked, which
        // is both disabled and locked, then Pop.
        var songs = "{\"__class\":\"Phone_Row\",\"title\":\"Songs\",\"items\":[" +
            "{\"title\":\"Happy\",\"image\":\"\",\"isEnabled\":1,\"actions\":[" + Action("Dance", "JD_Dance_PhoneCommandData") + "," + Action("[icon:X] Preview", "JD_Preview_PhoneCommandData") + "]}," +
            "{\"title\":\"Locked\",\"image\":\"\",\"isEnabled\":0,\"isLocked\":1,\"actions\":[" + Action("Dance", "JD_Dance_PhoneCommandData") + "]}," +
            "{\"title\":\"Pop\",\"image\":\"\",\"isEnabled\":1,\"actions\":[" + Action("Dance", "JD_Dance_PhoneCommandData") + "]}]}";
        // Row 1, with an icon-tagged title, holds Sweat alone.
        var modes = "{\"__class\":\"Phone_Row\",\"title\":\"[icon:Y] Modes\",\"items\":[{\"title\":\"Sweat\",\"image\":\"\",\"isEnabled\":1,\"actions\":[" + Action("Start", "JD_Mode_PhoneCommandData") + "]}]}";
        // Doubled braces are literal in string.Format; the five numbers fill isEnabled,
        // applyOnPopup and the row, item and action indexes.
        Func<int, int, int, int, int, string> inputSetup = (enabled, popup, row, item, action) => string.Format("{{\"__class\":\"InputSetup_ConsoleCommandData\"," +
            "\"isEnabled\":{0},\"applyOnPopup\":{1},\"carouselPosSetup\":{{\"rowIndex\":{2},\"itemIndex\":{3},\"actionIndex\":{4}}}}}", enabled, popup, row, item, action);
        // First comes the page focused on row 0, item 0, action 1, and after 3 s the focus moves
        // to row 1. Then the carousel goes off and on, input is disabled to show the disabledSetup
        // text, and last comes a popup page with the modes row.
        Connect(
            Page("\"mainCarousel\":{\"rows\":[" + songs + "," + modes + "]}", ",\"inputSetup\":" + inputSetup(1, 0, 0, 0, 1) + ",\"disabledSetup\":{\"__class\":\"JD_DisabledScreenPhoneUiData\",\"displayText\":\"[icon:TV] Look at the TV\"}"),
            "{\"wait\":3}", inputSetup(1, 0, 1, 0, 0),
            "{\"wait\":1}", "{\"__class\":\"EnableCarousel_ConsoleCommandData\",\"isEnabled\":0,\"applyOnPopup\":0}",
            "{\"wait\":1}", "{\"__class\":\"EnableCarousel_ConsoleCommandData\",\"isEnabled\":1,\"applyOnPopup\":0}",
            "{\"wait\":1}", inputSetup(0, 0, 0, 0, 0),
            "{\"wait\":1}", Page("\"mainCarousel\":{\"rows\":[" + modes + "]}", ",\"inputSetup\":" + inputSetup(1, 1, 0, 0, 0)).Replace("\"isPopup\":0", "\"isPopup\":1"));

        // The page: rows of items, focused where its input setup says, with the focused item's actions.
        Assert.True(Until(() => ShownScreen != null && ShownScreen.GetComponent<LanmeRo.Carousel.Carousel>() != null));
        var screen = CurrentScreen;
        var carousel = screen.GetComponent<LanmeRo.Carousel.Carousel>();
        var items = screen.GetComponentsInChildren<CarouselItemScript>();
        Assert.Equal(new[] { "Happy", "Locked", "Pop", "Sweat" }, items.Select(item => item.title.text));
        Assert.Equal(new[] { false, true, false, false }, items.Select(item => item.lockedIcon.activeSelf));
        Assert.Equal(new[] { true, false, true, true }, items.Select(item => item.button.isEnable()));
        Assert.Equal((0, 0), (carousel.focusedRow, carousel.focusedItem));
        Func<ActionItemScript[]> actions = () => screen.GetComponentsInChildren<ActionItemScript>();
        // Action index 1 from the input setup makes Preview the selected action, which the first
        // tap below relies on.
        Assert.Equal(new[] { "Dance", "Preview" }, actions().Select(action => action.button.GetComponentInChildren<Text>().text));
        Assert.Equal("Songs", carousel.focusedCategoryNameLabel.GetComponent<Text>().text);

        // Taps: the focused item confirms the selected action; an action moves the focus, then confirms; another
        // row's item moves the row and the item; another item of the row moves the item. Focusing sends nothing.
        Action<int> tapItem = index => items[index].button.OnPointerClick(null);
        // Item 0 is already focused, so this tap sends the selected action, Preview, at (0, 0, 1).
        tapItem(0);
        // The first tap on Dance only moves the action focus (ChangeAction 0); the second sends
        // Dance.
        Tap(actions()[0].gameObject, "button");
        Tap(actions()[0].gameObject, "button");
        // Sweat is in row 1, so the tap sends ChangeRow 1, then ChangeItem (1, 0).
        tapItem(3);
        Frames(1);
        Assert.Equal(new[] { "Start" }, actions().Select(action => action.button.GetComponentInChildren<Text>().text));
        Assert.Equal("Modes", carousel.focusedCategoryNameLabel.GetComponent<Text>().text);
        // Going back to row 0 sends ChangeRow 0 and ChangeItem (0, 0); item 2 in the same row then
        // sends only ChangeItem.
        tapItem(0);
        tapItem(2);
        Assert.Equal(new[]
        {
            Position("JD_Preview_PhoneCommandData", 0, 0, 1),
            Position("ChangeAction_PhoneCommandData", 0, 0, 0),
            Position("JD_Dance_PhoneCommandData", 0, 0, 0),
            Position("ChangeRow_PhoneCommandData", 1),
            Position("ChangeItem_PhoneCommandData", 1, 0),
            Position("ChangeRow_PhoneCommandData", 0),
            Position("ChangeItem_PhoneCommandData", 0, 0),
            Position("ChangeItem_PhoneCommandData", 0, 2),
        }, Sent(8));

        // The console's input setup, carousel switch, disabled input and popup.
        Assert.True(Until(() => carousel.focusedRow == 1));
        // Five frames after the console moved the focus to row 1 there are still eight commands,
        // because a console input setup sends nothing back.
        Frames(5);
        Assert.Equal(8, Sent(8).Length);
        // This is the carousel's row container, which EnableCarousel hides and then shows again.
        var rows = screen.transform.Find("verticalContainerPrefab(Clone)");
        Assert.True(Until(() => !rows.gameObject.activeSelf));
        Assert.True(Until(() => rows.gameObject.activeSelf));
        // The disabling input setup shows the waiting screen with the page's disabledSetup text,
        // its icon tag removed.
        Assert.True(Until(() => Shown(UI.waitingLayer) != null));
        Assert.Equal("Look at the TV", Shown(UI.waitingLayer).GetComponentInChildren<WaitingScreenController>().displayText.text);
        // The isPopup page goes to the game popup layer and clears the waiting screen, while the
        // main screen stays current.
        Assert.True(Until(() => Shown(UI.gamePopupLayer) != null && Shown(UI.waitingLayer) == null));
        var popup = Shown(UI.gamePopupLayer).GetComponent<LanmeRo.Carousel.Carousel>();
        Assert.Equal("Sweat", popup.GetComponentInChildren<CarouselItemScript>().title.text);
        Assert.Equal((0, 0), (popup.focusedRow, popup.focusedItem));
        Assert.Same(screen, CurrentScreen);
    }

    [Fact]
    public void NavigationButtonsAndThePauseSliderSendTheirCommandsTheButtonsOnlyWhileTheConsoleAllowsShortcuts()
    {
        // Shortcuts start enabled, and after 2 s the console disables them. The page has a
        // gameplay setup with a pause slider, a navigation bar of Back and Options, and a Search
        // shortcut.
        Connect("{\"__class\":\"ShortcutSetup_ConsoleCommandData\",\"isEnabled\":1}",
            Page("\"gameplaySetup\":{\"__class\":\"JD_PhoneUiGameplay\",\"coachImage\":\"\",\"text\":\"Keep dancing!\",\"pauseSlider\":{\"__class\":\"Phone_ItemSlider\",\"actions\":[" +
                Action("Slide to pause", "JD_Pause_PhoneCommandData") + "]}},\"navigationBar\":[" + Action("[icon:BACK] Back", "JD_Back_PhoneCommandData") + "," +
                Action("Options", "JD_Options_PhoneCommandData") + "],\"shortcuts\":[" + Action("[icon:SEARCH_FILTER] Search", "JD_Search_PhoneCommandData") + "]"),
            "{\"wait\":2}", "{\"__class\":\"ShortcutSetup_ConsoleCommandData\",\"isEnabled\":0}");

        Assert.True(Until(() => ShownScreen != null && ShownScreen.GetComponentInChildren<PauseSliderScript>() != null));
        var screen = CurrentScreen;
        var buttons = screen.GetComponentsInChildren<SimpleButtonScript>();
        Assert.Equal(new[] { "Back", "Options", "Search" }, buttons.Select(button => button.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { true, false, false }, buttons.Select(button => button.isBack));
        var pause = screen.GetComponentInChildren<PauseSliderScript>();
        Assert.Equal("Slide to pause", pause.GetComponentInChildren<Text>().text);
        Assert.Equal("Keep dancing!", screen.transform.Find("textInfoPrefab(Clone)").GetComponent<Text>().text);
        // Wait for the console's first message to have enabled shortcuts before tapping.
        Assert.True(Until(() => ShortcutModel.enabled));

        Tap(buttons[1].gameObject);
        Tap(buttons[2].gameObject);
        // Escape sends Back's command, third in the expected list.
        Input.PressKey(KeyCode.Escape);
        Frames(2);
        var handle = pause.GetComponentInChildren<Slider>();
        // A release halfway sends nothing; the expected list has no command for it.
        handle.value = 0.5f;
        pause.OnEndDrag(null);
        // Released at the end, the slider sends Pause and springs back to its minimum.
        handle.value = handle.maxValue;
        pause.OnEndDrag(null);
        Assert.Equal(handle.minValue, handle.value);
        // After the console's second message shortcuts are off. The Options tap below then sends
        // nothing, while the pause slider still sends Pause.
        Assert.True(Until(() => !ShortcutModel.enabled));
        Tap(buttons[1].gameObject);
        handle.value = handle.maxValue;
        pause.OnEndDrag(null);
        Assert.Equal(new[] { "Options", "Search", "Back", "Pause", "Pause" }.Select(name => "{\"root\":{\"__class\":\"JD_" + name + "_PhoneCommandData\"}}"), Sent(5));
    }

    [Fact]
    public void ALobbyPageShowsTheCoachesATapSendsItsCoachAndPlaysItsSoundAndTheStartButtonFollowsTheConsole()
    {
        // The coach id travels in the action's command fields, and only coach 0 is
        // selectedOnEnter.
        Func<int, string> coach = id => "{\"__class\":\"JD_PhoneUiCoachItem\",\"image\":\"\",\"selectedOnEnter\":" + (id == 0 ? 1 : 0) + ",\"actions\":[" +
            Action("Select coach", "JD_ChangeCoach_PhoneCommandData", ",\"coachId\":" + id) + "]}";
        // The start button starts disabled, and the console enables it after 2 s.
        Connect(Page("\"lobbySetup\":{\"__class\":\"JD_PhoneUiLobby\",\"coaches\":[" + string.Join(",", Enumerable.Range(0, 5).Select(coach)) +
                "],\"startButton\":{\"__class\":\"Phone_Item\",\"isEnabled\":0,\"actions\":[" + Action("Start", "JD_StartGame_PhoneCommandData") + "]}}"),
            "{\"wait\":2}", "{\"__class\":\"JD_EnableLobbyStartbutton_ConsoleCommandData\",\"isEnabled\":1}");

        Assert.True(Until(() => ShownScreen != null && ShownScreen.GetComponentInChildren<CoachScreenController>() != null));
        var coaches = CurrentScreen.GetComponentInChildren<CoachScreenController>();
        var lanes = coaches.transform.Find("activityPrefab");
        // The five coaches are laid out in three lanes of 2, 2 and 1.
        Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(0, lanes.childCount).Select(i => lanes.GetChild(i).childCount));
        var items = coaches.GetComponentsInChildren<CoachItemScript>();
        Assert.Equal(new[] { true, false, false, false, false }, items.Select(item => item.isHighlighted));
        var start = coaches.transform.Find("startButtonPrefab(Clone)").GetComponent<Button>();
        Assert.False(start.interactable);

        // Output gives what was printed during the tap; the tap plays sound 1000 and moves the
        // highlight to coach 3.
        Assert.Contains("[AudioSource] play sound 1000", Output(() => Tap(items[3].gameObject)));
        Assert.Equal(new[] { false, false, false, true, false }, items.Select(item => item.isHighlighted));
        Assert.True(Until(() => start.interactable));
        // The coach tap and this start tap are the only commands sent, since the console's enable
        // message gets no reply.
        Tap(start.gameObject);
        Assert.Equal(new[] { "{\"root\":{\"__class\":\"JD_ChangeCoach_PhoneCommandData\",\"coachId\":3}}", "{\"root\":{\"__class\":\"JD_StartGame_PhoneCommandData\"}}" }, Sent(2));
    }

    [Fact]
    public void TheConsoleOpensTheKeyboardPlaysASoundAndShowsTheActivityToolbarWhosePhotoButtonTellsIt()
    {
        var sound = AudioManagerScript.Instance.transform.Find("Sound 7").GetComponent<AudioSource>();
        // Clearing the clip first makes the later name check prove that the console's play message
        // set it.
        sound.clip = null;
        // Three messages: a password keyboard, sound index 7, and photo enabled, which shows the
        // activity toolbar.
        Connect("{\"__class\":\"JD_OpenPhoneKeyboard_ConsoleCommandData\",\"isPassword\":1}",
            "{\"__class\":\"JD_PlaySound_ConsoleCommandData\",\"soundIndex\":7}",
            "{\"__class\":\"EnablePhoto_ConsoleCommandData\",\"isEnabled\":1}");

        var toolbar = Builder.activityToolBarPrefab;
        Assert.True(Until(() => toolbar.activeSelf && Shown(UI.gamePopupLayer) != null));
        Assert.Equal("sound 7", sound.clip.name);
        var field = Shown(UI.gamePopupLayer).GetComponent<SearchPopup>().inputField;
        Assert.Equal(InputField.ContentType.Password, field.contentType);
        Assert.True(field.isFocused);
        // A waiting screen first hides the keyboard.
        UI.DisplayWaitingScreen(null);
        Assert.False(field.isFocused);

        // The toolbar's photo button opens the photo booth in the app popup layer, and Escape
        // closes it.
        Tap(toolbar, "PhotoButton");
        Assert.True(Until(() => Shown(UI.appPopupLayer) != null && Shown(UI.appPopupLayer).name == "photoScreenPrefab(Clone)"));
        Input.PressKey(KeyCode.Escape);
        Assert.True(Until(() => Shown(UI.appPopupLayer) == null));
        // Opening the booth sends activity 1 and closing it sends activity 0, in that order.
        Assert.Equal(new[] { 1, 0 }.Select(activity => "{\"root\":{\"__class\":\"JD_PlayerActivity_PhoneCommandData\",\"activity\":" + activity + "}}"), Sent(2));
    }
}
