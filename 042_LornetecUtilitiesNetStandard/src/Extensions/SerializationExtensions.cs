using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Number-to-text conversions for serialized values, always in the invariant culture so the text
/// reads the same on every machine.
/// </summary>
public static class SerializationExtensions
{
    public static string IntToStr(this int value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string LongToStr(this long value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
