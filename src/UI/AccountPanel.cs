/*
 * Builds the account sidebar: a login or registration form and a profile card sit in one grid
 * cell, and only one of them is visible at a time. The inputs and buttons are public, so outside
 * code attaches the submit, refresh and logout handlers and reads IsRegistration to choose which
 * request to send. ShowProfile fills the card from a PlayerProfile and hides the form, and
 * ShowSignedOut does the reverse. SetBusy locks every control while a request runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace RushedOverLauncher.UI;

sealed class AccountPanel : Border
{
    readonly Button _loginTab, _registerTab;
    readonly StackPanel _auth = new() { Spacing = 14 };
    readonly StackPanel _profile = new() { Spacing = 12, IsVisible = false };
    readonly TextBlock _name = LauncherTheme.Label("Игрок", 22, true), _username = LauncherTheme.Label(""), _season = LauncherTheme.Label("Сезон", 12, true), _seasonProgress = LauncherTheme.Label("");
    /// <summary>
    /// Holds four stat values in the order kills, wins, matches, K/D. Index i pairs with labels[i]
    /// in the constructor.
    /// </summary>
    readonly TextBlock[] _stats = Enumerable.Range(0,4).Select(_ => LauncherTheme.Label("0",21,true)).ToArray();
    readonly ProgressBar _seasonBar = new() { Minimum = 0, Maximum = 100, Height = 4, Foreground = LauncherTheme.Accent };
    readonly TextBlock _passwordHint = LauncherTheme.Label("Не менее 8 символов", 11);
    public TextBox Username { get; }
    public TextBox Password { get; }
    public Button Submit { get; }
    public Button Refresh { get; }
    public Button Logout { get; }
    public TextBlock Message { get; }
    public TextBlock ProfileMessage { get; }
    /// <summary>
    /// Changes only through SetRegistration. It is true while the registration tab is active.
    /// </summary>
    public bool IsRegistration { get; private set; }

    public AccountPanel()
    {
        Username = Field("Логин"); Password = Field("Пароль"); Submit = LauncherTheme.Button("Войти", true);
        Refresh = LauncherTheme.Button("Обновить"); Logout = LauncherTheme.Button("Выйти");
        Message = LauncherTheme.Label("", 13); ProfileMessage = LauncherTheme.Label("", 13);
        Background = LauncherTheme.Panel; BorderBrush = LauncherTheme.Line; BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(8); Padding = new Thickness(18);
        // These lengths cap only what can be typed in the boxes.
        Password.PasswordChar = '●'; Username.MaxLength = 32; Password.MaxLength = 128;
        _loginTab = LauncherTheme.Button("Вход"); _registerTab = LauncherTheme.Button("Регистрация");
        _loginTab.Padding = _registerTab.Padding = new Thickness(6, 9);
        _loginTab.FontSize = _registerTab.FontSize = 12;
        var tabs = new Grid { ColumnDefinitions = new("*,*"), ColumnSpacing = 6 };
        tabs.Children.Add(_loginTab);
        Grid.SetColumn(_registerTab, 1); tabs.Children.Add(_registerTab);
        _loginTab.Click += (_,_) => SetRegistration(false);
        _registerTab.Click += (_,_) => SetRegistration(true);
        _auth.Children.Add(LauncherTheme.Label("АККАУНТ", 11, true));
        _auth.Children.Add(tabs);
        _auth.Children.Add(Username);
        _auth.Children.Add(new StackPanel { Spacing = 5, Children = { Password, _passwordHint } });
        _auth.Children.Add(Submit); _auth.Children.Add(Message);
        // Enter in the password box raises a Submit click, but only while Submit is enabled, so
        // pressing it during a busy request sends nothing. Handled stops further processing of the
        // key.
        Password.KeyDown += (_,e)=> { if (e.Key is Key.Enter && Submit.IsEnabled) { Submit.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent)); e.Handled = true; } };
        _profile.Children.Add(LauncherTheme.Label("ПРОФИЛЬ", 11, true));
        _name.TextTrimming = TextTrimming.CharacterEllipsis; _name.MaxLines = 2;
        _profile.Children.Add(new StackPanel { Spacing = 3, Children = { _name, _username } });
        var stat = new Grid { ColumnDefinitions = new("*,*"), RowDefinitions = new("Auto,Auto"), ColumnSpacing = 12, RowSpacing = 8 };
        var labels = new[] { "УБИЙСТВА", "ПОБЕДЫ", "МАТЧИ", "K/D" };
        // Lays the stats out in a 2×2 grid, with i/2 as the row and i%2 as the column. For
        // example, i=3 (K/D) lands at row 1, column 1.
        for (int i = 0; i < labels.Length; i++) { var box = new StackPanel { Spacing = 3, Children = { _stats[i], LauncherTheme.Label(labels[i], 10) } }; Grid.SetRow(box, i/2); Grid.SetColumn(box, i%2); stat.Children.Add(box); }
        _profile.Children.Add(stat);
        _profile.Children.Add(new Border { BorderBrush = LauncherTheme.Line, BorderThickness = new Thickness(0,1,0,0), Padding = new Thickness(0,14,0,0), Child = new StackPanel { Spacing = 8, Children = { _season, _seasonBar, _seasonProgress } } });
        var actions = new Grid { ColumnDefinitions = new("*,*"), ColumnSpacing = 8 }; actions.Children.Add(Refresh); Grid.SetColumn(Logout, 1); actions.Children.Add(Logout);
        _profile.Children.Add(actions); _profile.Children.Add(ProfileMessage);
        // The form and the profile share a single grid cell, so IsVisible alone decides which one
        // shows. Horizontal scrolling is disabled, so the content is held to the panel width.
        Child = new ScrollViewer { HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled, Content = new Grid { Children = { _auth, _profile } } };
        // Starts in login mode, which sets the tab colours and submit text and hides the password
        // hint.
        SetRegistration(false);
    }
    /// <summary>
    /// Includes the tabs, so the mode cannot switch while a request is in progress.
    /// </summary>
    public void SetBusy(bool busy) { Submit.IsEnabled = _loginTab.IsEnabled = _registerTab.IsEnabled = Username.IsEnabled = Password.IsEnabled = Refresh.IsEnabled = Logout.IsEnabled = !busy; }
    public void ShowSignedOut(string message = "") { _profile.IsVisible = false; _auth.IsVisible = true; Message.Text = message; }
    /// <summary>
    /// SetRegistration clears Message, so the prompt has to be set after it or it would be erased.
    /// </summary>
    public void FocusLogin() { SetRegistration(false); Username.Focus(); Message.Text = "Войдите, чтобы начать игру."; }

    public void ShowProfile(PlayerProfile profile)
    {
        _auth.IsVisible = false; _profile.IsVisible = true; ProfileMessage.Text = "";
        // Falls back to the username when the display name is blank.
        _name.Text = string.IsNullOrWhiteSpace(profile.Player.DisplayName) ? profile.Player.Username : profile.Player.DisplayName;
        _username.Text = "@" + profile.Player.Username;
        _stats[0].Text = profile.Stats.Kills.ToString("N0"); _stats[1].Text = profile.Stats.Wins.ToString("N0");
        // Deaths are floored at 1 to avoid dividing by zero. For example, 15 kills and 0 deaths
        // show 15.00, and 15 kills and 4 deaths show 3.75.
        _stats[2].Text = profile.Stats.Matches.ToString("N0"); _stats[3].Text = ((double)profile.Stats.Kills / Math.Max(1,profile.Stats.Deaths)).ToString("0.00");
        _season.Text = $"{profile.Season.Name} · ур. {profile.Season.Level}";
        // The requirement is floored at 1 for the same reason.
        var requirement = Math.Max(1, profile.Season.AsValKillRequirement);
        // The bar value is clamped to 0–100. For example, 30 kills against a requirement of 20
        // gives 150, which is shown as 100.
        _seasonBar.Value = Math.Clamp(profile.Season.Kills * 100d / requirement, 0, 100);
        // Once the reward is unlocked, the counter is replaced by the reward weapon name.
        _seasonProgress.Text = profile.Season.AsValUnlocked ? profile.Season.RewardWeapon + " получен" : $"{profile.Season.Kills:N0} / {requirement:N0} убийств";
    }
    /// <summary>
    /// Gives the active tab the lighter fill and the other tab Inset, changes the submit text,
    /// shows the password hint only when registering, and clears any previous message.
    /// </summary>
    void SetRegistration(bool registration)
    {
        IsRegistration = registration;
        _loginTab.Background = registration ? LauncherTheme.Inset : Brush.Parse("#34413D");
        _registerTab.Background = registration ? Brush.Parse("#34413D") : LauncherTheme.Inset;
        Submit.Content = registration ? "Создать аккаунт" : "Войти";
        _passwordHint.IsVisible = registration; Message.Text = "";
    }
    /// <summary>
    /// Builds a text box shared by the username and password inputs.
    /// </summary>
    static TextBox Field(string placeholder) => new() { PlaceholderText = placeholder, MinHeight = 44, FontSize = 14, Padding = new Thickness(12,0), VerticalContentAlignment = VerticalAlignment.Center, Background = LauncherTheme.Inset, BorderBrush = LauncherTheme.Line, CornerRadius = new CornerRadius(4) };
}
