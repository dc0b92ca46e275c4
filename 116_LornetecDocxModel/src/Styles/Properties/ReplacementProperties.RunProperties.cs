using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents a replacement property for color.
/// </summary>
public sealed record Color(
    string Value = "000000",
    string? ThemeColor = null,
    string? ThemeTint = null,
    string? ThemeShade = null
) : ReplacementProperty(XNames.W.color)
{
    /// <summary>
    /// Creates a <see cref="Color"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Color"/> instance.</returns>
    public new static Color From(IReadOnlyXElement element)
    {
        // An absent w:val falls back to "000000", the same as the constructor default. Because of
        // this the color always has a value, and ToXElement always writes w:val even when the
        // source element had none.
        return new Color(
            element.Attribute(XNames.W.val)?.Value ?? "000000",
            element.Attribute(XNames.W.themeColor)?.Value,
            element.Attribute(XNames.W.themeTint)?.Value,
            element.Attribute(XNames.W.themeShade)?.Value
        );
    }

    /// <summary>
    /// Creates a <see cref="Color"/> instance from a <see cref="System.Drawing.Color"/>.
    /// </summary>
    /// <param name="color">The color value.</param>
    /// <returns>A new <see cref="Color"/> instance.</returns>
    public static Color From(System.Drawing.Color color)
    {
        // This overload gives only the RGB hex value, so ThemeColor, ThemeTint and ThemeShade stay
        // null and are left out of the written element.
        return new Color(color.ToHexRgb(false));
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // The theme attributes are written only when they are not null, so a color read without
        // theme data is written back with w:val alone.
        return new XElement(
            XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
            Conversions.ToAttributeIfNotNull(XNames.W.themeColor, ThemeColor),
            Conversions.ToAttributeIfNotNull(XNames.W.themeTint, ThemeTint),
            Conversions.ToAttributeIfNotNull(XNames.W.themeShade, ThemeShade)
        );
    }
}

/// <summary>
/// Represents a replacement property for complex script.
/// </summary>
public sealed record ComplexScript(bool Value = true) : OnOffReplacementProperty(XNames.W.cs, Value)
{
    /// <summary>
    /// Creates a <see cref="ComplexScript"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="ComplexScript"/> instance.</returns>
    public new static ComplexScript From(IReadOnlyXElement element)
    {
        // Value is read from the CtOnOffToBool result without a null check, so the element must
        // give an on/off answer. The parameterless default of true fits an element written with no
        // w:val.
        return new ComplexScript(Conversions.CtOnOffToBool(element).Value);
    }
}

/// <summary>
/// Represents a replacement property for double strikethrough.
/// </summary>
public sealed record Dstrike(bool Value = true) : OnOffReplacementProperty(XNames.W.dstrike, Value)
{
    /// <summary>
    /// Creates a <see cref="Dstrike"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Dstrike"/> instance.</returns>
    public new static Dstrike From(IReadOnlyXElement element)
    {
        // This follows the same rule as ComplexScript: the on/off result of the element is taken
        // as the value, and true is the default when the record is built directly.
        return new Dstrike(Conversions.CtOnOffToBool(element).Value);
    }
}

/// <summary>
/// Represents a replacement property for East Asian layout.
/// </summary>
public sealed record EastAsianLayout(
    int? Id = null,
    bool? Combine = null,
    string? CombineBrackets = null,
    bool? Vert = null,
    bool? VertCompress = null) : ReplacementProperty(XNames.W.eastAsianLayout)
{
    /// <summary>
    /// Creates an <see cref="EastAsianLayout"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="EastAsianLayout"/> instance.</returns>
    public new static EastAsianLayout From(IReadOnlyXElement element)
    {
        // Each attribute is read on its own, and a missing one stays null. Only the attributes
        // that were present are written back, so an element with just w:vert round-trips without
        // gaining w:combine or w:id.
        return new EastAsianLayout(
            Conversions.ParseIntOrNull(element.Attribute(XNames.W.id)),
            Conversions.StOnOffToBool(element.Attribute(XNames.W.combine)),
            element.Attribute(XNames.W.combineBrackets)?.Value,
            Conversions.StOnOffToBool(element.Attribute(XNames.W.vert)),
            Conversions.StOnOffToBool(element.Attribute(XNames.W.vertCompress))
        );
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // Each attribute is written only when its property is not null, which mirrors how the
        // parser reads them.
        return new XElement(
            XName,
            Conversions.ToAttributeIfNotNull(XNames.W.id, Id),
            Conversions.ToAttributeIfNotNull(XNames.W.combine, Combine), 
            Conversions.ToAttributeIfNotNull(XNames.W.combineBrackets, CombineBrackets), 
            Conversions.ToAttributeIfNotNull(XNames.W.vert, Vert), 
            Conversions.ToAttributeIfNotNull(XNames.W.vertCompress, VertCompress));
    }
}

