using System;
using System.Collections.Generic;
using System.Linq;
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
public class ConsoleConnectionTests : ScreenScene
{
    private const string Enable = "{\"__class\":\"JD_EnableAccelValuesSending_ConsoleCommandData\"}";
    private const string Disable = "{\"__class\":\"JD_DisableAccelValuesSending_ConsoleCommandData\"}";

    private ConsoleStandIn _console;
    private readonly List<(int version, string titleId, int protocol, string platform, string name)> _connected = new List<(int, string, int, string, string)>();
    /// <summary>
    /// Arguments of each OnConsoleDisconnected call; the tests show false for a connection
    /// cancelled while connecting, and true for a console close and for a refused protocol.
    /// </summary>
    private readonly List<(string message, bool hadConnection)> _disconnected = new List<(string, bool)>();

    /// <summary>
    /// A singleton shared by every test, so its state and subscribers outlive each test instance.
    /// </summary>
    private static WSManagerScript Socket { get { return WSManagerScript.Instance; } }

    public ConsoleConnectionTests()
    {
        // Clears wizard state that an earlier test's connection flow may have left.
        ConnectionManager.Instance.ResetWizardValues();
        // As the Play button does before the connection flow, and so before the manual-IP screen.
        Statistics.LaunchWizardSession("PlayButton");
        Socket.OnConsoleConnected += OnConnected;
        Socket.OnConsoleDisconnected += OnDisconnected;
    }

    public override void Dispose()
    {
        try
        {
            // Disconnects only a live or pending connection, then waits, with a limit of 10, for
            // Disconnected so the next test does not inherit an open socket.
            if (Socket.connectionState == WSManagerScript.ConnectionState.Connecting || Socket.connectionState == WSManagerScript.ConnectionState.Connected)
                Socket.Disconnect();
            PlayerLoop.Run(() => Socket.connectionState == WSManagerScript.ConnectionState.Disconnected, 10);
        }
        finally
        {
            // Runs even when the wait throws; without it the singleton would keep calling this
            // disposed instance's handlers during later tests.
            Socket.OnConsoleConnected -= OnConnected;
            Socket.OnConsoleDisconnected -= OnDisconnected;
            _console?.Dispose();
            base.Dispose();
        }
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
        // A PS4 connection at loopback, with the game version given instead of one read from
        // discovery.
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
        // Started before the tap so that discovery, which AppScene aims at loopback, finds it.
        StartConsole();

        // The Play button, once its first press has shown the controller tutorial.
        PlayerPrefs.SetInt("PlayModeAlreadyLaunched", 1);
        Tap(Landing(), "PlayButton");

        Assert.True(PlayerLoop.Run(() => _connected.Count > 0, 15));
        Assert.Equal(WSManagerScript.ConnectionState.Connected, Socket.connectionState);
        // The version 2017 comes from the default title ID CUSA04716, as the rules tests map it.
        Assert.Equal((2017, "CUSA04716", 1, "PS4", "Console stand-in"), _connected[0]);
        Assert.Contains("UDP phonescoring.jd.example", _console.Received);
        // The console address comes from the discovery answer, so it is loopback.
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
        // The phone's handshake messages, in the order sent, read from each line's root __class.
        Assert.Equal(new[] { "JD_PhoneDataCmdHandshakeHello", "JD_PhoneDataCmdSync", "JD_PhoneDataCmdSyncEnd" },
            Received("WS ").Select(line => JSON.Parse(line.Substring(3)).GetField("root").GetFieldAsString("__class", "")));
    }

