/*
 * Downloads a build's archive into the per-user data folder, resuming from whatever bytes an
 * earlier attempt left there. It then verifies the archive with build.Matches, and only after that
 * replaces the game folder with its contents and writes the version marker. Progress goes out
 * through the report callback: at most about every 100 ms while downloading, then one Checking
 * report and one Extracting report. The archive file also records state. It is kept after a
 * cancelled download, deleted after a failed check and deleted after a successful install.
 * InstalledVersion reads the marker that the install writes last, so an extraction that stops
 * partway counts as no installation.
 */
using System.IO.Compression;
using System.Net;

namespace RushedOverLauncher;

/// <summary>Downloads, checks and unpacks the game's archive into the data folder.</summary>
sealed class GameInstaller(HttpClient http)
{
    /// <summary>
    /// Static, so it can be found without an installer instance; on Linux, .NET maps
    /// LocalApplicationData to XDG_DATA_HOME when that is set, otherwise to ~/.local/share.
    /// </summary>
    public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), typeof(App).Namespace!);
    public string GameFolder => Path.Combine(DataFolder, "game");
    public string ArchivePath => Path.Combine(DataFolder, "download.zip");
    string VersionPath => Path.Combine(GameFolder, ".version");
    /// <summary>
    /// The raw file text, untrimmed, so callers compare it exactly with the release version; null
    /// when no marker exists.
    /// </summary>
    public string? InstalledVersion => File.Exists(VersionPath) ? File.ReadAllText(VersionPath) : null;

    public async Task InstallAsync(PlatformBuild build, string version, Action<DownloadProgress> report, CancellationToken token)
    {
        Directory.CreateDirectory(DataFolder);
        // OpenOrCreate keeps bytes already on disk so the download can continue from them.
        await using (var file = new FileStream(ArchivePath, FileMode.OpenOrCreate, FileAccess.Write))
        {
            // A leftover file longer than the build cannot be a prefix, so the download restarts:
            // 200 of 450 bytes resumes at 200, while 500 of 450 starts at 0; exactly 450 skips the
            // download and goes straight to the check.
            long received = file.Length > build.Size ? 0 : file.Length;
            if (received < build.Size)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, build.Url);
                if (received > 0) request.Headers.Range = new(received, null);
                // ResponseHeadersRead lets the body stream into the file instead of being buffered
                // whole first.
                using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                // Any 2xx other than 206 means the server sent the whole file, so writing starts
                // over from byte zero.
                if (response.StatusCode != HttpStatusCode.PartialContent) received = 0;
                // Truncating drops any stale tail beyond the resume point, and the position makes
                // the writes append from there.
                file.SetLength(received); file.Position = received;
                await using var body = await response.Content.ReadAsStreamAsync(token);
                var buffer = new byte[81920];
                long reportedAt = 0;
                for (int read; (read = await body.ReadAsync(buffer, token)) > 0;)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read), token);
                    received += read;
                    // Skips a report when less than 100 ms has passed, but always reports the
                    // chunk that completes the size; reportedAt starts at 0, so the first chunk is
                    // reported.
                    if (Environment.TickCount64 - reportedAt < 100 && received < build.Size) continue;
                    reportedAt = Environment.TickCount64;
                    // Math.Max guards a zero size; 200 of 450 bytes gives 44.4.
                    report(new("Загрузка", received * 100d / Math.Max(1, build.Size), received, build.Size));
                }
            }
        }
        // Runs after the using block has closed the file, so Matches reads the complete archive.
        report(new("Проверка файлов…", 100, build.Size, build.Size, InstallStage.Checking));
        if (!await Task.Run(() => build.Matches(ArchivePath)))
        {
            // Deleting the bad archive makes the next attempt download from scratch instead of
            // resuming into it.
            File.Delete(ArchivePath);
            throw new InvalidDataException("Архив повреждён: размер или SHA-256 не совпадают. Ничего не установлено.");
        }
        // Last point where cancelling stops the install; extraction below ignores the token.
        token.ThrowIfCancellationRequested();
        report(new("Распаковка…", 100, build.Size, build.Size, InstallStage.Extracting));
        await Task.Run(() =>
        {
            // ExtractToDirectory without an overwrite flag throws on existing files, so the old
            // game is removed first; if extraction then fails, no game is left.
            Uninstall();
            ZipFile.ExtractToDirectory(ArchivePath, GameFolder);
            if (!OperatingSystem.IsWindows())
            {
                var executable = Path.Combine(GameFolder, build.Executable);
                // Adds execute permission for user, group and others while keeping the file's
                // other mode bits.
                File.SetUnixFileMode(executable, File.GetUnixFileMode(executable) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            }
            // Written last so the marker exists only after a complete extraction.
            File.WriteAllText(VersionPath, version);
        });
        File.Delete(ArchivePath);
    }

    public void Uninstall() { if (Directory.Exists(GameFolder)) Directory.Delete(GameFolder, true); }
}
