/*
 * Formats values as xs: type text with XmlConvert or the invariant culture, and parses date-times
 * back keeping their kind.
 */
using System.Globalization;
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// Converts CLR values to and from their XML text form (as xs: types are written).
/// </summary>
internal static class XmlValue
{
    /// <summary>
    /// Case order matters: the specific cases come before IFormattable, which would otherwise catch
    /// double, DateTime and the rest. bool is spelled out so it writes lower-case "true" and
    /// "false". Any XObject is refused, and a null ToString result becomes empty.
    /// </summary>
    public static string ToXmlString(object value) => value switch
    {
        string s => s,
        bool b => b ? "true" : "false",
        double d => XmlConvert.ToString(d),
        float f => XmlConvert.ToString(f),
        decimal m => XmlConvert.ToString(m),
        DateTime dt => XmlConvert.ToString(dt, XmlDateTimeSerializationMode.RoundtripKind),
        DateTimeOffset dto => XmlConvert.ToString(dto),
        TimeSpan ts => XmlConvert.ToString(ts),
        XObject => throw new ArgumentException("An XObject cannot be used as a value."),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };

    public static DateTime ToDateTime(string value) =>
        DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
