// Stand-in for a Crestron Home processor's REST API (a device, not rebuilt): HTTPS on 127.0.0.1 with a self-signed
// certificate made at start, rooms and lights from a JSON file, their state kept in memory.
// Usage: CrestronHome <port> <token> <rooms.json>
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var processor = Processor.Start(int.Parse(args[0]), args[1], JsonNode.Parse(File.ReadAllText(args[2])));
Console.WriteLine($"Crestron Home stand-in on https://127.0.0.1:{args[0]}/cws/api, Ctrl+C stops it");
processor.WaitForShutdown();

public static class Processor
{
    // data: {"rooms":[{"id","name"}],"lights":[{"id","name","roomId","level"}]}
    public static WebApplication Start(int port, string token, JsonNode data)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var certificate = X509CertificateLoader.LoadPkcs12(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).Export(X509ContentType.Pfx), null);

        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
        var app = builder.Build();

        string key = Guid.NewGuid().ToString("N");
        IResult answer(HttpRequest r, Func<IResult> ok) { lock (data) return r.Headers["Crestron-RestAPI-AuthKey"] == key ? ok() : Results.Unauthorized(); }
        IResult list(string name) => Results.Text(new JsonObject { [name] = data[name].DeepClone() }.ToJsonString(), "application/json");

        app.MapGet("/cws/api/login", (HttpRequest r) => r.Headers["Crestron-RestAPI-AuthToken"] == token ? Results.Json(new { authkey = key }) : Results.Unauthorized());
        app.MapGet("/cws/api/rooms", (HttpRequest r) => answer(r, () => list("rooms")));
        app.MapGet("/cws/api/lights", (HttpRequest r) => answer(r, () => list("lights")));
        app.MapPost("/cws/api/lights/SetState", (HttpRequest r, JsonObject body) => answer(r, () =>
        {
            foreach (var state in body["lights"].AsArray())
            {
                var light = data["lights"].AsArray().FirstOrDefault(l => (int)l["id"] == (int)state["id"]);
                if (light == null) return Results.NotFound();
                light["level"] = (int)state["level"];
            }
            return Results.Json(new { status = "success" });
        }));

        app.Start();
        return app;
    }
}
