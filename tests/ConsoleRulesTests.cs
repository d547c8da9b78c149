/*
 * Tests of the rules below the console connection: the static title ID and protocol checks, and
 * LegacyMessageTranslator, which sits between the phone's messages and a JD2015 client. A
 * Console2015 stub stands in for that client: it records what the translator sends and raises game
 * state and scoring events as if the console had sent them. Phone messages go in through the
 * translator's SendAsync, and what the translator raises for the phone is collected in _messages.
 * Each test gets new instances, so the translator starts with no handshake done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Network.JD2015;
using LightJSON;
using Xunit;
using static LanmeRo.Models.ConsoleServer;
using static LanmeRo.Network.TitleIDValidator;

// The rules the console connection rests on: title IDs, the protocol, and the JD2015 translation.
public class ConsoleRulesTests
{
    [Fact]
    public void TitleIDsGiveTheirGameVersionAndItsCompatibilityWithThisPhone()
    {
        // A Wii U title ID given with PS4 yields 0, not a version.
        Assert.Equal(2015, ExtractGameVersion(ConsoleType.PS4, "CUSA00676"));
        Assert.Equal(2017, ExtractGameVersion(ConsoleType.WIIU, "00050000101EAA00"));
        Assert.Equal(0, ExtractGameVersion(ConsoleType.PS4, "00050000101EAA00"));
        Assert.True(IsJD2015TitleID(ConsoleType.PS4, "CUSA01524"));
        Assert.False(IsJD2015TitleID(ConsoleType.PS4, "CUSA04716"));
        Assert.Equal("CUSA00676", GetTitleIDStringFromConsoleAndVersion(ConsoleType.PS4, 2015));
        Assert.Equal(Compatibility.Compatible, IsVersionCompatibleWithConsoleAndPhone(2015, ConsoleType.PS4));
        Assert.Equal(Compatibility.Compatible, IsVersionCompatibleWithConsoleAndPhone(2016, ConsoleType.X1));
        // 2014 is refused on PS4, and 2015 is refused on Wii U though accepted on PS4.
        Assert.Equal(Compatibility.IncompatibleGame, IsVersionCompatibleWithConsoleAndPhone(2014, ConsoleType.PS4));
        Assert.Equal(Compatibility.IncompatibleGame, IsVersionCompatibleWithConsoleAndPhone(2015, ConsoleType.WIIU));
    }

    [Fact]
    public void DiscoveryAcceptsTheTitleIDsOfTheAnswersPlatformAndOnlyThisAppsProtocol()
    {
        // ValidateTitleID returns when it accepts and throws Exception when it refuses; a PC
        // accepts any string.
        ValidateTitleID(ConsoleType.PS4, "CUSA04716");
        ValidateTitleID(ConsoleType.PC, "any");
        Assert.Throws<Exception>(() => ValidateTitleID(ConsoleType.PS4, "00050000101EAA00"));
        Assert.Throws<Exception>(() => ValidateTitleID(ConsoleType.X1, "1003093254"));
        // Only the v1 prefix of the protocol name is accepted.
        ProtocolValidator.ValidateProtocol("v1.phonescoring.jd.valdemex.com");
        Assert.Throws<Exception>(() => ProtocolValidator.ValidateProtocol("v2.phonescoring.jd.valdemex.com"));
    }

    /// <summary>
    /// A client with no connection: connecting and updating do nothing, closing records its code,
    /// and sending serializes each message into a new JSON object.
    /// </summary>
    private class Console2015 : Client
    {
        // As the phone's messages go on the wire: the translator reuses its message objects.
        public readonly List<JSON> Sent = new List<JSON>();
        /// <summary>
        /// Stays 0 until the translator calls CloseAsync.
        /// </summary>
        public ushort ClosedWith;

        public override void ConnectAsync() { }
        public override void CloseAsync(ushort code, string reason) { ClosedWith = code; }
        public override void SendAsync(PhoneMessage message)
        {
            var json = new JSON(JSON.ValueType.OBJECT);
            message.serialize(json);
            Sent.Add(json);
        }
        public override void Update() { }
        /// <summary>
        /// These call the base client's triggers, as a real client does when the console sends
        /// data.
        /// </summary>
        public void Receive(GameStateData data) { TriggerOnGameStateMessage(new GameStateDataMessageEventArgs(data)); }
        public void Receive(ScoringData data) { TriggerOnScoringMessage(new ScoringDataMessageEventArgs(data)); }
    }

    private readonly Console2015 _console = new Console2015();
    private readonly List<JSON> _messages = new List<JSON>();
    private readonly LegacyMessageTranslator _translator;

    public ConsoleRulesTests()
    {
        _translator = new LegacyMessageTranslator(_console);
        // Each message the translator raises for the phone is recorded, in order.
        _translator.OnMessage += (sender, e) => _messages.Add(e.Data);
    }

    /// <summary>
    /// Wraps the fields in a root object, as the phone sends them: "\"__class\":\"X\"" becomes
    /// {"root":{"__class":"X"}}.
    /// </summary>
    private void Phone(string root)
    {
        _translator.SendAsync(JSON.Parse("{\"root\":{" + root + "}}"));
    }

    // The classes of the messages raised since the last call.
    private string[] Raised()
    {
        // Clearing the list makes each call return only what was raised since the previous one.
        var classes = _messages.Select(m => m.GetFieldAsString("__class", "")).ToArray();
        _messages.Clear();
        return classes;
    }

    /// <summary>
    /// Six identical players, each with CoachId 1, in a state with MaxCoaches 3; stars and
    /// coachSlot apply to every player.
    /// </summary>
    private static GameStateData State(GameStateData.eGameState state, int stars = 0, int coachSlot = 0)
    {
        var player = "{\"PlayerId\":0,\"ColourId\":0,\"AsyncChallenger\":0,\"PhoneId\":0,\"ControllerId\":0,\"CameraId\":0," +
                     "\"CoachId\":1,\"CoachSlotIdx\":" + coachSlot + ",\"Score\":0,\"Stars\":" + stars + ",\"Name\":\"P1\"}";
        return new GameStateData(JSON.Parse("{\"State\":" + (int)state + ",\"MaxCoaches\":3,\"NoPlayers\":1,\"SlotData\":[0,0,0,0,0,0]," +
            "\"PlayerData\":[" + string.Join(",", Enumerable.Repeat(player, 6)) + "],\"PlayerNo\":0,\"SongName\":\"S\",\"Artist\":\"A\",\"MapName\":\"Happy\"}"));
    }

    [Fact]
    public void TheHandshakeIsAnsweredInPlaceAndGameStatesWaitForItsEnd()
    {
        Phone("\"__class\":\"JD_PhoneDataCmdHandshakeHello\"");
        Phone("\"__class\":\"JD_PhoneDataCmdSync\",\"phoneID\":7");
        _console.Receive(State(GameStateData.eGameState.Lobby));

        // Hello is answered with HandshakeContinue, and Sync with SyncStart; the lobby state,
        // coming before the phone's SyncEnd, only yields SyncEnd and no UI setup.
        Assert.Equal(new[] { "JD_PhoneDataCmdHandshakeContinue", "JD_PhoneDataCmdSyncStart", "JD_PhoneDataCmdSyncEnd" },
            _messages.Select(m => m.GetFieldAsString("__class", "")));
        Assert.Equal("jd2015", _messages[0].GetFieldAsString("jdVersion", ""));
        // Continue carries phoneID 0; the later two echo the 7 the phone sent.
        Assert.Equal(new[] { 0.0, 7, 7 }, _messages.Select(m => m.GetFieldAsNumber("phoneID", -1)));

        _messages.Clear();
        // Once the phone has sent its own SyncEnd, the same lobby state yields a UI setup.
        Phone("\"__class\":\"JD_PhoneDataCmdSyncEnd\",\"phoneID\":7");
        _console.Receive(State(GameStateData.eGameState.Lobby));
        Assert.Contains("JD_PhoneUiSetupData", Raised());
    }

    [Fact]
    public void GameStateChangesBecomeScreensSoundsAndAccelerometerCommands()
    {
        AppScene.Ensure();
        // The phone's SyncEnd comes first, so the game states below are translated at once.
        Phone("\"__class\":\"JD_PhoneDataCmdSyncEnd\"");

        _console.Receive(State(GameStateData.eGameState.Lobby));
        // The lobby has as many coaches as MaxCoaches, 3.
        var lobby = _messages[1].GetField("setupData").GetField("lobbySetup");
        Assert.Equal(new[] { "JD_TriggerTransition_ConsoleCommandData", "JD_PhoneUiSetupData", "JD_ProfilePhoneUiData" }, Raised());
        Assert.Equal(3, lobby.GetFieldAsArray("coaches").Count);
        // An unchanged state raises nothing.
        _console.Receive(State(GameStateData.eGameState.Lobby));
        Assert.Empty(Raised());

        _console.Receive(State(GameStateData.eGameState.Game, stars: 1));
        Assert.NotNull(_messages[1].GetField("setupData").GetField("gameplaySetup"));
        Assert.Equal(new[] { "JD_TriggerTransition_ConsoleCommandData", "JD_PhoneUiSetupData", "JD_EnableAccelValuesSending_ConsoleCommandData" }, Raised());
        // A gain of stars within the game only raises a sound, with soundIndex 2.
        _console.Receive(State(GameStateData.eGameState.Game, stars: 2));
        Assert.Equal(2, _messages[0].GetFieldAsNumber("soundIndex", 0));
        Assert.Equal(new[] { "JD_PlaySound_ConsoleCommandData" }, Raised());
        _console.Receive(new ScoringData(JSON.Parse("{\"Rating\":1,\"GoldMove\":true}")));
        // Between them the two scoring results raise a single message, a sound with soundIndex 7.
        _console.Receive(new ScoringData(JSON.Parse("{\"Rating\":0,\"GoldMove\":true}")));
        Assert.Equal(7, _messages[0].GetFieldAsNumber("soundIndex", 0));
        Assert.Single(Raised());

        _console.Receive(State(GameStateData.eGameState.Menus));
        // The menus screen gets a UI setup with no setupData field.
        Assert.Null(_messages[1].GetField("setupData"));
        Assert.Equal(new[] { "JD_TriggerTransition_ConsoleCommandData", "JD_PhoneUiSetupData", "JD_DisableAccelValuesSending_ConsoleCommandData" }, Raised());
        _console.Receive(State(GameStateData.eGameState.NotPhoneScoring));
        Assert.Equal(new[] { "JD_TriggerTransition_ConsoleCommandData", "JD2015_NotPhoneScoring" }, Raised());

        _console.Receive(State(GameStateData.eGameState.Game, coachSlot: -1));
        // A player in a game with coach slot -1 makes the translator close the connection with
        // code 1000.
        Assert.Equal(1000, _console.ClosedWith);
    }

    [Fact]
    public void PhoneCommandsAndSensorValuesBecomeJD2015Messages()
    {
        Phone("\"__class\":\"JD_ChangeCoach_PhoneCommandData\",\"coachId\":2");
        Phone("\"__class\":\"JD_StartGame_PhoneCommandData\"");
        Phone("\"__class\":\"JD_PhoneScoringData\",\"accelData\":[[0.5,-1,2],[0,0,5],[0,0,2]]");

        // The coach change goes out as State 3 carrying Coach 2, the start as State 6, and each of
        // the three accelerometer samples as its own State 5 message.
        Assert.Equal(new[] { 3.0, 6, 5, 5, 5 }, _console.Sent.Select(m => m.GetFieldAsNumber("State", -1)));
        Assert.Equal(2, _console.Sent[0].GetFieldAsNumber("Coach", -1));
        // The two command messages are skipped; the rest are the samples in their X, Y, Z fields.
        var samples = _console.Sent.Skip(2).Select(m => new[] { "X", "Y", "Z" }.Select(axis => (float)m.GetFieldAsNumber(axis, -1)).ToArray()).ToList();
        // Below 1.1 g a value passes; above, the peak so far (at least 2 g) maps to 3.4 g, which clamps once reached.
        Assert.Equal(new[] { 0.5f, -1f, 3.4f }, samples[0], new FloatEquality());
        Assert.Equal(new[] { 0f, 0f, 3.4f }, samples[1], new FloatEquality());
        // The third 2 g value comes after a 5 g peak and passes unchanged.
        Assert.Equal(new[] { 0f, 0f, 2f }, samples[2], new FloatEquality());
    }

    private class FloatEquality : IEqualityComparer<float>
    {
        /// <summary>
        /// A tolerance of 1e-4; the hash is the same for every value, so matching always falls to
        /// Equals.
        /// </summary>
        public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4f; }
        public int GetHashCode(float value) { return 0; }
    }
}
