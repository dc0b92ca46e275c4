namespace Lornetec.CompareRunner.Power;

/// <summary>
/// Factory for the platform-appropriate <see cref="IResumeMonitor"/>. On Windows we
/// compose <see cref="WindowsResumeMonitor"/> (fast push from
/// <c>SystemEvents.PowerModeChanged</c>) with <see cref="TimeGapResumeMonitor"/>, so the
/// time-gap vote backstops the case where the push never arrives. On other platforms we
/// fall back to <see cref="TimeGapResumeMonitor"/> on its own.
/// </summary>
public static class ResumeMonitor
{
    public static IResumeMonitor Create()
    {
        // Only Windows gets the push-based monitor, since SystemEvents power notifications are
        // used only there.
        if (!OperatingSystem.IsWindows())
        {
            return new TimeGapResumeMonitor();
        }

        // Both monitors may report the same resume; subscribers should tolerate duplicate Resumed
        // calls.
        return new CompositeResumeMonitor(new WindowsResumeMonitor(), new TimeGapResumeMonitor());
    }
}