/// <summary>
/// Represents a replacement property for text effect.
/// </summary>
public sealed record Effect(string Value = "none") : StringReplacementProperty(XNames.W.effect, Value)
{
    /// <summary>
    /// Creates an <see cref="Effect"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Effect"/> instance.</returns>
    [SuppressMessage("ReSharper", "PatternIsRedundant", Justification = "CA1062 analysis doesn't know about the .IsNull() static method on expression variables")]
    public new static Effect From(IReadOnlyXElement element)
    {
        // The text is read through FromCtString. Constructing an Effect directly defaults to
        // "none".
        return new Effect(Conversions.FromCtString(element));
    }
}

/// <summary>
/// Represents a replacement property for emphasis mark.
/// </summary>
public sealed record Em(EmValue Value = EmValue.None) : EnumValueReplacementProperty<EmValue>(XNames.W.em, Value)
{
    /// <summary>
    /// Creates an <see cref="Em"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Em"/> instance.</returns>
    public new static Em From(IReadOnlyXElement element)
    {
        // Only w:val is parsed into EmValue. Constructing an Em directly defaults to EmValue.None.
        return new Em(Conversions.ParseEnum<EmValue>(element.Attribute(XNames.W.val)));
    }
}

/// <summary>
/// Represents a replacement property for fit text.
/// </summary>
public sealed record FitText(int Value, int? Id = null) : ReplacementProperty(XNames.W.fitText)
{
    /// <summary>
    /// Creates a <see cref="FitText"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="FitText"/> instance.</returns>
    public new static FitText From(IReadOnlyXElement element)
    {
        // w:val is asserted to be present because FitText has no default width, while a missing
        // w:id is allowed and stays null.
        return new FitText(
            Conversions.ParseTwips(element.Attribute(XNames.W.val).AssertNotNull()),
            Conversions.ParseIntOrNull(element.Attribute(XNames.W.id)));
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // Value is a non-nullable int, so w:val is always written. w:id is written only when it is
        // set.
        return new XElement(
            XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
            Conversions.ToAttributeIfNotNull(XNames.W.id, Id));
    }
}

/// <summary>
/// Represents a replacement property for highlight.
/// </summary>
public sealed record Highlight(string Value = "none") : StringReplacementProperty(XNames.W.highlight, Value)
{
    /// <summary>
    /// Creates a <see cref="Highlight"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Highlight"/> instance.</returns>
    [SuppressMessage("ReSharper", "PatternIsRedundant", Justification = "CA1062 analysis doesn't know about the .IsNull() static method on expression variables")]
    public new static Highlight From(IReadOnlyXElement element)
    {
        // This reads the text the same way as Effect, and constructing a Highlight directly also
        // defaults to "none".
        return new Highlight(Conversions.FromCtString(element));
    }
}

/// <summary>
/// Represents a replacement property for kerning.
/// </summary>
public sealed record Kern(int Value) : DecimalReplacementProperty(XNames.W.kern, Value)
{
    /// <summary>
    /// Creates a <see cref="Kern"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="Kern"/> instance.</returns>
    public new static Kern From(IReadOnlyXElement element)
    {
        // Value is taken from FromCtDecimal without a null check, and the record then keeps it as
        // an int.
        return new Kern(Conversions.FromCtDecimal(element).Value);
    }
}

/// <summary>
/// Represents a replacement property for no proof.
/// </summary>
public sealed record NoProof(bool Value = true) : OnOffReplacementProperty(XNames.W.noProof, Value)
{
    /// <summary>
    /// Creates a <see cref="NoProof"/> instance from an XML element.
    /// </summary>
    /// <param name="element">The XML element to parse.</param>
    /// <returns>A new <see cref="NoProof"/> instance.</returns>
    public new static NoProof From(IReadOnlyXElement element)
    {
        // This follows the same on/off rule as ComplexScript and Dstrike.
        return new NoProof(Conversions.CtOnOffToBool(element).Value);
    }
}
