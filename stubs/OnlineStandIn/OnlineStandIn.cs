// Stand-in for the game's online services: the public services' bootstrap (redirection, entities), the game server's
// routes (account, carousel pages, customizable item database, profiles, song database, ugc likes, reports and views)
// and the push registration server, as plain HTTP on 127.0.0.1. Its answers are the JSON files in data/ beside it
// ("{self}" in them stands for its own address), and each "{self}/images/..." address that they name answers one blank
// 1x1 PNG, whatever its extension; posted profiles are kept while it runs. It prints each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public sealed class OnlineStandIn : IDisposable
{
    public sealed class Request
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers;
        public string Body;
    }

    // By method and path: the data file that answers (a replacement of the path's match), or null for an empty object.
    private static readonly (string Method, string Path, string File)[] Routes =
    {
        ("GET", "^/v2/applications/[^/]+/redirection/[^/]*$", "env.json"),
        ("GET", "^/v2/spaces/[^/]+/entities$", "entities.json"),
        ("POST", "^/account/v1/accounts$", "accounts.json"),
        ("POST", "^/carousel/v2/pages/(avatars|skins|jdtv-companion-app)$", "pages-$1.json"),
        ("GET", "^/customizable-itemdb/v1/items$", "items.json"),
        ("GET", "^/songdb/v1/songs$", "songs.json"),
        ("PUT|DELETE", "^/ugc/v2/ugcs/[^/]+/like$", null),
        ("POST", "^/ugc/v2/ugcs/[^/]+/(reports|views)$", null),
        ("GET", "^/profile/$", null),
    };

    private static readonly string DataFolder = Path.Combine(Path.GetDirectoryName(typeof(OnlineStandIn).Assembly.Location), "data");

    // The placeholder of every image: one white pixel.
    private static readonly byte[] Placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

    private readonly HttpListener _listener = new HttpListener();
    private readonly List<Request> _requests = new List<Request>();
    private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
    private readonly Dictionary<string, int> _errors = new Dictionary<string, int>();

    // Listens on the port, or on a free one when it is 0.
    public OnlineStandIn(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = "http://127.0.0.1:" + port + "/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(Serve);
    }

    public string Url { get; private set; }

    public Request[] Requests { get { lock (_requests) return _requests.ToArray(); } }

    // From now on the requests whose path ends with route get this status; 0 answers them as usual again.
    public void AnswerError(string route, int status)
    {
        lock (_errors)
        {
            if (status == 0)
                _errors.Remove(route);
            else
                _errors[route] = status;
        }
    }

    public void Dispose() { _listener.Close(); }

    public static void Main(string[] args)
    {
        var standIn = new OnlineStandIn(args.Length > 0 ? int.Parse(args[0]) : 8090);
        Console.WriteLine("Online services stand-in at " + standIn.Url + " (Ctrl+C stops it)");
        Thread.Sleep(Timeout.Infinite);
    }

    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Serve(context);
            }
            catch (Exception exception)
            {
                Console.WriteLine("[online] " + exception.Message);
            }
        }
    }

    private void Serve(HttpListenerContext context)
    {
        var request = new Request
        {
            Method = context.Request.HttpMethod,
            Path = context.Request.Url.PathAndQuery,
            Headers = context.Request.Headers.AllKeys.ToDictionary(key => key, key => context.Request.Headers[key], StringComparer.OrdinalIgnoreCase),
            Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd(),
        };
        Console.WriteLine("[online] " + request.Method + " " + request.Path + " " + request.Body);
        lock (_requests)
            _requests.Add(request);
        (int, string) answer;
        try
        {
            answer = Answer(request, context.Request.Url.AbsolutePath, context.Request.QueryString["profileIds"]);
        }
        catch (Exception exception)
        {
            answer = (400, "{\"error\":\"" + exception.GetType().Name + "\"}");
        }
        var bytes = answer.Item2 == null ? Placeholder : Encoding.UTF8.GetBytes(answer.Item2.Replace("{self}", Url.TrimEnd('/')));
        context.Response.StatusCode = answer.Item1;
        context.Response.ContentType = answer.Item2 == null ? "image/png" : "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    // Null answers the placeholder image.
    private (int, string) Answer(Request request, string path, string profileIds)
    {
        lock (_errors)
            foreach (var error in _errors.Where(error => path.EndsWith(error.Key)))
                return (error.Value, "{\"error\":\"stand-in error\"}");
        if (path == "/profile/v2/profiles" && request.Method == "GET")
            return (200, "[" + string.Join(",", profileIds.Split(',').Select(id => _profiles.TryGetValue(id, out var kept) ? kept : "{\"profileId\":\"" + id + "\",\"isExisting\":false}")) + "]");
        if (path == "/profile/v2/profiles" && request.Method == "POST")
        {
            // Kept under its profile id, or for a new profile under the platform id it was made for.
            var posted = JsonDocument.Parse(request.Body).RootElement;
            _profiles[(posted.TryGetProperty("profileId", out var id) ? id : posted.GetProperty("platformId")).GetString()] = request.Body;
            return (200, "{}");
        }
        if (request.Method == "GET" && path.StartsWith("/images/") && Directory.GetFiles(DataFolder, "*.json").Any(file => File.ReadAllText(file).Contains("\"{self}" + path + "\"")))
            return (200, null);
        foreach (var route in Routes.Where(route => Regex.IsMatch(request.Method, "^(" + route.Method + ")$") && Regex.IsMatch(path, route.Path)))
            return (200, route.File == null ? "{}" : File.ReadAllText(Path.Combine(DataFolder, Regex.Replace(path, route.Path, route.File))));
        return (404, "{\"error\":\"no such route\"}");
    }
}
