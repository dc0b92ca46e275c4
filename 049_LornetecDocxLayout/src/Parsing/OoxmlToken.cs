using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads the raw wire text of OpenXML simple types without the value coercion of the generated
/// <c>Val</c> properties.
/// </summary>
internal static class OoxmlToken
{
    public static string? RawText(OpenXmlSimpleType? value) => value?.InnerText;

    /// <summary>Parses a number leniently and rounds it; null when the text is not a number or the
    /// result lies outside the int range.</summary>
    public static int? LenientInt(string? text)
    {
        // Fractional text rounds to the nearest integer, e.g. "12.6" gives 13; midpoints round to
        // even, so "2.5" gives 2.
        if (!Lornetec.Docx.Layout.Units.OoxmlMeasure.TryParseNumber(text, out double value)) return null;
        double rounded = Math.Round(value);
        // The range check comes before the cast because an out-of-range double cast to int gives
        // no usable value.
        return rounded is >= int.MinValue and <= int.MaxValue ? (int)rounded : null;
    }

    public static DateTimeOffset? LenientDate(DateTimeValue? value)
    {
        string? text = value?.InnerText;
        // A date without an offset is read as UTC; empty or unparseable text gives null instead of
        // throwing.
        return text is { Length: > 0 } && DateTimeOffset.TryParse(
            text, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed)
            ? parsed : null;
    }

    /// <summary>An absent token reads null; "false", "0" and "off" (case-insensitive for the words)
    /// read false; every other value, the empty one included, reads true.</summary>
    public static bool? OnOff(string? text) => text switch
    {
        null => null,
        _ => !text.Equals("false", StringComparison.OrdinalIgnoreCase)
            && text != "0"
            && !text.Equals("off", StringComparison.OrdinalIgnoreCase),
    };

    public static bool? OnOff(OpenXmlSimpleType? value) => OnOff(value?.InnerText);

    /// <summary>A toggle element without a <c>val</c> is on.</summary>
    public static bool IsOn(DocumentFormat.OpenXml.Wordprocessing.OnOffType element)
        => OnOff(element.Val).GetValueOrDefault(true);

    /// <summary>An absent <c>val</c> inside OMML turns a property on.</summary>
    public static bool OmmlOnOff(OpenXmlElement? element)
    {
        // A missing OMML property element means the property is off, while a present one without
        // val is on.
        if (element is null) return false;
        foreach (OpenXmlAttribute attribute in element.GetAttributes())
        {
            // Only the first val attribute counts; an unparseable-looking value still reads true
            // through OnOff.
            if (attribute.LocalName != "val") continue;
            bool? parsed = OnOff(attribute.Value);
            return parsed ?? true;
        }
        return true;
    }
}
