/*
 * Checks that a fresh main window holds the account, download and game panels, and that the game
 * panel's black-weight title drops from 66 to 48 when the width is set to 800.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using RushedOverLauncher.UI;

namespace RushedOverLauncher.Tests;

public class WindowTests
{
    [AvaloniaFact]
    public void Window_holds_the_three_panels_and_turns_the_title_compact_when_narrow()
    {
        var window = Harness.Open();
        window.Find<AccountPanel>(); window.Find<DownloadPanel>();
        var title = window.Find<GamePanel>().GetLogicalDescendants().OfType<TextBlock>().First(t => t.FontWeight == FontWeight.Black);
        Assert.Equal(66, title.FontSize);
        window.Width = 800;
        // Runs the queued layout work so the resize applies before the assert.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(48, title.FontSize);
    }
}
