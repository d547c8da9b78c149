// Stand-in for the game console running the dance game, as the phone meets it on the network, on 127.0.0.1 only: it
// answers the phone's discovery (UDP 6000), serves the WebSocket protocol of the 2016 and later games
// (ws://127.0.0.1:8080/smartphone) and the JD2015 binary protocol of the PS4 2015 game (TCP 1025), sends the messages
// and game states of its data file, and prints every message the phone sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

public sealed partial class ConsoleStandIn : IDisposable
{
    public const string Protocol = "v1.phonescoring.jd.valdemex.com";

    public class Options
    {
        public string Platform = "PS4";
        public string TitleId = "CUSA04716";
        public string ConsoleName = "Console stand-in";
        public int GameVersion = 2017;
        public int ProtocolVersion = 1;
        // The data file's text: {"messages": [...], "gameStates": [...]}; an entry {"wait": seconds} pauses, and a
        // message entry {"close": code, "reason": text} closes the WebSocket.
        public string Data = "{}";
    }

    private static readonly JsonSerializerOptions Raw = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly string[] PhoneStates = { "Connect", "Disconnect", "WaitingForLobby", "Lobby", "Game", "Sensor", "DanceNow", "Menu" };
    private static readonly string[] PlayerFields = { "PlayerId", "ColourId", "AsyncChallenger", "PhoneId", "ControllerId", "CameraId", "CoachId", "CoachSlotIdx", "Score", "Stars" };

    private readonly Options _options;
    private readonly JsonElement _data;
    // Port 8080 also serves HTTP: another file of this class adds its routes to _http in AddRoutes.
    private readonly HttpServer _http;
    private readonly UdpClient _udp;
    private readonly TcpListener _tcp;
    private readonly List<TcpClient> _tcpClients = new List<TcpClient>();
    private readonly List<string> _received = new List<string>();
    private int _lastPhoneId;
    private volatile bool _disposed;

    partial void AddRoutes();

    public static ConsoleStandIn Start(Options options)
    {
        return new ConsoleStandIn(options);
    }

