namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringExtensions
{
    /// <summary>Ordinal, case-insensitive substring test, e.g. "HKLM\Software\Policies".ContainsIgnoringCase("policies").</summary>
    public static bool ContainsIgnoringCase(this string value, string part)
    {
        return value.Contains(part, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Ordinal, case-insensitive equality; two nulls are equal.</summary>
    public static bool EqualIgnoringCase(this string? value, string? other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lower-cases with the invariant culture, for identifiers and attribute values that must not
    /// change with the user's locale (no dotted/dotless i).
    /// </summary>
    public static string ToLowerInvariantQuiet(this string value)
    {
        return value.ToLowerInvariant();
    }

    /// <summary>The first <paramref name="maxLength"/> characters, or the whole text when it is shorter.</summary>
    public static string Truncate(this string value, int maxLength)
    {
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    /// <summary>Null for a null or empty text, otherwise the text itself.</summary>
    public static string? NullIfEmpty(this string? value)
    {
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>Each word with an upper-case first letter and the rest lower case ("enabled" gives "Enabled").</summary>
    public static string ToTitleCase(this string value)
    {
        return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value.ToLowerInvariant());
    }

    /// <summary>Ordinal, case-sensitive ends-with test.</summary>
    public static bool EndsWithMatchingCase(this string value, string suffix)
    {
        return value.EndsWith(suffix, StringComparison.Ordinal);
    }

    /// <summary>The file name the text names, after replacing characters Windows does not allow in file names.</summary>
    public static Files.FileName ParseWindowsFriendly(this string fileName)
    {
        return Files.FileName.ParseWindowsFriendly(fileName);
    }
}
