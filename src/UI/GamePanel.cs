/*
 * Renders the game showcase card by placing ArenaArtwork and a text overlay in the same grid cell,
 * with the overlay drawn on top. The overlay shows badges at the top, a large title in the middle
 * and mode info plus the Version label at the bottom. Only Version is exposed for updates, and
 * SetCompact changes the title size.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace RushedOverLauncher.UI;

internal sealed class GamePanel : Border
{
    private readonly TextBlock _title;

    public TextBlock Version { get; }

    public GamePanel()
    {
        _title = LauncherTheme.Label("RUSHED\nOVER", 66, true);
        Version = LauncherTheme.Label("Проверка версии…", 12);
        Background = Brush.Parse("#152027");
        BorderBrush = LauncherTheme.Line;
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(8);
        // Clipping keeps the artwork inside the rounded border.
        ClipToBounds = true;

        // The Auto,*,Auto rows pin the badges and the info block to the edges and let the centred
        // title take the leftover height.
        var overlay = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto"), Margin = new Thickness(28) };
        var top = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        top.Children.Add(new Border
        {
            Background = LauncherTheme.Accent, Padding = new Thickness(8, 4), CornerRadius = new CornerRadius(2),
            Child = new TextBlock { Text = "ONLINE FPS", Foreground = Brush.Parse("#101609"), FontWeight = FontWeight.Bold, FontSize = 10 }
        });
        // The platform text is picked at runtime, and any OS other than Windows gets the Linux
        // label.
        top.Children.Add(new TextBlock { Text = OperatingSystem.IsWindows() ? "WINDOWS · x64" : "LINUX · x64", Foreground = LauncherTheme.Muted, FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
        overlay.Children.Add(top);
        _title.FontWeight = FontWeight.Black;
        _title.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetRow(_title, 1);
        overlay.Children.Add(_title);
        var bottom = new StackPanel { Spacing = 8 };
        bottom.Children.Add(LauncherTheme.Label("ПРОМЗОНА", 22, true));
        bottom.Children.Add(LauncherTheme.Label("Каждый сам за себя · 10 убийств до победы", 13));
        bottom.Children.Add(Version);
        Grid.SetRow(bottom, 2);
        overlay.Children.Add(bottom);

        // The overlay is added second, so it is drawn above the artwork.
        var content = new Grid();
        content.Children.Add(new ArenaArtwork());
        content.Children.Add(overlay);
        Child = content;
    }

    /// <summary>
    /// Passing true gives the title 48; passing false restores the constructor's 66.
    /// </summary>
    public void SetCompact(bool compact) => _title.FontSize = compact ? 48 : 66;
}
