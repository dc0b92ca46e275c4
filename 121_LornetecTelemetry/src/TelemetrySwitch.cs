/*
 * Lists the two streams a TelemetryEventSpec places each of its events in.
 */
namespace Lornetec.Telemetry;

public enum TelemetrySwitch
{
    Usage,
    Errors,
}
