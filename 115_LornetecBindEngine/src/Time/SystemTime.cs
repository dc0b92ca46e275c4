/*
 * Supplies the process-wide clock and scheduler: the clock reads system UTC time, and the
 * scheduler runs an action once after a delay, logging any exception rather than letting it
 * escape.
 */
using log4net;

namespace Lornetec.Bind.Engine.Time;

using Worker.Contracts;

public sealed class SystemClock : IClock
{
    public static readonly SystemClock Instance = new();
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}

public sealed class SystemScheduler : IScheduler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(SystemScheduler));

    public static readonly SystemScheduler Instance = new();

    /// <summary>
    /// The period is infinite, so the timer fires once; disposing the returned timer before it
    /// fires cancels the action.
    /// </summary>
    public IDisposable Schedule(TimeSpan due, Action action) =>
        new Timer(
            _ =>
            {
                try { action(); }
                catch (Exception exception) { Log.Error($"scheduled work failed\n{FailureCause.Of(exception)}"); }
            },
            null,
            due,
            Timeout.InfiniteTimeSpan);
}
