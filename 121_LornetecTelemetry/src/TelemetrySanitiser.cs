using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Telemetry;

public static partial class TelemetrySanitiser
{
    /// Counts at or above this are reported as this value ("more than that").
    public const int CountCap = 100_000;

    /// Durations at or above this are reported as this many milliseconds.
    public static readonly TimeSpan DurationCap = TimeSpan.FromMinutes(10);

    /// Renders just the declared properties of an event, sanitised. Any other field the
    /// caller supplied is dropped here, which is the fail-safe against accidental content.
    public static Dictionary<string, string> Sanitise(
        TelemetryEventSpec spec, TelemetryEvent telemetryEvent, byte[] secret)
    {
        // Ordinal keys match the ordinal check used for choices. A declared property the event
        // lacks, or whose value sanitises to null, is simply absent.
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var property in spec.Properties)
        {
            if (telemetryEvent.Values.TryGetValue(property.Name, out var value))
            {
                var sanitised = Value(property, value, secret);
                // If a name is declared twice, the later property's sanitised value wins.
                if (sanitised is not null) result[property.Name] = sanitised;
            }
        }
        return result;
    }

    /// Each kind is its own privacy decision — exactly one place by design.
    public static string? Value(TelemetryProperty property, object? value, byte[] secret) =>
        property.Kind switch
        {
            TelemetryKind.Choice => value is string text
                ? (property.Choices?.Contains(text, StringComparer.Ordinal) == true ? text : "other")
                : null,

            // common capped
            TelemetryKind.Count => Number(value) is { } count
                ? Math.Clamp(count, 0L, CountCap).ToString(CultureInfo.InvariantCulture)
                : null,

            // common banded
            TelemetryKind.Bucket => Number(value) is { } amount ? Bucket(amount) : null,

            // common milliseconds capped
            TelemetryKind.Duration => MillisecondsOf(value) is { } milliseconds
                ? Math.Clamp(milliseconds, 0L, (long)DurationCap.TotalMilliseconds)
                    .ToString(CultureInfo.InvariantCulture)
                : null,

            // common true false
            TelemetryKind.Flag => value is bool flag ? (flag ? "true" : "false") : null,

            TelemetryKind.Version =>
                value is string version && VersionPattern().IsMatch(version) ? version : null,

            TelemetryKind.Pseudonym =>
                value is Pseudonym id ? Hash(secret, property.Name, id.GetRawValue()) : null,

            TelemetryKind.Code =>
                value is CodeNames names ? Truncate(names.GetText(), 1000) : null,

            _ => null,
        };

    /// The first eight bytes of an HMAC, namespaced per field.
    public static string Hash(byte[] secret, string purpose, string raw)
    {
        // Mixing in the field name makes one raw value give unrelated digests in different fields.
        // The newline keeps name and value apart.
        var mac = HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(purpose + "\n" + raw));
        // Eight bytes become sixteen lowercase hex characters.
        return Convert.ToHexString(mac, 0, 8).ToLowerInvariant();
    }

    /// <summary>
    /// Lower bounds are inclusive: 9_999 gives "&lt;10k" and 10_000 gives "10k-100k". Zero and
    /// negatives give "0".
    /// </summary>
    public static string Bucket(long bytes) => bytes switch
    {
        <= 0 => "0",
        < 10_000 => "<10k",
        < 100_000 => "10k-100k",
        < 1_000_000 => "100k-1m",
        < 10_000_000 => "1m-10m",
        _ => ">10m",
    };

    /// <summary>
    /// Only int, long and short are read as numbers. Any other type, such as double or string,
    /// drops the property.
    /// </summary>
    private static long? Number(object? value) => value switch
    {
        int whole => whole,
        long whole => whole,
        short whole => whole,
        _ => null,
    };

    /// <summary>
    /// Bare integers are taken as milliseconds. A TimeSpan's fraction of a millisecond is cut off,
    /// so 1.9 ms gives 1.
    /// </summary>
    private static long? MillisecondsOf(object? value) => value switch
    {
        TimeSpan interval => (long)interval.TotalMilliseconds,
        int whole => whole,
        long whole => whole,
        _ => null,
    };

    private static string Truncate(string text, int limit) =>
        text.Length <= limit ? text : text[..limit];

    /// <summary>
    /// Accepts "1.2.3-beta.4". Rejects five dotted parts, uppercase tags and a leading "v".
    /// </summary>
    [GeneratedRegex(@"^[0-9]{1,6}(\.[0-9]{1,6}){0,3}(-[a-z]{1,12}(\.[0-9]{1,6})?)?$")]
    private static partial Regex VersionPattern();
}
