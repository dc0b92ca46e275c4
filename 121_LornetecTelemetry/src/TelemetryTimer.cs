using System;
using System.Diagnostics;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>
/// A timer started at one moment and read up to now.
/// <para />
/// Holds the moment itself rather than a <see cref="Stopwatch"/> that would have to be handed around and then either stopped or thrown away - a read that's never taken costs
/// nothing.
/// </summary>
[PublicAPI]
public readonly struct TelemetryTimer
{
    /// <summary>
    /// Holds Stopwatch.GetTimestamp units, not DateTime ticks, and only GetElapsedTime should read
    /// it. A default instance holds zero, so it never went through Start.
    /// </summary>
    private readonly long Started;

    private TelemetryTimer(long started) =>
        Started = started;

    /// <summary>Starts the timer now.</summary>
    public static TelemetryTimer Start() =>
        new(Stopwatch.GetTimestamp());

    /// <summary>Now, minus when the timer was started.</summary>
    public TimeSpan Elapsed =>
        Stopwatch.GetElapsedTime(Started);
}
