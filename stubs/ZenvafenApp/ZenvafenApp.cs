// Stand-in for the ZENVAFEN phone app and its tunnel service, which can't be had here.
//   serve <url>        the tunnel relay: POST /sessions/{id} keeps the phone's answer, GET /sessions/{id} gives it once
//   scan "<QR text>"   the phone: answers the session with the vault key and a fresh Pairing Code, and prints the code
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Web;

namespace Zenvafen.Stubs;

public static class ZenvafenApp
{
    public static async Task<int> Main(string[] args)
    {
        try
        {
            switch (args)
            {
                case ["serve", var url]:
                    await (await StartRelay(url)).WaitForShutdownAsync();
                    return 0;
                case ["scan", var qrText]:
                    Console.WriteLine("Pairing Code: " + await Scan(qrText));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: serve <url> | scan \"<QR text>\"");
                    return 1;
            }
        }
        catch (Exception e) when (e is FormatException or UriFormatException or HttpRequestException)
        {
            Console.Error.WriteLine("error: " + e.Message);
            return 1;
        }
    }

    public static async Task<WebApplication> StartRelay(string url)
    {
        var answers = new ConcurrentDictionary<string, string>();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var relay = builder.Build();
        relay.MapPost("/sessions/{id}", async (string id, HttpRequest request) =>
        {
            answers[id] = await new StreamReader(request.Body).ReadToEndAsync();
            return Results.Ok();
        });
        relay.MapGet("/sessions/{id}", (string id) =>
            answers.TryRemove(id, out var answer) ? Results.Text(answer, "application/json") : Results.NoContent());
        await relay.StartAsync();
        return relay;
    }

    /// <summary>Answers the QR text's session with the key for its vault; returns the Pairing Code.</summary>
    public static async Task<string> Scan(string qrText)
    {
        var qr = new Uri(qrText);
        var vaultId = Guid.Parse(HttpUtility.ParseQueryString(qr.Query)["vault"]
            ?? throw new FormatException("the QR text names no vault"));
        var key = HMACSHA256.HashData(PhoneSecret(), vaultId.ToByteArray());
        var pairingCode = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        using var http = new HttpClient();
        var response = await http.PostAsJsonAsync(qr.GetLeftPart(UriPartial.Path),
            new { key = Convert.ToBase64String(key), pairingCode });
        response.EnsureSuccessStatusCode();
        return pairingCode;
    }

    private static byte[] PhoneSecret()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zenvafen-phone-secret");
        if (!File.Exists(path))
        {
            File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
        }
        return File.ReadAllBytes(path);
    }
}
