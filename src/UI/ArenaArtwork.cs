using Avalonia.Controls;

namespace RushedOverLauncher.UI;

/// <summary>Placeholder for the arena art behind the game title: the art itself is not in the project, so it draws nothing.</summary>
sealed class ArenaArtwork : Control { }
