/*
 * Starts the real App headless under invariant culture, lazily starts an in-process server on a
 * free local port, and opens MainWindow instances that reach that server and a fresh data folder
 * through environment variables. These variables are process-wide, which is why test
 * parallelization is disabled. The extension helpers find controls in the logical tree and raise
 * clicks. Installed chains them with Until to drive the download panel into its installed state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using RushedOverLauncher.UI;

[assembly: AvaloniaTestApplication(typeof(RushedOverLauncher.Tests.Harness))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RushedOverLauncher.Tests;

/// <summary>Starts the real App headless, the stand-in server in-process, and each window on a fresh data folder.</summary>
static class Harness
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // This sets the default for threads created afterwards, so culture-dependent formatting
        // does not follow the host locale.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        return AppBuilder.Configure<App>().UseHeadless(new());
    }

    public static readonly Lazy<string> Server = new(() =>
    {
        // Port 0 lets the OS pick a free port; the real address is read from Urls once the server
        // has started.
        var app = StubServer.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        app.StartAsync().GetAwaiter().GetResult();
        return app.Urls.First() + "/";
    });

    public static MainWindow Open(string? server = null, bool keepData = false)
    {
        // With keepData, the previous test's folder is reused, so state persists between windows.
        if (!keepData) Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("LAUNCHER_API_URL", server ?? Server.Value);
        var window = new MainWindow();
        window.Show();
        return window;
    }

    public static T Find<T>(this ILogical root) => root.GetLogicalDescendants().OfType<T>().First();
    public static IEnumerable<string?> Texts(this ILogical root) => root.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text);
    /// <summary>
    /// MenuItem raises its own click event, and every other control gets Button's.
    /// </summary>
    public static void Press(this Control control) => control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

    public static async Task<DownloadPanel> Installed(MainWindow window)
    {
        var download = window.Find<DownloadPanel>();
        await Until(() => "Установить".Equals(download.Primary.Content));
        download.Primary.Press();
        await Until(() => "Играть".Equals(download.Primary.Content));
        return download;
    }

    public static async Task Until(Func<bool> done)
    {
        // 500 tries of 20 ms give about ten seconds; the final assert re-checks, so a timeout
        // fails the test.
        for (int i = 0; i < 500 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }
}
