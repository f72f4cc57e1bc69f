/*
 * Drives a headless MainWindow against the server the harness points it at, signing in by typing
 * into the account panel. Each test checks what the panel shows and whether session.json exists in
 * the data folder. Clicks start asynchronous work, so results are awaited by polling with
 * Harness.Until. Tests pass keepData: true where a later window must see the session saved by an
 * earlier one.
 */
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using RushedOverLauncher.UI;

namespace RushedOverLauncher.Tests;

public class AccountTests
{
    static string SessionFile => Path.Combine(GameInstaller.DataFolder, "session.json");

    static async Task<AccountPanel> SignIn(MainWindow window, string password = "ghost-pass")
    {
        var account = window.Find<AccountPanel>();
        account.Username.Text = "ghost"; account.Password.Text = password;
        // Enter in the password box submits the form; the wait ends on either success (Logout
        // shown) or any message, so failed sign-ins return too.
        account.Password.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        await Harness.Until(() => account.Logout.IsEffectivelyVisible || account.Message.Text != "");
        return account;
    }

    [AvaloniaFact]
    public async Task Register_refuses_a_short_password_then_signs_the_new_player_in()
    {
        var account = Harness.Open().Find<AccountPanel>();
        account.GetLogicalDescendants().OfType<Button>().First(b => "Регистрация".Equals(b.Content)).Press();
        // A random name keeps registration from hitting the "login taken" conflict on a server
        // that other tests also use.
        var name = "new" + Guid.NewGuid().ToString("N")[..8];
        (account.Username.Text, account.Password.Text) = (name, "short");
        account.Submit.Press();
        // The first attempt fails on the 8-character minimum; the same name is then accepted.
        await Harness.Until(() => account.Message.Text == "Пароль должен быть не короче 8 символов.");
        account.Password.Text = "long-enough";
        account.Submit.Press();
        await Harness.Until(() => account.Logout.IsEffectivelyVisible);
        Assert.Contains("@" + name, account.Texts());
        Assert.True(File.Exists(SessionFile));
    }

    [AvaloniaFact]
    public async Task Sign_in_refuses_a_wrong_password_then_shows_the_profile()
    {
        var window = Harness.Open();
        Assert.Equal("Неверный логин или пароль.", (await SignIn(window, "wrong-pass")).Message.Text);
        var account = await SignIn(window);
        // Superset ignores the panel's other texts; these values come from the fixture player
        // "ghost".
        Assert.Superset(new HashSet<string?> {"Призрак", "@ghost", "1,240", "3.02", "Сезон 1 · ур. 18", "АС Вал получен" }, account.Texts().ToHashSet());
        Assert.True(File.Exists(SessionFile));
    }

    [AvaloniaFact]
    public async Task Saved_session_is_restored_and_an_expired_or_refused_one_signs_out()
    {
        await SignIn(Harness.Open());
        var restored = Harness.Open(keepData: true).Find<AccountPanel>();
        await Harness.Until(() => restored.Logout.IsEffectivelyVisible);
        // A past expiry is refused locally with the expired message; a future expiry with the
        // unknown token "x" reaches the server, gets 401 and shows the refused message; both cases
        // delete the file.
        foreach (var (session, message) in new[] { ("{\"token\":\"x\",\"expiresAt\":\"2000-01-01T00:00:00Z\"}", "Сессия истекла. Войдите снова."), ("{\"token\":\"x\",\"expiresAt\":\"2999-01-01T00:00:00Z\"}", "Сессия недействительна. Войдите снова.") })
        {
            File.WriteAllText(SessionFile, session);
            var account = Harness.Open(keepData: true).Find<AccountPanel>();
            await Harness.Until(() => account.Message.Text == message);
            Assert.False(File.Exists(SessionFile));
        }
    }

    [AvaloniaFact]
    public async Task Refresh_reloads_the_profile()
    {
        var account = await SignIn(Harness.Open());
        // Blanking one value means only a real reload can bring it back.
        account.GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text == "3.02").Text = "";
        account.Refresh.Press();
        await Harness.Until(() => account.Texts().Contains("3.02"));
    }

    [AvaloniaFact]
    public async Task Logout_drops_the_saved_session()
    {
        var account = await SignIn(Harness.Open());
        account.Logout.Press();
        // Logout runs synchronously, so no wait is needed before asserting.
        Assert.True(account.Username.IsEffectivelyVisible);
        Assert.False(File.Exists(SessionFile));
    }

    [AvaloniaFact]
    public async Task Play_signed_out_asks_to_sign_in()
    {
        var window = Harness.Open();
        (await Harness.Installed(window)).Primary.Press();
        Assert.Equal("Войдите, чтобы начать игру.", window.Find<AccountPanel>().Message.Text);
    }

    [AvaloniaFact]
    public async Task Play_starts_the_installed_game_with_a_login_ticket()
    {
        var window = Harness.Open();
        var download = await Harness.Installed(window);
        await SignIn(window);
        download.Primary.Press();
        var log = Path.Combine(GameInstaller.DataFolder, "game", "launches.log");
        await Harness.Until(() => File.Exists(log) && File.ReadAllText(log).Contains('\n'));
        // Two 48-digit hex values, 24 random bytes each, passed as separate arguments in this
        // order.
        Assert.Matches(new Regex("^--ticket [0-9A-F]{48} --state [0-9A-F]{48}$"), File.ReadAllText(log).Trim());
        Assert.Equal("Игра запущена", download.Status.Text);
    }
}
