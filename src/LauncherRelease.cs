/*
 * Describes a launcher release with one archive entry per platform, checks a downloaded archive
 * against its listed size and SHA-256 hash, and holds a login ticket with its state and expiry.
 */
using System.Security.Cryptography;

namespace RushedOverLauncher;

/// <summary>Desktop-launcher release manifest.</summary>
public sealed class LauncherRelease
{
    public string Version { get; set; } = "0";
    public PlatformBuild Windows { get; set; } = new();
    public PlatformBuild Linux { get; set; } = new();
    /// <summary>
    /// Any platform other than Windows gets the Linux entry.
    /// </summary>
    public PlatformBuild Current => OperatingSystem.IsWindows() ? Windows : Linux;
}

/// <summary>One platform archive plus the native launcher executable inside it.</summary>
public sealed class PlatformBuild
{
    public string Url { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
    public string Executable { get; set; } = "";

    public bool Matches(string archivePath)
    {
        using var file = File.OpenRead(archivePath);
        // The hash is computed only when the length already matches. The comparison ignores case
        // because ToHexString returns uppercase hex.
        return file.Length == Size && Convert.ToHexString(SHA256.HashData(file)).Equals(Sha256, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>Login ticket with its state and expiry time.</summary>
public sealed class GameLoginTicket
{
    public string Ticket { get; set; } = "";
    public string State { get; set; } = "";
    public string ExpiresAt { get; set; } = "";
}
