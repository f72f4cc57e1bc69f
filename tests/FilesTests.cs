/*
 * Exercises the download panel end to end against the harness's server: the update check, install,
 * a corrupt archive, pause and resume, cancel, restoring files, opening the folder and
 * uninstalling. Each test asserts both the panel's texts and the files under the data folder.
 * Opened can plant a partial archive before the window opens, so the window starts in the paused
 * state.
 */
using Avalonia.Headless.XUnit;
using RushedOverLauncher.UI;

namespace RushedOverLauncher.Tests;

public class FilesTests
{
    static string Game(string file = "") => Path.Combine(GameInstaller.DataFolder, "game", file);
    static string Archive => Path.Combine(GameInstaller.DataFolder, "download.zip");

    static async Task<DownloadPanel> Opened(string primary, byte[]? partial = null)
    {
        // Points XDG_DATA_HOME at a new temporary folder so the planted download.zip is the only
        // state there, and keeps that data when opening.
        if (partial is not null) { Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName); Directory.CreateDirectory(GameInstaller.DataFolder); File.WriteAllBytes(Archive, partial); }
        var download = Harness.Open(keepData: partial is not null).Find<DownloadPanel>();
        // Waits for the caption ShowRelease picks; a planted archive makes it "Продолжить".
        await Harness.Until(() => primary.Equals(download.Primary.Content));
        return download;
    }

    /// <summary>
    /// Fetches the real archive so tests can plant a true prefix of it.
    /// </summary>
    static async Task<byte[]> Served() => await new HttpClient().GetByteArrayAsync(Harness.Server.Value + "downloads/game.zip");

    [AvaloniaFact]
    public async Task Update_check_shows_the_served_version_and_offers_install()
    {
        var window = Harness.Open();
        await Harness.Until(() => "Установить".Equals(window.Find<DownloadPanel>().Primary.Content));
        Assert.Equal("Версия 1.0.0", window.Find<GamePanel>().Version.Text);
    }

    [AvaloniaFact]
    public async Task Unreachable_server_is_said_and_primary_retries()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Binding port 0 finds a free port; stopping the listener leaves nothing there, so the
        // connection is refused and no status code arrives.
        listener.Start(); var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port; listener.Stop();
        var download = Harness.Open($"http://127.0.0.1:{port}/").Find<DownloadPanel>();
        await Harness.Until(() => "Повторить".Equals(download.Primary.Content) && download.Primary.IsEnabled);
        Assert.Equal("Сервер обновлений недоступен", download.Status.Text);
        Assert.StartsWith("Сервер недоступен", download.Details.Text);
        // Cleared so the retry's own text can be seen arriving.
        download.Details.Text = "";
        download.Primary.Press();
        await Harness.Until(() => download.Details.Text?.StartsWith("Сервер недоступен") == true);
    }

    [AvaloniaFact]
    public async Task Install_downloads_checks_extracts_and_records_the_version()
    {
        var download = await Harness.Installed(Harness.Open());
        Assert.True(File.Exists(Game("start.sh")));
        Assert.Equal("1.0.0", File.ReadAllText(Game(".version")));
        Assert.Equal("100%", download.Percent.Text);
        // 450 bytes is the size of the archive this server packs.
        Assert.StartsWith("450 B из 450 B", download.Transfer.Text);
        Assert.False(File.Exists(Archive));
    }

    [AvaloniaFact]
    public async Task Corrupt_archive_fails_the_checksum_and_installs_nothing()
    {
        // 100 zero bytes resume by range from byte 100, so the file reaches the full 450 bytes but
        // fails the hash; it is deleted, so the panel falls back to Install.
        var download = await Opened("Продолжить", new byte[100]);
        download.Primary.Press();
        await Harness.Until(() => "Установить".Equals(download.Primary.Content));
        Assert.Equal("Установка не удалась", download.Status.Text);
        Assert.Contains("SHA-256", download.Details.Text);
        // The check fails before the old folder is removed or anything is extracted.
        Assert.False(Directory.Exists(Game()));
    }

    [AvaloniaFact]
    public async Task Pause_keeps_the_partial_file_and_resume_completes_it_by_range()
    {
        var download = await Opened("Продолжить", (await Served())[..200]);
        download.Primary.Press();
        download.Pause.Press();
        await Harness.Until(() => download.Primary.IsEnabled);
        Assert.Equal("Загрузка на паузе", download.Status.Text);
        // The file keeps at least the planted 200 bytes and never exceeds the archive's 450.
        Assert.InRange(new FileInfo(Archive).Length, 200, 450);
        // Pause now acts as Continue and resumes from the file's length.
        download.Pause.Press();
        await Harness.Until(() => "Играть".Equals(download.Primary.Content));
        Assert.True(File.Exists(Game("start.sh")));
    }

    [AvaloniaFact]
    public async Task Cancel_stops_the_download_and_drops_the_partial_file()
    {
        var download = await Opened("Продолжить", (await Served())[..200]);
        download.Primary.Press();
        download.Cancel.Press();
        await Harness.Until(() => "Установить".Equals(download.Primary.Content));
        Assert.False(File.Exists(Archive));
        // With the archive gone, the transfer controls hide.
        Assert.False(download.Pause.IsVisible);
    }

    [AvaloniaFact]
    public async Task Check_files_restores_the_game_folder()
    {
        var download = await Harness.Installed(Harness.Open());
        File.Delete(Game("start.sh"));
        download.CheckFiles.Press();
        // The deleted file returns because the archive is downloaded and extracted again.
        await Harness.Until(() => download.Primary.IsEnabled && File.Exists(Game("start.sh")));
    }

    [AvaloniaFact]
    public async Task Open_folder_says_when_no_game_is_installed()
    {
        var download = await Opened("Установить");
        download.OpenFolder.Press();
        await Harness.Until(() => download.Details.Text == "Игра не установлена.");
    }

    [AvaloniaFact]
    public async Task Uninstall_asks_first_and_removes_the_game_folder()
    {
        var download = await Harness.Installed(Harness.Open());
        download.Uninstall.Press();
        // Removal needs the confirm step; KeepGame hides it, and ConfirmDelete removes the folder
        // synchronously.
        Assert.True(download.ConfirmDelete.IsEffectivelyVisible);
        download.KeepGame.Press();
        Assert.False(download.ConfirmDelete.IsEffectivelyVisible);
        download.Uninstall.Press();
        download.ConfirmDelete.Press();
        Assert.False(Directory.Exists(Game()));
        Assert.Equal("Установить", download.Primary.Content);
    }
}
