namespace RushedOverLauncher;

/// <summary>Step of an install that a <see cref="DownloadProgress"/> reports.</summary>
public enum InstallStage { Downloading, Checking, Extracting }
