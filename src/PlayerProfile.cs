/*
 * Settable classes that the profile JSON deserializes into. Nested objects and strings start
 * non-null, so a field absent from the JSON leaves an empty value rather than null.
 */
namespace RushedOverLauncher;

/// <summary>Player's profile as the server's <c>api/profile</c> returns it.</summary>
public sealed class PlayerProfile
{
    public PlayerInfo Player { get; set; } = new();
    public PlayerStats Stats { get; set; } = new();
    public SeasonProgress Season { get; set; } = new();
}

public sealed class PlayerInfo
{
    public string Username { get; set; } = "";
    public string DisplayName { get; set; } = "";
}

public sealed class PlayerStats
{
    public int Kills { get; set; }
    public int Deaths { get; set; }
    public int Wins { get; set; }
    public int Matches { get; set; }
}

public sealed class SeasonProgress
{
    public string Name { get; set; } = "";
    public int Level { get; set; }
    public int Kills { get; set; }
    public int AsValKillRequirement { get; set; }
    public bool AsValUnlocked { get; set; }
    public string RewardWeapon { get; set; } = "";
}
