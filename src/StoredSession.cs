/*
 * Keeps the session token and its expiry as web-style JSON in session.json inside the installer's
 * data folder, with static load and delete and an instance save.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RushedOverLauncher;

internal sealed class StoredSession
{
    static string FilePath => Path.Combine(GameInstaller.DataFolder, "session.json");

    public string Token { get; set; } = "";
    public string ExpiresAt { get; set; } = "";
    /// <summary>
    /// An ExpiresAt that does not parse counts as expired, as does any time at or before now.
    /// </summary>
    [JsonIgnore] public bool IsExpired => !DateTimeOffset.TryParse(ExpiresAt, out var at) || at <= DateTimeOffset.UtcNow;

    /// <summary>
    /// Returns null when the file is absent. Malformed JSON makes Deserialize throw.
    /// </summary>
    public static StoredSession? Load() => File.Exists(FilePath) ? JsonSerializer.Deserialize<StoredSession>(File.ReadAllText(FilePath), JsonSerializerOptions.Web) : null;
    public void Save() { Directory.CreateDirectory(GameInstaller.DataFolder); File.WriteAllText(FilePath, JsonSerializer.Serialize(this, JsonSerializerOptions.Web)); }
    public static void Delete() => File.Delete(FilePath);
}
