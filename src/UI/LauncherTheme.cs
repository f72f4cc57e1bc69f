/*
 * Shared colours plus two factories so every panel builds text and buttons the same way; each call
 * returns a new control. Bold labels are white and the rest muted, while primary buttons use the
 * accent background with dark text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace RushedOverLauncher.UI;

static class LauncherTheme
{
    /// <summary>
    /// Parsed once and shared by every control that uses them.
    /// </summary>
    public static readonly IBrush Accent = Brush.Parse("#B8E04A"), Panel = Brush.Parse("#182228"), Line = Brush.Parse("#2B3A40"),
        Inset = Brush.Parse("#10181C"), Muted = Brush.Parse("#8FA0A6"), Danger = Brush.Parse("#F0605A");

    public static TextBlock Label(string text, double size = 14, bool bold = false) => new()
    {
        Text = text, FontSize = size, FontWeight = bold ? FontWeight.Bold : FontWeight.Normal,
        Foreground = bold ? Brushes.White : Muted, TextWrapping = TextWrapping.Wrap
    };

    public static Button Button(string text, bool primary = false) => new()
    {
        Content = text, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center,
        Padding = new Thickness(14, 11), CornerRadius = new CornerRadius(4), FontWeight = primary ? FontWeight.Bold : FontWeight.Normal,
        Background = primary ? Accent : Inset, Foreground = primary ? Brush.Parse("#101609") : Brushes.White
    };
}
