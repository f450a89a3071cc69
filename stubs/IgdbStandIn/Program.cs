// IGDB STAND-IN - not part of AlbeRen. This machine cannot reach IGDB's hosts, whose addresses are
// fixed inside the IGDB package, so this small HTTPS proxy takes their place for local runs and
// tests: clients run with HTTPS_PROXY pointing here and SSL_CERT_FILE trusting the certificate it
// makes at start. It answers CONNECT for id.twitch.tv (client-credentials tokens), api.igdb.com
// (Apicalypse queries on games and platforms, from data/*.json) and images.igdb.com (a blank
// placeholder image for an image id found in the data); any other host is refused.
//
//   dotnet IgdbStandIn.dll [--port 18443] [--cert stand-in.pem] [--data <folder>]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using IgdbStandIn;

// Reads the client pairs and the game and platform records from the data folder, makes a
// self-signed certificate for the three hosts and writes it out once listening on loopback, then
// serves each connection on its own task. A CONNECT to an allowed host is answered, TLS is set up,
// and each inner request goes by host to the token, query or image handler. The query handler
// checks the shared token dictionary, which the token handler fills, against the Client-ID header.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", Environment.GetEnvironmentVariable("ALBEREN_STANDIN_PORT") ?? "18443"));
var certPath = Path.GetFullPath(Arg("--cert", "stand-in.pem"));
var dataDir = Arg("--data", Path.Combine(AppContext.BaseDirectory, "data"));

string[] hosts = ["id.twitch.tv", "api.igdb.com", "images.igdb.com"];
var clients = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "clients.json")))!.AsArray()
    .ToDictionary(c => (string)c!["client_id"]!, c => (string)c!["client_secret"]!);
var endpoints = new Dictionary<string, JsonArray>
{
    ["games"] = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "games.json")))!.AsArray(),
    ["platforms"] = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "platforms.json")))!.AsArray()
};
var imageIds = endpoints.Values.SelectMany(ImageIds).ToHashSet();
var tokens = new ConcurrentDictionary<string, string>(); // access token -> client id
// A 1x1 white PNG.
var blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=IGDB stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
foreach (var host in hosts) names.AddDnsName(host);
request.CertificateExtensions.Add(names.Build());
request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, false));
request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
// Written once listening, so the file's presence tells the wrapper that the stand-in is ready.
File.WriteAllText(certPath + ".tmp", certificate.ExportCertificatePem() + "\n");
File.Move(certPath + ".tmp", certPath, true);
Console.WriteLine($"IGDB stand-in listening on 127.0.0.1:{port}; certificate at {certPath}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        try { await ServeAsync(client); }
        catch (Exception ex) when (ex is IOException or SocketException or System.Security.Authentication.AuthenticationException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { client.Dispose(); }
    });
}

async Task ServeAsync(TcpClient client)
{
    var network = client.GetStream();
    var connect = await Http.ReadRequestAsync(network);
    if (connect == null) return;
    var host = connect.Target.Split(':')[0].ToLowerInvariant();
    if (connect.Method != "CONNECT" || !hosts.Contains(host))
    {
        await Http.WriteResponseAsync(network, 403, "text/plain", Encoding.UTF8.GetBytes($"The IGDB stand-in only serves {string.Join(", ", hosts)}.\n"));
        return;
    }
    await network.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));

    using var tls = new SslStream(network);
    await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
    {
        ServerCertificate = certificate,
        ApplicationProtocols = [SslApplicationProtocol.Http11]
    });
    while (await Http.ReadRequestAsync(tls) is { } inner)
    {
        var (status, type, body) = host switch
        {
            "id.twitch.tv" => Token(inner),
            "api.igdb.com" => Query(inner),
            _ => Image(inner)
        };
        await Http.WriteResponseAsync(tls, status, type, body);
    }
}

(int, string, byte[]) Json(int status, JsonNode node) => (status, "application/json", Encoding.UTF8.GetBytes(node.ToJsonString()));

(int, string, byte[]) Token(Http.Request req)
{
    if (req.Method != "POST" || req.Path != "/oauth2/token")
        return Json(404, new JsonObject { ["status"] = 404, ["message"] = "page not found" });
    var form = HttpUtility.ParseQueryString(req.Query);
    form.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(req.Body)));
    if (form["grant_type"] != "client_credentials")
        return Json(400, new JsonObject { ["status"] = 400, ["message"] = "unsupported grant type" });
    if (form["client_id"] is not { } id || !clients.TryGetValue(id, out var secret))
        return Json(400, new JsonObject { ["status"] = 400, ["message"] = "invalid client" });
    if (form["client_secret"] != secret)
        return Json(403, new JsonObject { ["status"] = 403, ["message"] = "invalid client secret" });
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(15)).ToLowerInvariant();
    // Tokens are kept for the life of the process and never lapse here, whatever expires_in says,
    // unlike Twitch's app tokens, which expire.
    tokens[token] = id;
    return Json(200, new JsonObject { ["access_token"] = token, ["expires_in"] = 5000000, ["token_type"] = "bearer" });
}

(int, string, byte[]) Query(Http.Request req)
{
    var authorization = req.Headers.GetValueOrDefault("authorization", "");
    var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization[7..].Trim() : "";
    if (!tokens.TryGetValue(token, out var owner) || owner != req.Headers.GetValueOrDefault("client-id"))
        return Json(401, new JsonObject { ["message"] = "Authorization Failure. Have you tried:", ["Tips"] = "Ensure you send a valid Client-ID and a Bearer token issued for it." });
    var endpoint = req.Path.StartsWith("/v4/") ? req.Path[4..].TrimEnd('/') : "";
    if (req.Method != "POST" || !endpoints.TryGetValue(endpoint, out var records))
        return Json(404, new JsonObject { ["message"] = $"Unknown endpoint '{req.Path}'" });
    try
    {
        return Json(200, Apicalypse.Run(records, Encoding.UTF8.GetString(req.Body)));
    }
    catch (FormatException ex)
    {
        return Json(400, new JsonArray(new JsonObject { ["title"] = "Syntax Error", ["status"] = 400, ["cause"] = ex.Message }));
    }
}

(int, string, byte[]) Image(Http.Request req)
{
    // /igdb/image/upload/t_<size>/<image_id>.<jpg|png>
    var parts = req.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    var ok = req.Method == "GET" && parts.Length == 5 && parts[0] == "igdb" && parts[1] == "image" && parts[2] == "upload"
        && parts[3].StartsWith("t_") && imageIds.Contains(Path.GetFileNameWithoutExtension(parts[4]));
    // Every known image id gets the same placeholder PNG whatever size or extension is asked for,
    // unlike images.igdb.com, which serves the actual picture at that size.
    return ok ? (200, "image/png", blankPng) : (404, "text/plain", Encoding.UTF8.GetBytes("Not Found\n"));
}

static IEnumerable<string> ImageIds(JsonNode? node) => node switch
{
    JsonObject o => o.SelectMany(p => p.Key == "image_id" && p.Value is JsonValue v ? [v.ToString()] : ImageIds(p.Value)),
    JsonArray a => a.SelectMany(ImageIds),
    _ => []
};