    [Fact]
    public void ConsoleMessagesReachTheScreenThePlayerPrefsAndTheSound()
    {
        // The clip is cleared so the wait below can only pass once the play-sound message with
        // soundIndex 3 sets a clip on this source.
        var sound = AudioManagerScript.Instance.transform.Find("Sound 3").GetComponent<AudioSource>();
        sound.clip = null;
        // A UI setup focusing carousel item 7, a profile with a colour and an avatar, and a sound
        // command.
        StartConsole(
            "{\"__class\":\"JD_PhoneUiSetupData\",\"setupData\":{\"__class\":\"JD_PhoneUiData\",\"mainCarousel\":{\"rows\":[]}}," +
            "\"inputSetup\":{\"isEnabled\":1,\"carouselPosSetup\":{\"rowIndex\":0,\"itemIndex\":7}}}," +
            "{\"__class\":\"JD_ProfilePhoneUiData\",\"name\":\"Dancer\",\"color\":[0.25,0.5,0.75,1],\"image\":\"local://avatar_3\"}," +
            "{\"__class\":\"JD_PlaySound_ConsoleCommandData\",\"soundIndex\":3}");

        ConnectManually(2017);

        Assert.True(PlayerLoop.Run(() => sound.clip != null, 5));
        // The carousel screen shown, focused where the message's input setup says (its rows are the screens' tests').
        var content = UIManagerScript.Instance.uiLayer.GetComponent<TransitionManager>().contentContainer;
        Assert.True(PlayerLoop.Run(() => content.GetComponentInChildren<LanmeRo.Carousel.Carousel>()?.focusedItem == 7, 5));
        Assert.Equal("Dancer", PlayerPrefs.GetString("name"));
        // The second component of the colour [0.25,0.5,0.75,1] is stored as the green preference.
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("green"));
        Assert.Equal("local://avatar_3", PlayerPrefs.GetString("avatarUrl"));
    }

    [Fact]
    public void AccelerometerSendsBatchesOfTheFedValuesWhileEnabled()
    {
        StartConsole(Enable + ",{\"wait\":1}," + Disable);
        bool stopped = false;
        // The stop event is what the Disable command should raise; the loop below feeds values
        // until it fires.
        WSManagerScript.ScoringEventHandler onStop = () => stopped = true;
        Socket.OnShouldStopAccelerometer += onStop;

        ConnectManually(2017);
        Assert.True(PlayerLoop.Run(() =>
        {
            // Six samples per frame, so a message of 10 samples spans frames, and the assertions
            // below check that no batch holds more than 10.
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
        // Every sample goes out as a three-number array in X, Y, Z order.
        Assert.All(batches.SelectMany(batch => batch), value => Assert.Equal(new[] { 0.5, -1, 0.25 }, value.Elements.Select(n => n.AsNumber())));
    }

    [Fact]
    public void CancelAndConsoleClosesEndInTheirDisconnectionMessages()
    {
        var strings = LocalizationManager.Instance;
        var popups = UIManagerScript.Instance.appPopupLayer;
        StartConsole();
        // No wait for Connected here, only for Connecting, so that the cancel lands while the
        // connection is still pending.
        ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
        Assert.True(PlayerLoop.Run(() => Socket.connectionState == WSManagerScript.ConnectionState.Connecting, 5));
        // The cancel button of the loading popup that the connection opens; the failed connection goes back to the
        // wizard, on its press-A screen.
        Tap(UnityEngine.Object.FindObjectOfType<LoadingPanelController>().gameObject);
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        // A cancelled connection reports string 12635 with hadConnection false and raises no
        // connected event.
        Assert.Equal((strings.GetLocalizedString(12635), false), _disconnected[0]);
        Assert.Empty(_connected);

        StartConsole("{\"close\":4004}");
        ConnectManually(2017);
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        Assert.Equal((strings.GetLocalizedString(12745), true), _disconnected[0]);
        // The popup says so, and the connection is over.
        Assert.True(PlayerLoop.Run(() => Shown(popups)?.GetComponent<ErrorPopupController>()?.title == strings.GetLocalizedString(12745), 5));
        Assert.Equal(WSManagerScript.ConnectionState.Disconnected, Socket.connectionState);

        StartConsole(protocolVersion: 4);
        ConnectionManager.Instance.ConnectManually(ConsoleServer.ConsoleType.PS4, 2017, "127.0.0.1");
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
        Assert.Equal((strings.GetLocalizedString(12649), true), _disconnected[0]);
        Assert.Empty(_connected);
    }

    [Fact]
    public void JD2015ConnectsOverTcpShowsTheLobbyAndSendsTheSensorValues()
    {
        // Shared by both game states; MaxCoaches 2 is what gives the lobby its two coach items.
        const string player = "\"PlayerNo\":0,\"MapName\":\"Happy\",\"MaxCoaches\":2,\"PlayerData\":[{\"Name\":\"P1\"}]";
        // CUSA00676 is the JD2015 title ID; the game states go Lobby-like state 1, a one-second
        // wait, then state 2.
        StartConsole(titleId: "CUSA00676", gameStates: "{\"State\":1," + player + "},{\"wait\":1},{\"State\":2," + player + "}");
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

        // The console goes away and closes the connection: the phone is told.
        _console.Dispose();
        _console = null;
        Assert.True(PlayerLoop.Run(() => _disconnected.Count > 0, 5));
    }
}
