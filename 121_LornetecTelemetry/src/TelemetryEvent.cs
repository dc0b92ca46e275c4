using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetCore;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>
/// One event a caller wants recorded.
/// </summary>
/// <param name="Name">The event's code name - looked up in the catalogue, so it has to be one of its own.</param>
/// <param name="Values">What the event carries - the catalogue decides what of it survives, and in what form.</param>
[PublicAPI]
public sealed record TelemetryEvent(
   string Name,
   IReadOnlyDictionary<string, object?> Values)
{
    /// <param name="name">The event's code name - looked up in the catalogue, so it has to be one of its own.</param>
    /// <param name="values">What the event carries, by field - a field whose value is null is left out.</param>
    public static TelemetryEvent Of(string name, params (string Field, object? Value)[] values) =>
        new(name,
            values.Where(value => value.Value is not null)
                  .ToDictionary(value => value.Field, value => value.Value, System.StringComparer.Ordinal));
}
