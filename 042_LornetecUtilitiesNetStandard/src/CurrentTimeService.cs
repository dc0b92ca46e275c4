/*
 * Formats the current UTC time from DateTimeProvider as second-precision ISO 8601 text with a
 * literal Z.
 */
using System.Globalization;

namespace Lornetec.Utilities.NetStandard;

/// <summary>Reads the time from <see cref="DateTimeProvider"/>.</summary>
public class CurrentTimeService : ITimeService
{
    /// <summary>
    /// The invariant culture keeps digits and separators the same whatever the thread's culture is.
    /// </summary>
    public string GetCurrentUtcTimeString() =>
        DateTimeProvider.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
}
