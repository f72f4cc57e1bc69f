/*
 * Builds the window from three panels and wires their buttons to the server client, the installer
 * and the game process. State lives in a few fields: the last release fetched, the current
 * session, the running transfer's token source, and whether its cancel was a pause. The main
 * button's action is held in _primary and reassigned by CheckForUpdatesAsync and ShowRelease, so
 * one button serves as retry, install, resume, update or play. ShowRelease recomputes texts and
 * visibility from the release and from the disk (the leftover archive and the installed version),
 * and it runs whenever a transfer ends. When the window opens, the update check and the session
 * restore run at the same time.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using RushedOverLauncher.UI;

namespace RushedOverLauncher;

/// <summary>Joins the panels to the server client, the installer and the game's start.</summary>
sealed class MainWindow : Window
{
    readonly GamePanel _game = new();
    readonly AccountPanel _account = new();
    readonly DownloadPanel _download = new();
    readonly LauncherApi _api = new();
    readonly GameInstaller _installer;
    readonly DownloadTelemetry _telemetry = new();
    /// <summary>
    /// Null until an update check succeeds; until then ShowRelease does nothing beyond hiding the
    /// transfer controls.
    /// </summary>
    LauncherRelease? _release;
    StoredSession? _session;
    /// <summary>
    /// Non-null only while InstallAsync runs; the Pause and Cancel handlers branch on it.
    /// </summary>
    CancellationTokenSource? _transfer;
    /// <summary>
    /// Pause and Cancel cancel the same token, and this flag tells InstallAsync which one happened.
    /// </summary>
    bool _paused;
    const string Refused = "Сессия недействительна. Войдите снова.";
    Func<Task> _primary;

    public MainWindow()
    {
        // Sharing the client means build URLs resolve against the same LAUNCHER_API_URL base as
        // the API calls.
        _installer = new(_api.Http);
        _primary = CheckForUpdatesAsync;
        Title = "Лаунчер"; Width = 1180; Height = 720; MinWidth = 760; MinHeight = 560; Background = Brush.Parse("#0D1316");
        var layout = new Grid { ColumnDefinitions = new("*,320"), RowDefinitions = new("*,Auto"), ColumnSpacing = 16, RowSpacing = 16, Margin = new Thickness(16) };
        layout.Children.Add(_game); Grid.SetColumn(_account, 1); layout.Children.Add(_account);
        Grid.SetRow(_download, 1); Grid.SetColumnSpan(_download, 2); layout.Children.Add(_download);
        Content = layout;
        SizeChanged += (_, e) => _game.SetCompact(e.NewSize.Width < 1000);

        _download.Primary.Click += async (_, _) => await _primary();
        // While a transfer runs, Pause marks a pause and cancels, so the partial archive is kept;
        // otherwise the same button resumes by starting InstallAsync, which continues from the
        // file.
        _download.Pause.Click += async (_, _) => { if (_transfer is { } transfer) { _paused = true; transfer.Cancel(); } else await InstallAsync(); };
        // A running transfer is only cancelled here, and InstallAsync deletes the archive since
        // _paused is false; when idle, the paused archive is dropped directly and the panel
        // redrawn.
        _download.Cancel.Click += (_, _) => { if (_transfer is { } transfer) transfer.Cancel(); else { File.Delete(_installer.ArchivePath); ShowRelease(); } };
        // Deleting the archive forces a full download, and the installer wipes the game folder
        // before extracting.
        _download.CheckFiles.Click += async (_, _) => { File.Delete(_installer.ArchivePath); await InstallAsync(); };
        // An empty text on success clears any earlier message.
        _download.OpenFolder.Click += async (_, _) => _download.Details.Text = !Directory.Exists(_installer.GameFolder) ? "Игра не установлена."
            : await Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(_installer.GameFolder)) ? "" : "Не удалось открыть папку игры.";
        _download.Uninstall.Click += (_, _) => _download.ConfirmRemoval(true);
        _download.KeepGame.Click += (_, _) => _download.ConfirmRemoval(false);
        _download.ConfirmDelete.Click += (_, _) => { _download.ConfirmRemoval(false); _installer.Uninstall(); ShowRelease("Игра удалена."); };
        _account.Submit.Click += async (_, _) => await SignInAsync();
        _account.Refresh.Click += async (_, _) => await LoadProfileAsync();
        _account.Logout.Click += (_, _) => SignOut("");
        Opened += async (_, _) => await Task.WhenAll(CheckForUpdatesAsync(), RestoreSessionAsync());
    }

    async Task CheckForUpdatesAsync()
    {
        _download.Primary.IsEnabled = false;
        _download.Status.Text = "Проверка обновлений…"; _download.Details.Text = "";
        try { _release = await _api.GetReleaseAsync(); ShowRelease(); }
        catch (Exception e)
        {
            _game.Version.Text = "Версия неизвестна";
            _download.Status.Text = "Сервер обновлений недоступен"; _download.Details.Text = LauncherApi.Describe(e);
            _download.Primary.Content = "Повторить"; _primary = CheckForUpdatesAsync;
        }
        _download.Primary.IsEnabled = true;
    }

    void ShowRelease(string? details = null)
    {
        SetTransfer(false);
        if (_release is null) return;
        var installed = _installer.InstalledVersion;
        _game.Version.Text = $"Версия {_release.Version}" + (installed is null || installed == _release.Version ? "" : $" · установлена {installed}");
        (_download.Status.Text, _download.Primary.Content, _primary) = File.Exists(_installer.ArchivePath) ? ("Загрузка на паузе", "Продолжить", InstallAsync)
            : installed is null ? ("Игра не установлена", "Установить", InstallAsync)
            : installed != _release.Version ? ("Доступно обновление", "Обновить", InstallAsync)
            : ("Игра готова к запуску", "Играть", (Func<Task>)PlayAsync);
        _download.Details.Text = details ?? $"На сервере версия {_release.Version}, установлена: {installed ?? "нет"}.";
    }

    void SetTransfer(bool running)
    {
        // A leftover archive keeps the progress controls visible while idle, with Pause relabelled
        // Continue.
        bool pending = running || File.Exists(_installer.ArchivePath);
        _download.Pause.IsVisible = _download.Cancel.IsVisible = _download.Progress.IsVisible = _download.Percent.IsVisible = _download.Transfer.IsVisible = pending;
        _download.Pause.Content = running ? "Пауза" : "Продолжить";
        _download.Primary.IsEnabled = _download.Manage.IsEnabled = !running;
    }

    async Task InstallAsync()
    {
        if (_release is not { } release) return;
        // The source is disposed when the method returns, after _transfer has been cleared.
        using var transfer = _transfer = new CancellationTokenSource();
        // Reset keeps speed samples from an earlier run out of this one.
        _paused = false; _telemetry.Reset(); SetTransfer(true);
        _download.Details.Text = $"Версия {release.Version}";
        string? details = null, failure = null;
        try
        {
            await _installer.InstallAsync(release.Current, release.Version, ShowProgress, transfer.Token);
            details = $"Установлена версия {release.Version}.";
        }
        catch (Exception) when (transfer.IsCancellationRequested)
        {
            if (!_paused) { File.Delete(_installer.ArchivePath); details = "Загрузка отменена."; }
        }
        catch (Exception e) { (details, failure) = (LauncherApi.Describe(e), "Установка не удалась"); }
        _transfer = null;
        ShowRelease(details);
        if (failure is not null) _download.Status.Text = failure;
    }

    void ShowProgress(DownloadProgress progress)
    {
        _telemetry.Update(progress);
        _download.Status.Text = progress.Message;
        _download.Progress.Value = _telemetry.Percent; _download.Percent.Text = $"{_telemetry.Percent:0}%";
        // Byte counts update only while downloading, so the check and extraction stages keep the
        // last line, for example "450 B из 450 B".
        if (progress.Stage == InstallStage.Downloading)
            _download.Transfer.Text = $"{DownloadTelemetry.FormatBytes(progress.BytesReceived)} из {DownloadTelemetry.FormatBytes(progress.TotalBytes)}"
                + (_telemetry.BytesPerSecond > 0 ? $" · {DownloadTelemetry.FormatBytes(_telemetry.BytesPerSecond)}/с" : "")
                + (_telemetry.RemainingTime is { } left ? $" · осталось {left:hh\\:mm\\:ss}" : "");
    }

    async Task PlayAsync()
    {
        if (_session is null) { _account.FocusLogin(); return; }
        // Safe to force: ShowRelease makes PlayAsync the action only after returning early on a
        // null release.
        var executable = Path.Combine(_installer.GameFolder, _release!.Current.Executable);
        // Checked before a ticket is requested, so a missing file costs no server call.
        if (!File.Exists(executable)) { _download.Details.Text = "Файл запуска игры не найден: проверьте и восстановите файлы."; return; }
        _download.Primary.IsEnabled = false;
        try
        {
            var ticket = await _api.GetTicketAsync(_session);
            // ArgumentList passes the ticket and state as separate arguments; the process handle
            // is released at once and the launcher does not wait for the game.
            Process.Start(new ProcessStartInfo(executable) { WorkingDirectory = _installer.GameFolder, ArgumentList = { "--ticket", ticket.Ticket, "--state", ticket.State } })?.Dispose();
            _download.Status.Text = "Игра запущена";
        }
        catch (Exception e) when (LauncherApi.IsRefused(e)) { SignOut(Refused); }
        catch (Exception e) { _download.Details.Text = LauncherApi.Describe(e); }
        _download.Primary.IsEnabled = true;
    }

    async Task SignInAsync()
    {
        _account.SetBusy(true); _account.Message.Text = "";
        try
        {
            var (username, password) = (_account.Username.Text ?? "", _account.Password.Text ?? "");
            _session = await (_account.IsRegistration ? _api.RegisterAsync(username, password) : _api.LoginAsync(username, password));
            // The session is saved before the profile request, so a profile failure still leaves
            // the player signed in; the password is cleared only on success.
            _session.Save(); _account.Password.Text = "";
            _account.ShowProfile(await _api.GetProfileAsync(_session));
        }
        catch (Exception e) { _account.Message.Text = LauncherApi.Describe(e); }
        _account.SetBusy(false);
    }

    async Task RestoreSessionAsync()
    {
        _session = StoredSession.Load();
        // An expired session is dropped without contacting the server; a null session makes
        // LoadProfileAsync return at once.
        if (_session?.IsExpired == true) SignOut("Сессия истекла. Войдите снова.");
        else await LoadProfileAsync();
    }

    async Task LoadProfileAsync()
    {
        if (_session is null) return;
        _account.SetBusy(true);
        try { _account.ShowProfile(await _api.GetProfileAsync(_session)); }
        catch (Exception e) when (LauncherApi.IsRefused(e)) { SignOut(Refused); }
        catch (Exception e) { _account.Message.Text = _account.ProfileMessage.Text = LauncherApi.Describe(e) + " Сессия сохранена."; }
        _account.SetBusy(false);
    }

    void SignOut(string message) { _session = null; StoredSession.Delete(); _account.ShowSignedOut(message); }
}
