namespace Lornetec.Bind.Engine.Time;

/// <summary>Time is read from one place, so tests say when.</summary>
public interface IClock
{
    /// <summary>
    /// Returns a DateTimeOffset, so the offset travels with each reading.
    /// </summary>
    DateTimeOffset UtcNow { get; }
}

/// <summary>The clock's counterpart for doing something later.</summary>
public interface IScheduler
{
    IDisposable Schedule(TimeSpan due, Action action);
}
