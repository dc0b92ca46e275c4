namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// Tells whether the machine slept: the wall-clock gap between two samples runs ahead of
/// the monotonic gap by more than the slack. After that a grace period opens, measured on
/// the monotonic clock.
/// </summary>
internal sealed class SuspendDetector
{
    /// <summary>Slack under which the two gaps agree: sample cadence plus scheduling.</summary>
    private static readonly TimeSpan Slack = TimeSpan.FromSeconds(2);

    internal static readonly TimeSpan ResumeGrace = TimeSpan.FromSeconds(10);

    private TimeSpan _lastMonotonic;
    private DateTime _lastWallUtc;
    private TimeSpan _graceUntil;

    /// <summary>
    /// Whether the grace is in effect at this sample. Monotonic is the verdict clock;
    /// wall only judges.
    /// </summary>
    public bool InGrace(TimeSpan monotonic, DateTime wallUtc)
    {
        // The first sample only seeds. Example: wall gap 60 s, monotonic gap 5 s; 55 s exceeds the
        // 2 s slack, so grace runs to monotonic + 10 s.
        if (_lastWallUtc != default
            && wallUtc - _lastWallUtc - (monotonic - _lastMonotonic) > Slack)
        {
            _graceUntil = monotonic + ResumeGrace;
        }

        _lastMonotonic = monotonic;
        _lastWallUtc = wallUtc;

        // A backward wall jump never opens grace.
        return monotonic < _graceUntil;
    }
}
