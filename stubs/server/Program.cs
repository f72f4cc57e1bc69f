// Stand-in for the game's server, not the real one: accounts, sessions, profiles and login tickets live in memory,
// and the archive it serves is stubs/game packed at start. It keeps to the contract in the launcher's README.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

// Builds and runs a minimal web app that loads players from data.json, zips the game folder once
// at startup into memory and hashes it, then serves release info, the zip with range support,
// register and login that issue 30-day bearer tokens, and a profile and five-minute ticket behind
// those tokens. Accounts and sessions sit in concurrent dictionaries the handlers share.
StubServer.Create(args).Run();

public static class StubServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://localhost:5080");
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;
        var accounts = new ConcurrentDictionary<string, StubPlayer>(data.Players.ToDictionary(p => p.Username));
        var sessions = new ConcurrentDictionary<string, (StubPlayer Player, DateTimeOffset Expires)>();
        using var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "game"), zip);
        var archive = zip.ToArray();
        var sha256 = Convert.ToHexString(SHA256.HashData(archive));
        var release = new { data.Version, Windows = Build("start.cmd"), Linux = Build("start.sh") };

        app.MapGet("/api/launcher/release", () => release);
        app.MapGet("/downloads/game.zip", () => Results.File(archive, "application/zip", enableRangeProcessing: true));
        app.MapPost("/api/auth/register", (Credentials c) =>
            string.IsNullOrWhiteSpace(c.Username) || string.IsNullOrEmpty(c.Password) ? Results.BadRequest(new { error = "Введите логин и пароль." })
            : c.Password.Length < 8 ? Results.BadRequest(new { error = "Пароль должен быть не короче 8 символов." })
            : !accounts.TryAdd(c.Username, new StubPlayer { Username = c.Username, Password = c.Password }) ? Results.Conflict(new { error = "Этот логин уже занят." })
            : Issue(accounts[c.Username]));
        app.MapPost("/api/auth/login", (Credentials c) => accounts.TryGetValue(c.Username ?? "", out var p) && p.Password == c.Password
            ? Issue(p) : Results.Json(new { error = "Неверный логин или пароль." }, statusCode: 401));
        app.MapGet("/api/profile", (HttpRequest request) => Authorized(request) is { } p ? Results.Ok(new
        {
            player = new { p.Username, p.DisplayName }, stats = new { p.Kills, p.Deaths, p.Wins, p.Matches },
            season = new { data.Season.Name, p.Level, Kills = p.SeasonKills, data.Season.AsValKillRequirement, AsValUnlocked = p.SeasonKills >= data.Season.AsValKillRequirement, data.Season.RewardWeapon }
        }) : Results.Unauthorized());
        app.MapPost("/api/game/ticket", (HttpRequest request) => Authorized(request) is null ? Results.Unauthorized()
            : Results.Ok(new { ticket = Token(), state = Token(), expiresAt = DateTimeOffset.UtcNow.AddMinutes(5) }));
        return app;

        object Build(string executable) => new { url = "downloads/game.zip", size = archive.Length, sha256, executable };
        IResult Issue(StubPlayer player)
        {
            var (token, expiresAt) = (Token(), DateTimeOffset.UtcNow.AddDays(30));
            sessions[token] = (player, expiresAt);
            return Results.Ok(new { token, expiresAt });
        }
        StubPlayer? Authorized(HttpRequest request) => request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ")
            && sessions.TryGetValue(header[7..], out var session) && session.Expires > DateTimeOffset.UtcNow ? session.Player : null;
    }

    static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
}

record Credentials(string? Username, string? Password);
record StubSeason(string Name, int AsValKillRequirement, string RewardWeapon);
record StubData(string Version, StubSeason Season, List<StubPlayer> Players);

sealed class StubPlayer
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int Kills { get; set; }
    public int Deaths { get; set; }
    public int Wins { get; set; }
    public int Matches { get; set; }
    public int Level { get; set; }
    public int SeasonKills { get; set; }
}
