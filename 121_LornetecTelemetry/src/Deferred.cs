using System;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>
/// Decides, for each event, where it goes - the seam a host's own destinations sit behind.
/// <para />
/// Resolved afresh at the moment of each event; resolving to nothing is the same as the sink not being asked at all: nothing sent, no error.
/// </summary>
[PublicAPI]
public sealed class Deferred : ITelemetrySender
{
    /// <summary>
    /// Called once for each event. A null result skips sending, but anything thrown by this
    /// function or the sink goes up to the caller.
    /// </summary>
    private Func<SentTelemetry, ITelemetrySender?> Sender;

    /// <param name="sender">Where this event goes, read per event - nothing to do with it yields rather than throws.</param>
    public Deferred(Func<SentTelemetry, ITelemetrySender?> sender) =>
        Sender = sender;

    /// <inheritdoc cref="ITelemetrySender.Send"/>
    public void Send(SentTelemetry telemetry) =>
        Sender(telemetry)?.Send(telemetry);
}
