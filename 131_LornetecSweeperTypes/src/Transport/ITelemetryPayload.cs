/*
 * A titled telemetry payload with string properties and numeric metrics, both keyed by string.
 */
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Transport;

public interface ITelemetryPayload
{
    string Title { get; }
    Dictionary<string, string> Properties { get; }
    Dictionary<string, double> Metrics { get; }
}
