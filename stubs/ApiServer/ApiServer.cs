// Stand-in for the RensaRix API (the real GraphQL API can't be had): a loopback HTTP server answering the GraphQL
// fields the app's ApiService sends, from data/api.json. Billing is not in the data: every account answers unpaid
// until the process hosting the server calls MarkPaid (a test does); no file, setting or request can make it paid.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace RensaRix.Stubs;

public class ApiServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "api.json")))!;
    private readonly Dictionary<string, string> emailOfToken = new();
    private readonly Dictionary<string, string> paidPlanOfEmail = new();
    private readonly Dictionary<string, string> tunnelOfKey = new();

    private static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

    public string Url { get; }
    public string GraphQLUrl => Url + "graphql";
    public string TunnelCheckUrl => Url + "tunnel-check";

    public ApiServer(int port)
    {
        Url = $"http://localhost:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(Serve);
    }

    /// <summary>Billing: the subscription of this account is paid from now on, with this plan.</summary>
    public void MarkPaid(string email, string planName)
    {
        lock (this) paidPlanOfEmail[email.ToLowerInvariant()] = planName;
    }

    public void Dispose() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        using HttpListenerResponse response = context.Response;
        IPAddress address = context.Request.RemoteEndPoint.Address;
        string caller = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
        string path = context.Request.Url!.AbsolutePath;
        byte[] body;

        if (context.Request.HttpMethod == "POST")
        {
            JsonNode request = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())!;
            string query = (string)request["query"]!;
            string field = Regex.Match(query, @"\{\s*(\w+)").Groups[1].Value;
            string? token = context.Request.Headers["Authorization"]?.Replace("Bearer ", "");
            JsonNode? answer;
            lock (this) answer = Resolve(field, request["variables"], token, caller);
            JsonObject result = new() { ["data"] = new JsonObject { [field] = answer } };
            if (answer == null) result["errors"] = new JsonArray(new JsonObject { ["message"] = $"{field} refused" });
            response.ContentType = "application/json";
            body = Encoding.UTF8.GetBytes(result.ToJsonString());
        }
        else if (path == "/tunnel-check")
        {
            body = Encoding.UTF8.GetBytes(caller);
        }
        else if (path.StartsWith("/files/") && File.Exists(Path.Combine(DataFolder, "files", Path.GetFileName(path))))
        {
            body = File.ReadAllBytes(Path.Combine(DataFolder, "files", Path.GetFileName(path)));
        }
        else
        {
            body = Encoding.UTF8.GetBytes("RensaRix API stand-in");
        }

        response.KeepAlive = false; // one connection per answer: a kept-alive one was at times dropped under the next request
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
    }

    private JsonNode? Resolve(string field, JsonNode? variables, string? token, string caller)
    {
        JsonNode? account = token != null && emailOfToken.TryGetValue(token, out string? email) ? Account(email) : null;
        JsonNode location = data["locations"]!.AsArray().FirstOrDefault(l => (string)l!["ip"]! == caller) ?? data["defaultLocation"]!;
        string? plan = account == null ? null : paidPlanOfEmail.GetValueOrDefault(((string)account["email"]!).ToLowerInvariant());

        switch (field)
        {
            case "authenticate":
                JsonNode? user = Account((string)variables!["email"]!);
                if (user == null || (string)user["password"]! != (string)variables["password"]!) return null;
                string newToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                emailOfToken[newToken] = ((string)user["email"]!).ToLowerInvariant();
                return User(user, newToken);
            case "me":
                return account == null ? null : User(account, token!);
            case "forgotPassword":
                return Account((string)variables!["email"]!) != null;
            case "currentIp":
                return new JsonObject
                {
                    ["ip"] = caller, ["country"] = location["country"]!.DeepClone(), ["countryName"] = location["countryName"]!.DeepClone(),
                    ["state"] = location["state"]!.DeepClone(), ["city"] = location["city"]!.DeepClone(), ["isp"] = location["isp"]!.DeepClone(),
                    ["isSecure"] = data["servers"]!.AsArray().Any(s => (string)s!["endpointIp"]! == caller),
                };
            case "servers":
                return new JsonArray(data["servers"]!.AsArray().Select(s =>
                {
                    JsonNode server = s!.DeepClone();
                    server["dns"] = data["dns"]!.DeepClone();
                    server["allowedIps"] = data["allowedIps"]!.DeepClone();
                    server["datacenter"]!["distance"] = Distance(location, server["datacenter"]!);
                    return server;
                }).ToArray());
            case "requestDetails":
                string key = (string)variables!["publicKey"]!;
                if (plan == null || !data["servers"]!.AsArray().Any(s => (string)s!["id"]! == (string)variables["serverId"]!)) return null;
                if (!tunnelOfKey.ContainsKey(key)) tunnelOfKey[key] = $"{data["tunnelNetwork"]}{tunnelOfKey.Count / 250}.{tunnelOfKey.Count % 250 + 2}/32";
                return new JsonObject { ["tunnelIp"] = tunnelOfKey[key] };
            case "app":
                JsonNode? channel = data["channels"]![(string)variables!["channel"]!];
                if (channel == null) return null;
                string file = (string)channel["file"]!;
                JsonNode app = data["app"]!.DeepClone();
                app["version"] = channel["version"]!.DeepClone();
                app["checksum"] = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Path.Combine(DataFolder, "files", file)))).ToLowerInvariant();
                app["updateUrl"] = Url + "files/" + file;
                return app;
            case "account":
                if (account == null) return null;
                return new JsonObject
                {
                    ["id"] = account["id"]!.DeepClone(), ["active"] = plan != null, ["planName"] = plan,
                    ["services"] = plan == null ? new JsonArray() : data["plans"]![plan]!.DeepClone(),
                    ["subscriptions"] = plan == null ? new JsonArray() : new JsonArray(new JsonObject { ["status"] = "ACTIVE", ["currencyCode"] = "USD" }),
                };
            default:
                return null;
        }
    }

    private JsonNode? Account(string email) =>
        data["accounts"]!.AsArray().FirstOrDefault(a => string.Equals((string)a!["email"]!, email, StringComparison.OrdinalIgnoreCase));

    private static JsonObject User(JsonNode account, string token) => new()
    {
        ["id"] = account["id"]!.DeepClone(), ["token"] = token, ["email"] = account["email"]!.DeepClone(), ["authyEnabled"] = false,
        ["firstName"] = account["firstName"]!.DeepClone(), ["lastName"] = account["lastName"]!.DeepClone(),
        ["name"] = $"{account["firstName"]} {account["lastName"]}",
    };

    /// <summary>Great-circle distance in kilometres (haversine)</summary>
    private static double Distance(JsonNode from, JsonNode to)
    {
        double Rad(JsonNode node, string name) => (double)node[name]! * Math.PI / 180;
        double dLat = Rad(to, "lat") - Rad(from, "lat"), dLon = Rad(to, "lon") - Rad(from, "lon");
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(from, "lat")) * Math.Cos(Rad(to, "lat")) * Math.Pow(Math.Sin(dLon / 2), 2);
        return Math.Round(2 * 6371 * Math.Asin(Math.Sqrt(a)), 1);
    }
}
