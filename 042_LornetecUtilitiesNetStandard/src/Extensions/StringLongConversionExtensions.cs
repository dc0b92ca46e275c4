using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringLongConversionExtensions
{
    /// <summary>Parses an invariant-culture 64-bit integer; throws when the text is not one.</summary>
    public static long ToLong(this string value)
    {
        return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }
}
