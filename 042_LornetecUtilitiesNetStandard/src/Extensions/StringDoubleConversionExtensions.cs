using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringDoubleConversionExtensions
{
    /// <summary>Parses an invariant-culture number (e.g. "1536" or "10.5"); throws when the text is not one.</summary>
    public static double ToDouble(this string value)
    {
        return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
