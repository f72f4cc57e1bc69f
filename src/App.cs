/*
 * Sets the dark Fluent theme during initialization, then, once the framework has finished
 * starting, creates MainWindow as the main window when running under a classic desktop lifetime.
 */

namespace RushedOverLauncher;

public sealed class App : Avalonia.Application
{
    public override void Initialize()
    {
        RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Dark;
        Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
    }
    public override void OnFrameworkInitializationCompleted()
    {
        // Under any other lifetime, no window is created here.
        if (ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow();
        base.OnFrameworkInitializationCompleted();
    }
}
