/*
 * Update keeps a baseline sample and recomputes speed and ETA only when at least a quarter second
 * has passed since it. A non-downloading stage, a backwards byte count, a changed total or a
 * backwards clock clears every measurement except Percent. The next downloading sample after that
 * becomes a fresh baseline. Reset also zeroes Percent.
 */
using System;
using System.Diagnostics;

namespace RushedOverLauncher;

/// <summary>
/// Maintains smoothed, monotonic download telemetry from raw progress samples.
/// </summary>
sealed class DownloadTelemetry
{
    const double MinimumSampleSeconds = .25;
    const double SmoothingSeconds = 2;

    /// <summary>
    /// Supplies the clock for every sample; the public constructor converts Stopwatch ticks to
    /// seconds, the internal one accepts any clock.
    /// </summary>
    readonly Func<TimeSpan> _monotonicTime;
    bool _hasBaseline;
    bool _hasSpeed;
    TimeSpan _sampleTime;
    long _sampleBytes;
    long _lastBytes;
    long _totalBytes;

    public DownloadTelemetry()
        : this(static () => TimeSpan.FromSeconds(Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency))
    {
    }

    internal DownloadTelemetry(Func<TimeSpan> monotonicTime)
        => _monotonicTime = monotonicTime ?? throw new ArgumentNullException(nameof(monotonicTime));

    public double Percent { get; private set; }
    public double BytesPerSecond { get; private set; }
    public TimeSpan? RemainingTime { get; private set; }

    public void Reset()
    {
        Percent = 0;
        ClearMeasurements();
    }

    public void Update(DownloadProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);

        Percent = double.IsFinite(progress.Percent)
            ? Math.Clamp(progress.Percent, 0, 100)
            : 0;

        if (progress.Stage != InstallStage.Downloading)
        {
            ClearMeasurements();
            return;
        }

        TimeSpan observedAt = _monotonicTime();
        // Negative counts are treated as zero before any comparison.
        long receivedBytes = Math.Max(0, progress.BytesReceived);
        long totalBytes = Math.Max(0, progress.TotalBytes);

        // Each case restarts from this sample without reporting a speed; e.g. received bytes
        // falling from 500 to 200 discard the old rate.
        if (!_hasBaseline ||
            receivedBytes < _lastBytes ||
            totalBytes != _totalBytes ||
            observedAt < _sampleTime)
        {
            ClearMeasurements();
            _hasBaseline = true;
            _sampleBytes = _lastBytes = receivedBytes;
            _totalBytes = totalBytes;
            _sampleTime = observedAt;
            return;
        }

        // Advances on every sample, even ones skipped below, so a later drop is still detected.
        _lastBytes = receivedBytes;

        // Coalescing progress callbacks over a minimum interval gives the
        // instantaneous rate and ETA a stable denominator.
        double elapsed = (observedAt - _sampleTime).TotalSeconds;
        if (elapsed < MinimumSampleSeconds)
            return;

        long transferredBytes = receivedBytes - _sampleBytes;
        double sampleBytesPerSecond = transferredBytes / elapsed;

        // The autocorrelation between consecutive samples depends on the real
        // sampling interval, so the filter remains stable with an unsteady feed.
        double alpha = 1 - Math.Exp(-elapsed / SmoothingSeconds);
        // With elapsed 0.5 s, alpha = 1 − e^(−0.25) ≈ 0.221, so a smoothed 1000 B/s and a sample
        // of 2000 B/s give about 1221 B/s; the first measured sample is taken as is.
        BytesPerSecond = _hasSpeed
            ? BytesPerSecond + alpha * (sampleBytesPerSecond - BytesPerSecond)
            : sampleBytesPerSecond;
        _hasSpeed = true;

        _sampleBytes = receivedBytes;
        _sampleTime = observedAt;

        RemainingTime = null;
        // ETA needs a known total, progress in this window and a positive rate, so a window with
        // zero new bytes leaves it null.
        if (totalBytes > 0 && transferredBytes > 0 && BytesPerSecond > 0)
        {
            double seconds = Math.Max(0, totalBytes - receivedBytes) / BytesPerSecond;
            // Keeps infinite values and values too large for a TimeSpan out of
            // TimeSpan.FromSeconds.
            if (double.IsFinite(seconds) && seconds < TimeSpan.MaxValue.TotalSeconds)
                RemainingTime = TimeSpan.FromSeconds(seconds);
        }
    }

    public static string FormatBytes(long bytes)
        => FormatBytes((double)bytes);

    public static string FormatBytes(double bytes)
    {
        if (!double.IsFinite(bytes) || bytes < 0)
            bytes = 0;

        string[] units = ["B", "KiB", "MiB", "GiB", "TiB", "PiB", "EiB"];
        int index = 0;
        // Divides until below 1024 or at EiB; e.g. 1536 becomes 1.5 KiB.
        while (bytes >= 1024 && index < units.Length - 1)
        {
            bytes /= 1024;
            index++;
        }

        // Bytes show no decimals, larger units at most one, so 1023.96 KiB prints as 1024 KiB.
        return bytes.ToString(index == 0 ? "0" : "0.#",
                System.Globalization.CultureInfo.InvariantCulture) +
            " " + units[index];
    }

    void ClearMeasurements()
    {
        // Percent stays untouched, so a non-downloading stage can still report its percentage.
        _hasBaseline = false;
        _hasSpeed = false;
        _sampleTime = default;
        _sampleBytes = _lastBytes = _totalBytes = 0;
        BytesPerSecond = 0;
        RemainingTime = null;
    }
}