    private ConsoleStandIn(Options options)
    {
        _options = options;
        _data = JsonDocument.Parse(options.Data).RootElement;
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6000));
        _tcp = new TcpListener(IPAddress.Loopback, 1025);
        _tcp.Start();
        _http = new HttpServer(IPAddress.Loopback, 8080);
        _http.AddWebSocketService<Session>("/smartphone", session => session.Owner = this);
        AddRoutes();
        _http.Start();
        Background(AnswerDiscovery);
        Background(AcceptJD2015);
    }

    // What the phone sent, in order, as printed.
    public string[] Received
    {
        get { lock (_received) return _received.ToArray(); }
    }

    public void Dispose()
    {
        _disposed = true;
        _udp.Close();
        _tcp.Stop();
        lock (_tcpClients)
            _tcpClients.ForEach(client => client.Close());
        _http.Stop();
    }

    public static void Main(string[] args)
    {
        var options = new Options();
        var dataFile = Path.Combine(AppContext.BaseDirectory, "messages.json");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--platform": options.Platform = args[i + 1]; break;
                case "--title-id": options.TitleId = args[i + 1]; break;
                case "--name": options.ConsoleName = args[i + 1]; break;
                case "--game-version": options.GameVersion = int.Parse(args[i + 1]); break;
                case "--protocol-version": options.ProtocolVersion = int.Parse(args[i + 1]); break;
                case "--data": dataFile = args[i + 1]; break;
                default: throw new ArgumentException("Unknown option " + args[i]);
            }
        }
        options.Data = File.ReadAllText(dataFile);
        Start(options);
        Console.WriteLine("Console stand-in: " + options.Platform + " " + options.TitleId + " on 127.0.0.1 (UDP 6000, ws 8080, TCP 1025), data " + dataFile);
        Thread.Sleep(Timeout.Infinite);
    }

    private void Print(string line)
    {
        lock (_received)
            _received.Add(line);
        Console.WriteLine("phone> " + line);
    }

    private static void Background(ThreadStart work)
    {
        new Thread(work) { IsBackground = true }.Start();
    }

    private static string Json(Dictionary<string, object> fields)
    {
        return JsonSerializer.Serialize(fields, Raw);
    }

    private IEnumerable<JsonElement> Entries(string name)
    {
        return _data.TryGetProperty(name, out var list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>();
    }

    private static double Wait(JsonElement entry)
    {
        return entry.TryGetProperty("wait", out var wait) ? wait.GetDouble() : -1;
    }

    // Discovery: the phone's text to port 6000 gets the console's description at the sender's port 7000.
    private void AnswerDiscovery()
    {
        var answer = Encoding.ASCII.GetBytes(Json(new Dictionary<string, object>
        {
            { "platform", _options.Platform }, { "titleId", _options.TitleId }, { "protocol", Protocol }, { "consoleName", _options.ConsoleName }
        }));
        while (!_disposed)
        {
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var text = Encoding.ASCII.GetString(_udp.Receive(ref from));
                if (_disposed)
                    return;
                Print("UDP " + text);
                if (text == "phonescoring.jd.example")
                    _udp.Send(answer, answer.Length, new IPEndPoint(from.Address, 7000));
            }
            catch (Exception) { }
        }
    }

    // The WebSocket protocol: the handshake, then the data file's messages in order.
    private class Session : WebSocketBehavior
    {
        internal ConsoleStandIn Owner;

        public Session()
        {
            Protocol = ConsoleStandIn.Protocol;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            Owner.Print("WS " + e.Data);
            var message = JsonDocument.Parse(e.Data).RootElement;
            var messageClass = message.TryGetProperty("root", out var root) && root.TryGetProperty("__class", out var c) ? c.GetString() : null;
            var options = Owner._options;
            if (messageClass == "JD_PhoneDataCmdHandshakeHello")
            {
                Send(Json(new Dictionary<string, object>
                {
                    { "__class", "JD_PhoneDataCmdHandshakeContinue" }, { "protocolVersion", options.ProtocolVersion },
                    { "jdVersion", "jd" + options.GameVersion }, { "phoneID", Interlocked.Increment(ref Owner._lastPhoneId) },
                    { "titleID", options.TitleId }, { "platformName", options.Platform }, { "consoleName", options.ConsoleName }
                }));
            }
            else if (messageClass == "JD_PhoneDataCmdSync")
            {
                Send("{\"__class\":\"JD_PhoneDataCmdSyncEnd\"}");
            }
            else if (messageClass == "JD_PhoneDataCmdSyncEnd")
            {
                Background(SendMessages);
            }
        }

        private void SendMessages()
        {
            foreach (var entry in Owner.Entries("messages"))
            {
                if (State != WebSocketState.Open)
                    return;
                if (Wait(entry) >= 0)
                    Thread.Sleep(TimeSpan.FromSeconds(Wait(entry)));
                else if (entry.TryGetProperty("close", out var code))
                    Context.WebSocket.Close(code.GetUInt16(), entry.TryGetProperty("reason", out var reason) ? reason.GetString() : string.Empty);
                else
                    Send(entry.GetRawText());
            }
        }
    }

    // The JD2015 protocol: every half second the current game state (the data file's entries in order), while the
    // phone's messages are printed.
    private void AcceptJD2015()
    {
        while (!_disposed)
        {
            try
            {
                var client = _tcp.AcceptTcpClient();
                lock (_tcpClients)
                    _tcpClients.Add(client);
                Background(() => SendGameStates(client.GetStream()));
                Background(() => ReadJD2015(client));
            }
            catch (Exception) { }
        }
    }

    private void SendGameStates(NetworkStream stream)
    {
        byte[] current = null;
        Action<DateTime> hold = end =>
        {
            while (DateTime.UtcNow < end && !_disposed)
            {
                Thread.Sleep(500);
                if (current != null)
                    stream.Write(current);
            }
        };
        try
        {
            foreach (var entry in Entries("gameStates"))
            {
                if (Wait(entry) >= 0)
                {
                    hold(DateTime.UtcNow.AddSeconds(Wait(entry)));
                    continue;
                }
                current = GameState(entry);
                stream.Write(current);
            }
            hold(DateTime.MaxValue);
        }
        catch (Exception) { }
    }

    private void ReadJD2015(TcpClient client)
    {
        var reader = new BinaryReader(client.GetStream());
        try
        {
            while (true)
            {
                var payload = reader.ReadBytes(reader.ReadInt32() - 4);
                var kind = BitConverter.ToInt32(payload, 0);
                Func<int, string> number = i => BitConverter.ToSingle(payload, 4 * i).ToString(CultureInfo.InvariantCulture);
                Print("JD2015 " + (kind == 15 ? "game state ack" : kind == 14 ? "scoring ack"
                    : kind == 3 ? "Lobby coach " + BitConverter.ToInt32(payload, 4)
                    : kind == 5 ? "Sensor " + number(1) + " " + number(2) + " " + number(3)
                    : kind < PhoneStates.Length ? PhoneStates[kind] : "type " + kind));
            }
        }
        catch (Exception) { }
        client.Close();
    }

    // A type 7 packet, framed: its fields are GameStateData's JSON names; missing ones are 0 or empty.
    private static byte[] GameState(JsonElement entry)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        Func<JsonElement, string, int> number = (e, name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v)
                ? (v.ValueKind == JsonValueKind.Number ? v.GetInt32() : v.ValueKind == JsonValueKind.True ? 1 : 0) : 0;
        Action<string> text = s =>
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            writer.Write(bytes.Length);
            writer.Write(bytes);
            writer.Write(new byte[(4 - bytes.Length % 4) % 4]);
        };
        Func<string, JsonElement[]> list = name =>
        {
            var array = entry.TryGetProperty(name, out var v) ? v.EnumerateArray().ToArray() : new JsonElement[0];
            return array.Concat(new JsonElement[6]).Take(6).ToArray();
        };
        Func<string, string> field = name => entry.TryGetProperty(name, out var v) ? v.GetString() : string.Empty;

        writer.Write(0);
        writer.Write(7u);
        writer.Write(number(entry, "State"));
        writer.Write(number(entry, "MaxCoaches"));
        writer.Write(number(entry, "NoPlayers"));
        foreach (var slot in list("SlotData"))
            writer.Write(slot.ValueKind == JsonValueKind.Number ? slot.GetInt32() : 0);
        foreach (var player in list("PlayerData"))
        {
            foreach (var name in PlayerFields)
                writer.Write(number(player, name));
            text(player.ValueKind == JsonValueKind.Object && player.TryGetProperty("Name", out var n) ? n.GetString() : string.Empty);
        }
        writer.Write(number(entry, "PlayerNo"));
        text(field("SongName"));
        text(field("Artist"));
        text(field("MapName"));
        writer.Write(number(entry, "WDF"));
        stream.Position = 0;
        writer.Write((int)stream.Length);
        return stream.ToArray();
    }
}
