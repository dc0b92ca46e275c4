using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringCaseExtensions
{
    /// <summary>
    /// The text with its first character in lower case ("ContinuationSeparator" gives
    /// "continuationSeparator"), as enum member names are written in XML attribute values. Null
    /// and empty text come back unchanged.
    /// </summary>
    public static string ToCamelCase(this string value)
    {
        if (string.IsNullOrEmpty(value) || char.IsLower(value[0]))
        {
            return value;
        }

        return char.ToLower(value[0], CultureInfo.InvariantCulture) + value.Substring(1);
    }
}
