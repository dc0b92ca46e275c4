using System;
using log4net;


namespace Lornetec.Telemetry;

/// <summary>
/// Hands each event to every sink in turn.
/// <para />
/// One that throws doesn't keep the others from being offered it.
/// </summary>
public sealed class FanOut : ITelemetrySender
{
    /// <summary>
    /// Offered in array order. An empty array means every event goes nowhere, without an error.
    /// </summary>
    private ITelemetrySender[] Senders;

    private static readonly ILog Log = LogManager.GetLogger(typeof(FanOut));

    /// <param name="senders">Where each event is offered, in order.</param>
    public FanOut(params ITelemetrySender[] senders) =>
        Senders = senders;

    /// <inheritdoc cref="ITelemetrySender.Send"/>
    public void Send(SentTelemetry telemetry)
    {
        foreach (ITelemetrySender sender in Senders)
        {
            try
            {
                sender.Send(telemetry);
            }
            catch (Exception exn)
            {
                // Only the exception's type name is logged. The loop then offers the event to the
                // next sender.
                Log.Warn($"A telemetry sender did not take {telemetry.Name} ({exn.GetType().Name})");
            }
        }
    }
}
