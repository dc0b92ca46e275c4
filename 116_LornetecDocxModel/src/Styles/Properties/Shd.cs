/*
 * Models a shd shading element as an immutable record of its val, colour, fill and theme
 * attributes. From reads each attribute off an element, and ToXElement writes them back under the
 * same attribute names, so the two methods form a round trip. The base ReplacementProperty
 * receives XNames.W.shd, which ToXElement uses as the element name.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed record Shd(
        ShadingValue ShadingValue,
        string? Color,
        ThemeColor? ThemeColor,
        string? ThemeTint,
        string? ThemeShade,
        string? Fill,
        ThemeColor? ThemeFill,
        string? ThemeFillTint,
        string? ThemeFillShade) : ReplacementProperty(XNames.W.shd)
    {
        /// <summary>
        /// Only val goes through ParseEnum and ends up non-nullable. The theme colours use
        /// ParseEnumOrNull, and the colour, fill, tint and shade strings keep the raw attribute
        /// text, which is null when the attribute is absent.
        /// </summary>
        public static Shd From(IReadOnlyXElement element)
        {
            return new Shd(
                ShadingValue: element.Attribute(XNames.W.val).ParseEnum<ShadingValue>(),
                Color: element.Attribute(XNames.W.color)?.Value,
                ThemeColor: element.Attribute(XNames.W.themeColor).ParseEnumOrNull<ThemeColor>(),
                ThemeTint: element.Attribute(XNames.W.themeTint)?.Value,
                ThemeShade: element.Attribute(XNames.W.themeShade)?.Value,
                Fill: element.Attribute(XNames.W.fill)?.Value,
                ThemeFill: element.Attribute(XNames.W.themeFill).ParseEnumOrNull<ThemeColor>(),
                ThemeFillTint: element.Attribute(XNames.W.themeFillTint)?.Value,
                ThemeFillShade: element.Attribute(XNames.W.themeFillShade)?.Value);
        }

        /// <summary>
        /// Attributes are written in parameter order, each under the name From reads. Each one
        /// passes through ToAttributeIfNotNull, which handles the fields that are null.
        /// </summary>
        public override XElement ToXElement()
        {
            return new XElement(
                this.XName,
                Conversions.ToAttributeIfNotNull(XNames.W.val, this.ShadingValue),
                Conversions.ToAttributeIfNotNull(XNames.W.color, this.Color),
                Conversions.ToAttributeIfNotNull(XNames.W.themeColor, this.ThemeColor),
                Conversions.ToAttributeIfNotNull(XNames.W.themeTint, this.ThemeTint),
                Conversions.ToAttributeIfNotNull(XNames.W.themeShade, this.ThemeShade),
                Conversions.ToAttributeIfNotNull(XNames.W.fill, this.Fill),
                Conversions.ToAttributeIfNotNull(XNames.W.themeFill, this.ThemeFill),
                Conversions.ToAttributeIfNotNull(XNames.W.themeFillTint, this.ThemeFillTint),
                Conversions.ToAttributeIfNotNull(XNames.W.themeFillShade, this.ThemeFillShade));
        }
    }
}
