using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.ConsoleConnection;
using LanmeRo.Lobby;
using LanmeRo.Localization;
using LanmeRo.Models;
using LanmeRo.Network;
using LightJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The console connection jobs, run from the app's entry points on the start's scene against the console stand-in.
public class ConsoleConnectionTests : IDisposable
{
    private const string Enable = "{\"__class\":\"JD_EnableAccelValuesSending_ConsoleCommandData\"}";
    private const string Disable = "{\"__class\":\"JD_DisableAccelValuesSending_ConsoleCommandData\"}";

    private ConsoleStandIn _console;
    private readonly List<(FieldInfo field, object prefab)> _prefabs = new List<(FieldInfo, object)>();
    private readonly List<(int version, string titleId, int protocol, string platform, string name)> _connected = new List<(int, string, int, string, string)>();
    private readonly List<(string message, bool hadConnection)> _disconnected = new List<(string, bool)>();

    private static WSManagerScript Socket { get { return WSManagerScript.Instance; } }

    public ConsoleConnectionTests()
    {
        AppScene.Ensure();
        ConsoleDiscoveryAgentCustomJD.BroadcastAddress = IPAddress.Loopback;
        ConnectionManager.Instance.ResetWizardValues();
        // As the Play button does before the connection flow, and so before the manual-IP screen.
        Statistics.LaunchWizardSession("PlayButton");
        // A lost connection shows its message in the error popup.
        var error = Use("errorPopupPrefab", typeof(ErrorPopupController));
        error.GetComponent<ErrorPopupController>().errorText = Child<Text>(error, "Text");
        Socket.OnConsoleConnected += OnConnected;
        Socket.OnConsoleDisconnected += OnDisconnected;
    }

    public void Dispose()
    {
        try
        {
            if (Socket.connectionState == WSManagerScript.ConnectionState.Connecting || Socket.connectionState == WSManagerScript.ConnectionState.Connected)
                Socket.Disconnect();
            PlayerLoop.Run(() => Socket.connectionState == WSManagerScript.ConnectionState.Disconnected, 10);
        }
        finally
        {
            Socket.OnConsoleConnected -= OnConnected;
            Socket.OnConsoleDisconnected -= OnDisconnected;
            _console?.Dispose();
            _prefabs.ForEach(p => p.field.SetValue(UIBuilderScript.Instance, p.prefab));
        }
    }

