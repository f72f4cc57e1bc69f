namespace RushedOverLauncher;

/// <summary>Progress of a download or install step.</summary>
public sealed record DownloadProgress(
    string Message,
    double Percent,
    long BytesReceived,
    long TotalBytes,
    InstallStage Stage = InstallStage.Downloading);
