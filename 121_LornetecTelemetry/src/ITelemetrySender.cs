/*
 * Declares the one outbound call that takes a SentTelemetry record for delivery.
 */
namespace Lornetec.Telemetry;

public interface ITelemetrySender
{
    void Send(SentTelemetry telemetry);
}
