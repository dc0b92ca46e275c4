/*
 * Immutable records for WordprocessingML formatting properties, each able to read itself from an
 * XML element and write itself back. WidowControl and WordWrap turn an on/off element into a bool
 * through a shared base record. Bdr and Border read the same border attributes: a required val
 * plus optional colour, theme, size, spacing, shadow and frame values. Bdr is tied to its own
 * element name, while Border gets its element name from the caller when it is written.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record WidowControl(bool Value) : OnOffReplacementProperty(XNames.W.widowControl, Value), IEquatable<WidowControl>
{
    /// <summary>
    /// Hides the base record's From so the parsed result is typed as WidowControl; it takes Value
    /// from the CtOnOffToBool result.
    /// </summary>
    public static new WidowControl From(IReadOnlyXElement element) =>
        new(element.CtOnOffToBool().Value);
}

public sealed record WordWrap(bool Value) : OnOffReplacementProperty(XNames.W.wordWrap, Value), IEquatable<WordWrap>
{
    public static new WordWrap From(IReadOnlyXElement element) =>
        new(element.CtOnOffToBool().Value);
}

public sealed record Bdr(
    string  Value,
    string? Color,
    string? ThemeColor,
    string? ThemeTint,
    string? ThemeShade,
    int?    Size,
    int?    Space,
    bool?   Shadow,
    bool?   Frame
) : ReplacementProperty(XNames.W.bdr), IEquatable<Bdr>
{
    /// <summary>
    /// A missing val attribute fails AssertNotNull; every other missing attribute becomes null.
    /// Size and Space go through ParseIntOrNull, while Shadow and Frame go through StOnOffToBool.
    /// </summary>
    public static new Bdr From(IReadOnlyXElement element) => new(
        element.Attribute(XNames.W.val).AssertNotNull().Value,
        element.Attribute(XNames.W.color)?.Value,
        element.Attribute(XNames.W.themeColor)?.Value,
        element.Attribute(XNames.W.themeTint)?.Value,
        element.Attribute(XNames.W.themeShade)?.Value,
        element.Attribute(XNames.W.sz).ParseIntOrNull(),
        element.Attribute(XNames.W.space).ParseIntOrNull(),
        element.Attribute(XNames.W.shadow).StOnOffToBool(),
        element.Attribute(XNames.W.frame).StOnOffToBool()
    );

    /// <summary>
    /// Attributes are written in the same order From reads them. Border writes the same set but
    /// puts sz and space straight after val.
    /// </summary>
    public override XElement ToXElement() => new(
        XName,
        Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
        Conversions.ToAttributeIfNotNull(XNames.W.color, Color),
        Conversions.ToAttributeIfNotNull(XNames.W.themeColor, ThemeColor),
        Conversions.ToAttributeIfNotNull(XNames.W.themeTint, ThemeTint),
        Conversions.ToAttributeIfNotNull(XNames.W.themeShade, ThemeShade),
        Conversions.ToAttributeIfNotNull(XNames.W.sz, Size),
        Conversions.ToAttributeIfNotNull(XNames.W.space, Space),
        Conversions.ToStOnOff(XNames.W.shadow, Shadow),
        Conversions.ToStOnOff(XNames.W.frame, Frame)
    );
}

/// <summary>
/// Unlike Bdr, this record has no fixed element name, and every field except Value defaults to
/// null, so new Border("single") is a valid border.
/// </summary>
public sealed record Border(
    string Value,
    string? Color = null,
    string? ThemeColor = null,
    string? ThemeTint = null,
    string? ThemeShade = null,
    int? Size = null,
    int? Space = null,
    bool? Shadow = null,
    bool? Frame = null
){
    /// <summary>
    /// The attribute tells the compiler that a non-null element always yields a non-null Border, so
    /// callers need no extra null check. A null element returns null rather than throwing.
    /// </summary>
    [return: NotNullIfNotNull(nameof(element))]
    public static Border? From(IReadOnlyXElement? element)
    {
        if (element is null)
        {
            return null;
        }

        return new Border(
            element.Attribute(XNames.W.val).AssertNotNull().Value,
            element.Attribute(XNames.W.color)?.Value,
            element.Attribute(XNames.W.themeColor)?.Value,
            element.Attribute(XNames.W.themeTint)?.Value,
            element.Attribute(XNames.W.themeShade)?.Value,
            element.Attribute(XNames.W.sz).ParseIntOrNull(),
            element.Attribute(XNames.W.space).ParseIntOrNull(),
            element.Attribute(XNames.W.shadow).StOnOffToBool(),
            element.Attribute(XNames.W.frame).StOnOffToBool()
        );
    }

    /// <summary>
    /// The caller picks the element name, so one Border value can be written under any border
    /// element.
    /// </summary>
    public XElement ToXElement(XName name) => new(
        name,
        Conversions.ToAttributeIfNotNull(XNames.W.val, Value),

        Conversions.ToAttributeIfNotNull(XNames.W.sz, Size),
        Conversions.ToAttributeIfNotNull(XNames.W.space, Space),

        Conversions.ToAttributeIfNotNull(XNames.W.color, Color),
        Conversions.ToAttributeIfNotNull(XNames.W.themeColor, ThemeColor),
        Conversions.ToAttributeIfNotNull(XNames.W.themeTint, ThemeTint),
        Conversions.ToAttributeIfNotNull(XNames.W.themeShade, ThemeShade),

        Conversions.ToStOnOff(XNames.W.shadow, Shadow),
        Conversions.ToStOnOff(XNames.W.frame, Frame)
    );
}