    // The builder's prefab of that field for this test, as the scene file holds it: the start's placeholders hold only
    // their root's components, and the screens these jobs reach need some of their children.
    private GameObject Use(string field, params Type[] components)
    {
        var info = typeof(UIBuilderScript).GetField(field);
        _prefabs.Add((info, info.GetValue(UIBuilderScript.Instance)));
        var prefab = GameObject.Prefab(field, components);
        info.SetValue(UIBuilderScript.Instance, prefab);
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name, typeof(T)).GetComponent<T>();
    }

    private void OnConnected(int version, string titleId, int protocol, string platform, string name)
    {
        _connected.Add((version, titleId, protocol, platform, name));
    }

    private void OnDisconnected(string message, bool hadConnection)
    {
        _disconnected.Add((message, hadConnection));
    }

    private void StartConsole(string messages = "", string titleId = "CUSA04716", int protocolVersion = 1, string gameStates = "")
    {
        _console?.Dispose();
        _connected.Clear();
        _disconnected.Clear();
        _console = ConsoleStandIn.Start(new ConsoleStandIn.Options
        {
            TitleId = titleId,
            ProtocolVersion = protocolVersion,
            Data = "{\"messages\":[" + messages + "],\"gameStates\":[" + gameStates + "]}"
        });
    }

    private void ConnectManually(int gameVersion)
    {
        ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, gameVersion, "127.0.0.1");
        Assert.True(PlayerLoop.Run(() => _connected.Count > 0, 10));
    }

    private string[] Received(string prefix)
    {
        return _console.Received.Where(line => line.StartsWith(prefix)).ToArray();
    }

    [Fact]
    public void LaunchConnectionFlowDiscoversTheStandInAndCompletesTheHandshake()
    {
        StartConsole();

        ConnectionManager.Instance.LaunchConnectionFlow();

        Assert.True(PlayerLoop.Run(() => _connected.Count > 0, 15));
        Assert.Equal(WSManagerScript.ConnectionState.Connected, Socket.connectionState);
        Assert.Equal((2017, "CUSA04716", 1, "PS4", "Console stand-in"), _connected[0]);
        Assert.Contains("UDP phonescoring.jd.example", _console.Received);
        Assert.Equal("127.0.0.1", Socket.console.IP);
    }

    [Fact]
    public void ConnectManuallyCompletesTheHandshake()
    {
        StartConsole();

        ConnectManually(2017);

        Assert.Equal(WSManagerScript.ConnectionState.Connected, Socket.connectionState);
        Assert.Equal((2017, "CUSA04716", 1, "PS4", "Console stand-in"), _connected[0]);
        // The phone's last handshake message may still be on its way to the stand-in.
        Assert.True(PlayerLoop.Run(() => Received("WS ").Length >= 3, 5));
        Assert.Equal(new[] { "JD_PhoneDataCmdHandshakeHello", "JD_PhoneDataCmdSync", "JD_PhoneDataCmdSyncEnd" },
            Received("WS ").Select(line => JSON.Parse(line.Substring(3)).GetField("root").GetFieldAsString("__class", "")));
    }

    [Fact]
    public void ConsoleMessagesReachTheScreenThePlayerPrefsAndTheSound()
    {
        var sound = new GameObject("sound", typeof(AudioClipScript));
        sound.GetComponent<AudioClipScript>().soundID = 42;
        sound.GetComponent<AudioClipScript>().audioClipList = new List<AudioClip> { new AudioClip { name = "star" } };
        PlayerLoop.RunFrame();
        sound.GetComponent<AudioSource>().clip = null;
        StartConsole(
            "{\"__class\":\"JD_PhoneUiSetupData\",\"setupData\":{\"__class\":\"JD_PhoneUiData\",\"mainCarousel\":{\"rows\":[]}}," +
            "\"inputSetup\":{\"isEnabled\":1,\"carouselPosSetup\":{\"rowIndex\":0,\"itemIndex\":7}}}," +
            "{\"__class\":\"JD_ProfilePhoneUiData\",\"name\":\"Dancer\",\"color\":[0.25,0.5,0.75,1],\"image\":\"local://avatar_3\"}," +
            "{\"__class\":\"JD_PlaySound_ConsoleCommandData\",\"soundIndex\":42}");

        ConnectManually(2017);

        Assert.True(PlayerLoop.Run(() => sound.GetComponent<AudioSource>().clip != null, 5));
        // The carousel screen shown, focused where the message's input setup says (its rows are the screens' tests').
        var content = UIManagerScript.Instance.uiLayer.GetComponent<TransitionManager>().contentContainer;
        Assert.True(PlayerLoop.Run(() => content.GetComponentInChildren<LanmeRo.Carousel.Carousel>()?.focusedItem == 7, 5));
        Assert.Equal("Dancer", PlayerPrefs.GetString("name"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("green"));
        Assert.Equal("local://avatar_3", PlayerPrefs.GetString("avatarUrl"));
        UnityEngine.Object.Destroy(sound);
    }

    [Fact]
    public void AccelerometerSendsBatchesOfTheFedValuesWhileEnabled()
    {
        StartConsole(Enable + ",{\"wait\":1}," + Disable);
        bool stopped = false;
        WSManagerScript.ScoringEventHandler onStop = () => stopped = true;
        Socket.OnShouldStopAccelerometer += onStop;

        ConnectManually(2017);
        Assert.True(PlayerLoop.Run(() =>
        {
            for (int i = 0; i < 6; i++)
                Input.AddAcceleration(new Vector3(0.5f, -1f, 0.25f));
            return stopped;
        }, 5));
        Socket.OnShouldStopAccelerometer -= onStop;
        // Values fed once stopped must not be sent.
        PlayerLoop.Run(() => { Input.AddAcceleration(Vector3.one); return false; }, 0.5f);

        var batches = Received("WS {\"root\":{\"__class\":\"JD_PhoneScoringData\"")
            .Select(line => JSON.Parse(line.Substring(3)).GetField("root").GetFieldAsArray("accelData")).ToList();
        Assert.NotEmpty(batches);
        Assert.All(batches, batch => Assert.InRange(batch.Count, 1, 10));
        Assert.Contains(batches, batch => batch.Count == 10);
        Assert.All(batches.SelectMany(batch => batch), value => Assert.Equal(new[] { 0.5, -1, 0.25 }, value.Elements.Select(n => n.AsNumber())));
    }

    [Fact]
    public void CancelAndConsoleClosesEndInTheirDisconnectionMessages()
    {
        var strings = LocalizationManager.Instance;
        // A connection that fails before the handshake shows the wizard's press-A screen.
        var wizard = Use("helpWizardContainerPrefab");
        Child(Child(wizard, "Scroll View", typeof(ScrollRect)), "Viewport");
        Child(Child(wizard, "Container"), "Title Text", typeof(Text));
        Child(Child(wizard, "Top Menu"), "Back");
        var pressA = Use("pressAContentPrefab", typeof(PressAContent)).GetComponent<PressAContent>();
        pressA.mainScreen = Child<RawImage>(pressA.gameObject, "mainScreen");
        pressA.deviceScreen = Child<RawImage>(pressA.gameObject, "deviceScreen");
        pressA.titleMainScreen = Child<Text>(pressA.gameObject, "titleMainScreen");
        pressA.launchTheGameText = Child<Text>(pressA.gameObject, "launchTheGameText");
        pressA.btnOk = Child<Button>(pressA.gameObject, "btnOk");

        StartConsole();
        ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
        Assert.True(PlayerLoop.Run(() => Socket.connectionState == WSManagerScript.ConnectionState.Connecting, 5));
        new GameObject("loading", typeof(LoadingPanelController)).GetComponent<LoadingPanelController>().CancelButtonTapped();
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        Assert.Equal((strings.GetLocalizedString(12635), false), _disconnected[0]);
        Assert.Empty(_connected);

        StartConsole("{\"close\":4004}");
        ConnectManually(2017);
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        Assert.Equal((strings.GetLocalizedString(12745), true), _disconnected[0]);

        StartConsole(protocolVersion: 4);
        ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        Assert.Equal((strings.GetLocalizedString(12649), true), _disconnected[0]);
        Assert.Empty(_connected);
    }

    [Fact]
    public void JD2015ConnectsOverTcpShowsTheLobbyAndSendsTheSensorValues()
    {
        const string player = "\"PlayerNo\":0,\"MapName\":\"Happy\",\"MaxCoaches\":2,\"PlayerData\":[{\"Name\":\"P1\"}]";
        StartConsole(titleId: "CUSA00676", gameStates: "{\"State\":1," + player + "},{\"wait\":1},{\"State\":2," + player + "}");
        var lobby = Use("lobbyPrefab", typeof(CoachScreenController)).GetComponent<CoachScreenController>();
        lobby.activityPrefab = Child(lobby.gameObject, "activity");
        lobby.coachLanePrefab = GameObject.Prefab("coachLanePrefab");
        lobby.coachItemPrefab = GameObject.Prefab("coachItemPrefab", typeof(CoachItemScript));
        lobby.startButtonPrefab = GameObject.Prefab("startButtonPrefab", typeof(Button)).GetComponent<Button>();

        var content = UIManagerScript.Instance.uiLayer.GetComponent<TransitionManager>().contentContainer;

        ConnectManually(2015);
        // The lobby screen shown, with a coach per coach of the game state.
        Assert.True(PlayerLoop.Run(() => content.GetComponentsInChildren<CoachItemScript>().Length == 2, 5));
        Assert.True(PlayerLoop.Run(() =>
        {
            Input.AddAcceleration(new Vector3(0.5f, -1f, 0.25f));
            return Received("JD2015 Sensor").Length > 0;
        }, 10));

        Assert.Equal(2015, _connected[0].version);
        Assert.Contains("JD2015 Sensor 0.5 -1 0.25", _console.Received);
        Assert.Contains("JD2015 game state ack", _console.Received);
    }
}
