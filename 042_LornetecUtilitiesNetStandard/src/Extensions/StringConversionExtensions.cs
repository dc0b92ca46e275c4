using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringConversionExtensions
{
    /// <summary>Parses an invariant-culture integer; throws when the text is not one.</summary>
    public static int ToInt(this string value)
    {
        return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    /// <summary>Parses an invariant-culture integer, or gives <paramref name="defaultValue"/> when the text is null or not one.</summary>
    public static int ToInt(this string? value, int defaultValue)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
    }
}
