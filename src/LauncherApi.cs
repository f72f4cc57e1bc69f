/*
 * Wraps the server's JSON endpoints as typed calls that all go through SendAsync. SendAsync
 * serializes an optional body, adds a bearer token when given a session, and turns any non-success
 * status into an HttpRequestException carrying the server's "error" text and the status code.
 * Describe and IsRefused then sort those exceptions for the panels: a null status code means no
 * answer arrived at all.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace RushedOverLauncher;

/// <summary>Client of the game's server; the base address comes from LAUNCHER_API_URL.</summary>
sealed class LauncherApi
{
    /// <summary>
    /// An empty variable counts as unset; the installer shares this client, so a build's relative
    /// URL resolves against the same base.
    /// </summary>
    public HttpClient Http { get; } = new() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("LAUNCHER_API_URL") is { Length: > 0 } url ? url : "http://localhost:5080/") };

    public Task<LauncherRelease> GetReleaseAsync() => SendAsync<LauncherRelease>(HttpMethod.Get, "api/launcher/release");
    public Task<StoredSession> RegisterAsync(string username, string password) => SendAsync<StoredSession>(HttpMethod.Post, "api/auth/register", null, new { username, password });
    public Task<StoredSession> LoginAsync(string username, string password) => SendAsync<StoredSession>(HttpMethod.Post, "api/auth/login", null, new { username, password });
    public Task<PlayerProfile> GetProfileAsync(StoredSession session) => SendAsync<PlayerProfile>(HttpMethod.Get, "api/profile", session);
    public Task<GameLoginTicket> GetTicketAsync(StoredSession session) => SendAsync<GameLoginTicket>(HttpMethod.Post, "api/game/ticket", session);

    async Task<T> SendAsync<T>(HttpMethod method, string path, StoredSession? session = null, object? body = null)
    {
        using var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
        if (session is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.Token);
        using var response = await Http.SendAsync(request);
        // The status code kept in the exception is what IsRefused tests later.
        if (!response.IsSuccessStatusCode) throw new HttpRequestException(await ErrorTextAsync(response), null, response.StatusCode);
        // A JSON body of null still yields null here despite the non-nullable type.
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    static async Task<string> ErrorTextAsync(HttpResponseMessage response)
    {
        // The catch covers a body that is not JSON, has no "error" property, or whose root or
        // property is of the wrong kind; each falls back to a text such as "Ошибка сервера: 500".
        try { return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString()!; }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException) { return $"Ошибка сервера: {(int)response.StatusCode}"; }
    }

    /// <summary>Text for the panels: the server's own words, or that it cannot be reached.</summary>
    public static string Describe(Exception e) => e is HttpRequestException { StatusCode: null } or TaskCanceledException ? "Сервер недоступен: " + e.Message : e.Message;
    /// <summary>
    /// Only 401 counts as a refused session; other failures leave the session alone.
    /// </summary>
    public static bool IsRefused(Exception e) => e is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized };
}
