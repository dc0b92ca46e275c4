/*
 * Extension methods that convert between WordprocessingML attribute and element values and .NET
 * values in both directions. The From and Parse methods read an IReadOnlyXAttribute or
 * IReadOnlyXElement, and most of them map an absent node to null. The To methods take an XName and
 * a value, and return null for a null value instead of building a node. Numbers are read and
 * written with the invariant culture. Integer readers accept decimal text and drop the fraction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Parsers;

public static class Conversions
{
    /// <summary>
    /// Only the six lowercase spellings listed are accepted; any other value, such as "True" or an
    /// empty string, throws instead of falling back to a default.
    /// </summary>
    public static bool? StOnOffToBool(this IReadOnlyXAttribute? attribute)
    {
        if (attribute == null)
            return null;
        return attribute.Value switch
        {
            "true" => true,
            "false" => false,
            "1" => true,
            "0" => false,
            "on" => true,
            "off" => false,
            _ => throw new ArgumentOutOfRangeException(nameof(attribute))
        };
    }

    [return: NotNullIfNotNull(nameof(element))]
    public static bool? CtOnOffToBool(this IReadOnlyXElement? element)
    {
        // A present element with no w:val counts as on, so a bare element yields true and only an
        // explicit off value yields false.
        return element == null ? null : StOnOffToBool(element.Attribute(W.val)) ?? true;
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XAttribute? ToStOnOff(this XName name, bool? value)
    {
        if (value == null)
            return null;
        // Writes "1" or "0"; StOnOffToBool reads these back along with the word forms.
        return new XAttribute(name, value.Value ? "1" : "0");
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XElement? ToCtOnOff(this XName name, bool? value)
    {
        if (value == null)
            return null;
        // True writes a bare element with no val, which CtOnOffToBool reads back as true; false
        // must carry val="0".
        return new XElement(name, value.Value ? null : new XAttribute(W.val, "0"));
    }

    [return: NotNullIfNotNull(nameof(element))]
    public static string? FromCtString(this IReadOnlyXElement? element)
    {
        // A present element is expected to carry w:val, which AssertNotNull checks before the
        // value is read.
        return element?.Attribute(W.val).AssertNotNull().Value;
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XElement? ToCtString(this XName name, string? value)
    {
        return value == null ? null : new XElement(name, new XAttribute(W.val, value));
    }

    [return: NotNullIfNotNull(nameof(element))]
    public static int? FromCtDecimal(this IReadOnlyXElement? element)
    {
        // The value goes through double and is truncated toward zero, so "2.7" gives 2 and "-2.7"
        // gives -2.
        return element == null ? null : (int)double.Parse(element.Attribute(W.val).AssertNotNull().Value, CultureInfo.InvariantCulture);
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XElement? ToCtDecimal(this XName name, int? value)
    {
        return value == null ? null : new XElement(name, new XAttribute(W.val, value.Value.ToString(CultureInfo.InvariantCulture)));
    }

    [return: NotNullIfNotNull(nameof(element))]
    public static RelationshipId? FromCtRel(this IReadOnlyXElement? element)
    {
        return element == null ? null : ParseRelationshipId(element.Attribute(R.id).AssertNotNull());
    }

    [return: NotNullIfNotNull(nameof(attribute))]
    public static RelationshipId? ParseRelationshipId(this IReadOnlyXAttribute? attribute)
    {
        return attribute == null ? null : RelationshipId.From(attribute.Value);
    }

    public static T ParseEnum<T>(this IReadOnlyXAttribute? attribute)
        where T : Enum
    {
        // The match ignores case, so "center" resolves to a member named Center; text matching no
        // member makes Enum.Parse throw.
        return (T)Enum.Parse(typeof(T), attribute.AssertNotNull().Value, ignoreCase: true);
    }

    public static T? ParseEnumOrNull<T>(this IReadOnlyXAttribute? attribute)
        where T : struct
    {
        // Unlike ParseEnum, text that does not parse yields null instead of throwing.
        return attribute != null && Enum.TryParse<T>(attribute.Value, ignoreCase: true, out var result) ? result : null;
    }

    [return: NotNullIfNotNull(nameof(attribute))]
    public static int? ParseIntOrNull(this IReadOnlyXAttribute? attribute)
    {
        return attribute == null ? null : ParseInt(attribute);
    }

    public static int ParseInt(this IReadOnlyXAttribute? attribute)
    {
        // Truncates the same way as FromCtDecimal, so "720.5" gives 720.
        return (int)double.Parse(attribute.AssertNotNull().Value, CultureInfo.InvariantCulture);
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XAttribute? ToAttributeIfNotNull(XName name, object? value)
    {
        return value == null ? null : new XAttribute(name, Stringify(value));
    }

    [return: NotNullIfNotNull(nameof(value))]
    public static XElement? ToValElementIfNotNull(this XName name, object? value)
    {
        return value == null ? null : new XElement(name, new XAttribute(W.val, Stringify(value)));
    }

    private static string Stringify(object item)
    {
        // Enum must be tested before IFormattable, which enums also implement; otherwise member
        // names would skip the ToCamelCase step.
        return item switch
        {
            Enum e => e.ToString().ToCamelCase(),
            bool b => b ? "1" : "0",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => item.ToString()!
        };
    }

    [return: NotNullIfNotNull(nameof(attribute))]
    public static int? ParseTwipsOrNull(this IReadOnlyXAttribute? attribute)
    {
        // A missing or empty value returns null instead of being handed to ParseTwips.
        return attribute?.Value.IsNullOrEmpty() == false ? ParseTwips(attribute) : null;
    }

    public static int ParseTwips(this IReadOnlyXAttribute attribute)
    {
        var str = attribute.Value;

        // A plain integer is tried first ("1440" gives 1440), then a universal measure converted
        // with ToTwips, then a decimal truncated toward zero ("720.9" gives 720).
        if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out int twips))
            return twips;

        if (UniversalMeasure.TryParse(str, out var result))
            return result.ToTwips();

        if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double double_))
            return (int)double_;

        throw new FormatException("cannot parse ST_TwipsMeasure: " + str);
    }

    public static IMeasureOrPercent ParseMeasureOrPercent(this IReadOnlyXAttribute? attribute)
    {
        var str = attribute.AssertNotNull().Value;

        // Universal measures are tried before percentages, so the percent branch only sees text
        // that UniversalMeasure rejected.
        if (UniversalMeasure.TryParse(str, out var universal))
            return new MeasureOrPercent.Measure(universal.Value, universal.Units);

        // The trailing '%' is cut off before parsing, so "50%" becomes Percent(50).
        if (str.Last() == '%' && double.TryParse(str.AsSpan(0, str.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var percent))
            return new MeasureOrPercent.Percent(percent);

        // A bare number becomes Decimal, with any fraction dropped.
        if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var double_))
            return new MeasureOrPercent.Decimal((int)double_);

        throw new FormatException("cannot parse ST_MeasureOrPercent: " + str);
    }
}
