using System.Collections.Generic;

namespace Lornetec.Telemetry;

/// What a kind of value may become on its way out — and so the kind's privacy decision,
/// made exactly once rather than at each call site.
public enum TelemetryKind
{
    /// Closed vocabulary — an unknown value degrades to "other".
    Choice,

    /// A count, capped at a hundred thousand.
    Count,

    /// Banded through <c>TelemetrySanitiser.Bucket</c>; a raw byte count is never emitted.
    Bucket,

    /// Milliseconds, capped at ten minutes.
    Duration,

    /// True or false.
    Flag,

    /// One to four dotted numbers plus an optional lowercase prerelease tag and number,
    /// anything else omitted.
    Version,

    /// Sent only as a keyed digest, never as the raw value.
    Pseudonym,

    /// Coded names, bounded to a thousand characters.
    Code,
}

/// One property of an event: its name, its kind, and — for a <see cref="TelemetryKind.Choice" />
/// — the closed vocabulary the value is checked against.
public sealed record TelemetryProperty(
    string Name, TelemetryKind Kind, IReadOnlyList<string>? Choices = null)
{
    /// <summary>
    /// The choices array becomes the vocabulary. With none given, every string reports as "other",
    /// and a non-string value is dropped.
    /// </summary>
    public static TelemetryProperty Choice(string name, params string[] choices) =>
        new(name, TelemetryKind.Choice, choices);

    /// <summary>
    /// Negative counts report as 0, and anything at or above the cap reports as 100000.
    /// </summary>
    public static TelemetryProperty Count(string name) => new(name, TelemetryKind.Count);

    public static TelemetryProperty Flag(string name) => new(name, TelemetryKind.Flag);
}
