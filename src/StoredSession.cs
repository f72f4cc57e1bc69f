using System.Text.Json;
using System.Text.Json.Serialization;

namespace RushedOverLauncher;

internal sealed class StoredSession
{
    public string Token { get; set; } = "";
    public string ExpiresAt { get; set; } = "";
}
