/*
 * Tests DownloadTelemetry with a clock the test moves by hand through _now, so speed, time left
 * and percent are checked against exact numbers, including the cases that must clear the speed.
 */
namespace RushedOverLauncher.Tests;

public class DownloadTelemetryTests
{
    double _now;
    DownloadTelemetry Telemetry() => new(() => TimeSpan.FromSeconds(_now));
    static DownloadProgress At(long bytes, long total = 10_000, InstallStage stage = InstallStage.Downloading) => new("", bytes * 100d / total, bytes, total, stage);

    [Fact]
    public void Speed_is_sampled_each_quarter_second_smoothed_and_gives_the_time_left()
    {
        var telemetry = Telemetry();
        telemetry.Update(At(0));
        // 0.1 s is under a quarter second, so no sample is taken and the speed stays 0.
        _now = .1; telemetry.Update(At(100));
        Assert.Equal(0, telemetry.BytesPerSecond);
        // 500 bytes in 0.5 s is 1000 B/s, and the 9500 bytes left take 9.5 s.
        _now = .5; telemetry.Update(At(500));
        Assert.Equal(1000, telemetry.BytesPerSecond, 6);
        Assert.Equal(9.5, telemetry.RemainingTime!.Value.TotalSeconds, 3);
        // The raw rate of this interval is 2000 B/s, but the smoothed speed only moves to 1221.2.
        _now = 1; telemetry.Update(At(1500));
        Assert.Equal(1221.2, telemetry.BytesPerSecond, 1);
        // No new bytes means there is no remaining time to show.
        _now = 1.5; telemetry.Update(At(1500));
        Assert.Null(telemetry.RemainingTime);
    }

    [Fact]
    public void Falling_bytes_changed_total_other_stage_or_backward_clock_clear_all_but_percent()
    {
        // Each pair breaks the sequence in one way: bytes fall from 500 to 200, the total changes,
        // the stage changes, or the clock steps back from 0.5 to 0.4.
        foreach (var (time, breaker) in new[] { (.6, At(200)), (.6, At(600, 20_000)), (.6, At(600, stage: InstallStage.Checking)), (.4, At(600)) })
        {
            var telemetry = Telemetry();
            _now = 0; telemetry.Update(At(0));
            _now = .5; telemetry.Update(At(500));
            _now = time; telemetry.Update(breaker);
            Assert.Equal((0d, null, breaker.Percent), (telemetry.BytesPerSecond, telemetry.RemainingTime, telemetry.Percent));
            telemetry.Reset();
            Assert.Equal(0, telemetry.Percent);
        }
    }

    [Fact]
    public void Percent_is_clamped_and_bytes_format_in_binary_units()
    {
        var telemetry = Telemetry();
        telemetry.Update(new("", 150, 0, 0));
        Assert.Equal(100, telemetry.Percent);
        telemetry.Update(new("", double.NaN, 0, 0));
        Assert.Equal(0, telemetry.Percent);
        // 1023.96 KiB rounds to "1024 KiB" rather than switching to MiB, a negative count shows "0
        // B", and long.MaxValue shows "8 EiB".
        Assert.Equal(["0 B", "1023 B", "1.5 KiB", "1024 KiB", "8 EiB"], new[] { -5, 1023, 1536, 1023.96 * 1024, long.MaxValue }.Select(b => DownloadTelemetry.FormatBytes(b)));
    }
}
