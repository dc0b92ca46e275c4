using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Lornetec.CompareRunner.Power;

/// <summary>
/// Detects resume by polling the gap between <see cref="DateTime.UtcNow"/> readings on a
/// periodic timer. Two readings of UTC wall-clock time should advance by the poll interval;
/// if the gap exceeds <c>interval + threshold</c> AND the gap exceeds the awake-time gap
/// (read from <c>QueryUnbiasedInterruptTime</c> on Windows / <see cref="Stopwatch"/> on
/// non-Windows) by more than the threshold, the delta is wall-clock-only, which is the
/// signature of resuming from a sleep state.
/// </summary>
/// <remarks>
/// The awake-time cross-check separates resume (wall clock advanced, awake time didn't)
/// from a slow poll (both advanced together).
/// </remarks>
internal sealed class TimeGapResumeMonitor : IResumeMonitor
{
    /// <summary>Production poll interval.</summary>
    private static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Gap (minus expected interval) that must be exceeded for a detection vote.
    /// </summary>
    private static readonly TimeSpan DefaultThreshold = TimeSpan.FromSeconds(60);

    private readonly TimeSpan interval;
    private readonly TimeSpan threshold;
    private readonly Func<DateTime> utcNow;
    private readonly Func<TimeSpan> awakeTime;
    private Timer? timer;
    private DateTime lastWall;
    private TimeSpan lastInterrupt;

    public TimeGapResumeMonitor()
        : this(DefaultInterval, DefaultThreshold, static () => DateTime.UtcNow, GetAwakeTime)
    {
    }

    /// <summary>Test seam — injects the clock sources and intervals directly.</summary>
    internal TimeGapResumeMonitor(
        TimeSpan interval,
        TimeSpan threshold,
        Func<DateTime> utcNow,
        Func<TimeSpan> awakeTime)
    {
        this.interval = interval;
        this.threshold = threshold;
        this.utcNow = utcNow;
        this.awakeTime = awakeTime;
    }

    public event Action? Resumed;

    public void Start()
    {
        lastWall = utcNow();
        lastInterrupt = awakeTime();
        // First tick comes after one full interval, so the baselines taken above are always set
        // before any comparison.
        timer = new Timer(OnTimerElapsed, null, interval, interval);
    }

    private void OnTimerElapsed(object? _)
    {
        DateTime wallNow = utcNow();
        TimeSpan interruptNow = awakeTime();

        // Gaps are measured against the previous tick, not the start, so one sleep triggers once
        // and later ticks return to normal gaps.
        if (ShouldTrigger(wallNow - lastWall, interruptNow - lastInterrupt))
        {
            Resumed?.Invoke();
        }

        // Baselines advance even after a trigger, so the next tick compares a normal interval.
        lastWall = wallNow;
        lastInterrupt = interruptNow;
    }

    /// <summary>
    /// Detection predicate. Internal so tests can drive it directly without a
    /// suspend cycle.
    /// </summary>
    internal bool ShouldTrigger(TimeSpan wallGap, TimeSpan awakeGap)
    {
        // Example with defaults: a wall gap of 70 s is not above 15 + 60 = 75 s, so no trigger
        // whatever the awake gap.
        if (wallGap <= interval + threshold)
        {
            return false;
        }

        // Example: wall gap 300 s, awake gap 15 s leaves 285 s, above 60 s, so it triggers. A slow
        // poll with wall 90 s and awake 88 s leaves 2 s and does not.
        return (wallGap - awakeGap) > threshold;
    }

    /// <summary>
    /// Awake-time readout. Windows uses <c>QueryUnbiasedInterruptTime</c> (excludes
    /// suspended time); other platforms use <see cref="Stopwatch"/>.
    /// </summary>
    private static TimeSpan GetAwakeTime()
    {
        if (!OperatingSystem.IsWindows())
        {
            // Stopwatch.GetElapsedTime(0) is the elapsed time since timestamp 0. The cross-check
            // only holds if this clock excludes suspended time.
            return Stopwatch.GetElapsedTime(0);
        }

        if (QueryUnbiasedInterruptTime(out ulong t))
        {
            // QueryUnbiasedInterruptTime reports in 100 ns units, the same unit as TimeSpan ticks,
            // so no scaling is needed.
            return TimeSpan.FromTicks((long)t);
        }

        // Fall back to Stopwatch if the call fails.
        return Stopwatch.GetElapsedTime(0);
    }

    public void Dispose()
    {
        // Safe to call more than once or before Start, since the timer is nulled and null-checked.
        timer?.Dispose();
        timer = null;
    }

    [DllImport("kernel32.dll", SetLastError = false)]
    private static extern bool QueryUnbiasedInterruptTime(out ulong UnbiasedTime);
}
