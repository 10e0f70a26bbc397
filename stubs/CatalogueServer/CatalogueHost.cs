// Stand-in for the catalogue server and relay service, which cannot be had here.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CatalogueServer;

public sealed class CatalogueHost : IDisposable
{
    public const string DefaultPrefix = "http://127.0.0.1:5580/";
    public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
    private readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>(StringComparer.OrdinalIgnoreCase);
    private readonly string basePath;
    private Task loop;

    private sealed class Channel
    {
        public readonly Queue<(Guid dataKey, string payload)> Queue = new Queue<(Guid, string)>();
        public readonly Dictionary<Guid, string> Replies = new Dictionary<Guid, string>();
    }

    public CatalogueHost(string prefix, string dataFolder)
    {
        Prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        DataFolder = dataFolder;
        basePath = new Uri(Prefix.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath;
        listener.Prefixes.Add(Prefix);
    }

    public string Prefix { get; }
    public string DataFolder { get; }

    public void Start()
    {
        listener.Start();
        loop = Task.Run(Listen);
    }

    public void Stop()
    {
        if (listener.IsListening)
        {
            listener.Stop();
            loop?.Wait(TimeSpan.FromSeconds(5));
        }
    }

    public void Dispose()
    {
        Stop();
        listener.Close();
    }

    public string IssueToken()
    {
        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
        tokens[token] = true;
        return token;
    }

    public bool IsValidToken(string token) => token != null && tokens.ContainsKey(token);

    public void Register(string channelId)
    {
        lock (channels)
        {
            if (!channels.ContainsKey(channelId))
                channels[channelId] = new Channel();
        }
    }

    public bool IsRegistered(string channelId)
    {
        lock (channels) return channels.ContainsKey(channelId);
    }

    // What the selector page does: queue a system code for the add-in listening on the channel.
    public Guid Send(string channelId, string code)
    {
        lock (channels)
        {
            if (!channels.TryGetValue(channelId, out var channel))
                throw new InvalidOperationException($"Channel {channelId} is not registered");
            var dataKey = Guid.NewGuid();
            channel.Queue.Enqueue((dataKey, code));
            channel.Replies[dataKey] = null;
            return dataKey;
        }
    }

    // The add-in's reply for dataKey as JSON, or null while there is none.
    public string GetReply(string channelId, Guid dataKey)
    {
        lock (channels)
        {
            return channels.TryGetValue(channelId, out var channel) && channel.Replies.TryGetValue(dataKey, out var reply) ? reply : null;
        }
    }

    public IReadOnlyList<string> SystemCodes() =>
        Directory.Exists(DataFolder)
            ? Directory.EnumerateFiles(DataFolder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(X => X, StringComparer.Ordinal).ToList()
            : new List<string>();

    // The system JSON for a code, or null when the catalogue has no such system.
    public string GetSystemJson(string code)
    {
        var file = Directory.Exists(DataFolder)
            ? Directory.EnumerateFiles(DataFolder, "*.json").FirstOrDefault(X => string.Equals(Path.GetFileNameWithoutExtension(X), code, StringComparison.OrdinalIgnoreCase))
            : null;
        return file == null ? null : File.ReadAllText(file);
    }

    private async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                if (!listener.IsListening)
                    return;
                continue;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    private record Reply(int Status, string ContentType, string Body)
    {
        public static Reply Json(object value, int status = 200) => new Reply(status, "application/json", JsonConvert.SerializeObject(value));
        public static Reply Text(int status, string text) => new Reply(status, "text/plain", text);
    }

    private void Handle(HttpListenerContext context)
    {
        Reply reply;
        try
        {
            reply = Route(context.Request);
        }
        catch (Exception e)
        {
            reply = Reply.Text(500, e.Message);
        }
        try
        {
            var response = context.Response;
            response.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(reply.Body);
                response.ContentType = reply.ContentType + "; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
        catch (Exception)
        {
            // The client went away.
        }
    }

    private Reply Route(HttpListenerRequest request)
    {
        var path = request.Url.AbsolutePath;
        path = path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(basePath.Length) : path;
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        var get = request.HttpMethod == "GET";
        var post = request.HttpMethod == "POST";

        if (parts.Length == 1 && Is(parts[0], "token") && (get || post))
            return Reply.Json(new { token = IssueToken() });

        if (parts.Length == 2 && Is(parts[0], "systems") && get)
            return GetSystem(parts[1], request.QueryString["token"]);

        if (parts.Length is 1 or 2 && Is(parts[0], "selector") && get)
            return new Reply(200, "text/html", SelectorPage.Render(this, parts.Length == 2 ? parts[1] : "nl_NL", basePath));

        if (parts.Length >= 3 && Is(parts[0], "Relay") && Is(parts[2], "GypData"))
            return Relay(parts[1], parts.Skip(3).ToArray(), request);

        return Reply.Text(404, "Not found");
    }

    private Reply GetSystem(string code, string token)
    {
        // The add-in reads the body of a successful reply, as a system or else as an error, so
        // errors go out with status 200 and the error code in the body.
        if (!IsValidToken(token))
            return Reply.Json(new { error = 401, error_description = "Invalid or missing token" });
        var json = GetSystemJson(code);
        if (json == null)
            return Reply.Json(new { error = 404, error_description = $"System {code} not found" });
        return new Reply(200, "application/json", json);
    }

    private Reply Relay(string channelId, string[] rest, HttpListenerRequest request)
    {
        var method = request.HttpMethod;
        if (rest.Length == 0 && method == "POST")
        {
            Register(channelId);
            return Reply.Json(new { ok = true });
        }
        if (rest.Length == 0 && method == "GET")
        {
            lock (channels)
            {
                if (!channels.TryGetValue(channelId, out var channel))
                    return Reply.Text(401, "Channel not registered");
                if (channel.Queue.Count == 0)
                    return Reply.Text(404, "No message");
                var (dataKey, payload) = channel.Queue.Dequeue();
                return Reply.Json(new { dataKey, payload });
            }
        }
        if (rest.Length == 1 && Is(rest[0], "send") && method == "POST")
        {
            var code = ReadJson(request)?["code"]?.ToString();
            if (string.IsNullOrWhiteSpace(code))
                return Reply.Text(400, "Body must be {\"code\": \"...\"}");
            if (!IsRegistered(channelId))
                return Reply.Text(404, "Channel not registered");
            return Reply.Json(new { dataKey = Send(channelId, code) });
        }
        if (rest.Length == 1 && Guid.TryParse(rest[0], out var key) && (method == "POST" || method == "GET"))
        {
            var body = method == "POST" ? ReadJson(request) : null;
            lock (channels)
            {
                if (!channels.TryGetValue(channelId, out var channel) || !channel.Replies.TryGetValue(key, out var stored))
                    return Reply.Text(404, "Unknown data key");
                if (method == "GET")
                    return stored == null ? new Reply(204, null, null) : new Reply(200, "application/json", stored);
                if (body == null)
                    return Reply.Text(400, "Body must be a JSON object");
                channel.Replies[key] = body.ToString(Formatting.None);
                return Reply.Json(new { ok = true });
            }
        }
        return Reply.Text(404, "Not found");
    }

    private static JObject ReadJson(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
        try
        {
            return JToken.Parse(reader.ReadToEnd()) as JObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
