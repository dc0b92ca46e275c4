using System.Collections.Generic;

namespace Lornetec.Telemetry;

/// The declared properties of one event; nothing else travels. The schema is the spec's
/// to grow; no caller improvises.
public sealed record TelemetryEventSpec(
    string Name,
    TelemetrySwitch Stream,
    IReadOnlyList<TelemetryProperty> Properties)
{
    /// <summary>
    /// Defaults to false unless set in an object initialiser.
    /// </summary>
    public bool FromPane { get; init; }
}
