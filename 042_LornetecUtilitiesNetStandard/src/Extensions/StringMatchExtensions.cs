using System;
using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>Prefix/suffix tests with an explicit case rule, and exact-format date parsing.</summary>
public static class StringMatchExtensions
{
    /// <summary>Ordinal, case-sensitive prefix test.</summary>
    public static bool StartsWithMatchingCase(this string value, string prefix)
    {
        return value.StartsWith(prefix, StringComparison.Ordinal);
    }

    /// <summary>Ordinal, case-insensitive suffix test.</summary>
    public static bool EndsWithIgnoringCase(this string value, string suffix)
    {
        return value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parses the whole string with exactly the given format (invariant culture); throws
    /// <see cref="FormatException"/> when it does not match.
    /// </summary>
    public static DateTime StrToDatetime(this string value, string format)
    {
        return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
    }
}
