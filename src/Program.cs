/*
 * Starts the Avalonia desktop app after first setting the process DPI awareness on Windows.
 */
using Avalonia;
using System.Runtime.InteropServices;

namespace RushedOverLauncher;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // This runs before the app starts, so the setting is in place before any window is
        // created.
        if (OperatingSystem.IsWindows()) NativeMethods.SetProcessDpiAwarenessContext(new IntPtr(-4));
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect();

    static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern bool SetProcessDpiAwarenessContext(IntPtr dpiContext);
    }
}
