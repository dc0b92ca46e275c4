/*
 * Models an underline property as five optional strings: the underline value and four colour
 * attributes. From copies them from an element's attributes as raw text, and ToXElement writes
 * them back, in the same order, as attributes of an element named by the base's XName. Equality,
 * hashing, printing, copying and deconstruction each list the five members by hand, so every one
 * of them must change together.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Represents the <see cref="ElementName.RunProperties"/>.
/// Underline.
/// </summary>
public sealed partial record Underline : ReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.u.
    /// </summary>
    public Underline(string? val, string? color, string? themeColor, string? themeTint, string? themeShade)
        : base(XNames.W.u)
    {
        // Stores the arguments unchecked; null means the attribute is absent. The val parameter
        // becomes Value.
        this.Value = val;
        this.Color = color;
        this.ThemeColor = themeColor;
        this.ThemeTint = themeTint;
        this.ThemeShade = themeShade;
    }

    /// <inheritdoc/>
    protected override Type EqualityContract => typeof(Underline);

    /// <summary>
    /// Gets the Value.
    /// </summary>
    public string? Value { get; init; }

    /// <summary>
    /// Gets Color.
    /// </summary>
    public string? Color { get; init; }

    /// <summary>
    /// Gets ThemeColor.
    /// </summary>
    public string? ThemeColor { get; init; }

    /// <summary>
    /// Gets ThemeTint.
    /// </summary>
    public string? ThemeTint { get; init; }

    /// <summary>
    /// Gets ThemeShade.
    /// </summary>
    public string? ThemeShade { get; init; }

    /// <summary>
    /// Gets the <see cref="Underline"/> from <paramref name="element"/>.
    /// </summary>
    /// <param name="element">Element.</param>
    /// <returns>Instance of <see cref="Underline"/>.</returns>
    public static Underline From(IReadOnlyXElement element)
    {
        // No attribute is parsed or validated, so an unknown underline value is kept verbatim. A
        // missing attribute gives null, and an element with no attributes yields all nulls.
        return new Underline(
            val: element.Attribute(XNames.W.val)?.Value,
            color: element.Attribute(XNames.W.color)?.Value,
            themeColor: element.Attribute(XNames.W.themeColor)?.Value,
            themeTint: element.Attribute(XNames.W.themeTint)?.Value,
            themeShade: element.Attribute(XNames.W.themeShade)?.Value);
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // Each value passes through Conversions.ToAttributeIfNotNull, in the same order From reads
        // them.
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
            Conversions.ToAttributeIfNotNull(XNames.W.color, Color),
            Conversions.ToAttributeIfNotNull(XNames.W.themeColor, ThemeColor),
            Conversions.ToAttributeIfNotNull(XNames.W.themeTint, ThemeTint),
            Conversions.ToAttributeIfNotNull(XNames.W.themeShade, ThemeShade));
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append("Underline");
        stringBuilder.Append(" { ");
        // PrintMembers below always returns true, so a space always precedes the closing brace.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // The comma is added only after base output, which avoids a leading separator.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Value = ");
        // A null member appends nothing, so "Value = ," means the value was unset.
        builder.Append(Value);
        builder.Append(", Color = ");
        builder.Append(Color);
        builder.Append(", ThemeColor = ");
        builder.Append(ThemeColor);
        builder.Append(", ThemeTint = ");
        builder.Append(ThemeTint);
        builder.Append(", ThemeShade = ");
        builder.Append(ThemeShade);
        // Always true, because the five members are written unconditionally.
        return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Wraps on overflow rather than throwing, even under checked compilation.
        unchecked
        {
            int hashCode = base.GetHashCode();
            // Folds the members in a fixed order by multiplying by -1521134295 and adding each
            // hash; it must hash the same members that Equals compares.
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(Value);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(Color);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(ThemeColor);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(ThemeTint);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(ThemeShade);
            return hashCode;
        }
    }

    /// <inheritdoc/>
    public bool Equals(Underline? other)
    {
        // All five strings must match ordinally after base.Equals passes; for example, Color
        // "FF0000" and "ff0000" are unequal.
        return ReferenceEquals(this, other) || (
            base.Equals(other) &&
            EqualityComparer<string?>.Default.Equals(Value, other.Value) &&
            EqualityComparer<string?>.Default.Equals(Color, other.Color) &&
            EqualityComparer<string?>.Default.Equals(ThemeColor, other.ThemeColor) &&
            EqualityComparer<string?>.Default.Equals(ThemeTint, other.ThemeTint) &&
            EqualityComparer<string?>.Default.Equals(ThemeShade, other.ThemeShade));
    }

    /// <summary>
    /// Used when cloning for with-expressions; a property left out here would be lost in the copy.
    /// </summary>
    private Underline(Underline original)
        : base(original)
    {
        Value = original.Value;
        Color = original.Color;
        ThemeColor = original.ThemeColor;
        ThemeTint = original.ThemeTint;
        ThemeShade = original.ThemeShade;
    }

    /// <summary>
    /// Provides destructuring ability.
    /// </summary>
    /// <param name="Value">Value.</param>
    /// <param name="Color">Color.</param>
    /// <param name="ThemeColor">ThemeColor.</param>
    /// <param name="ThemeTint">ThemeTint.</param>
    /// <param name="ThemeShade">ThemeShade.</param>
    public void Deconstruct(out string? Value, out string? Color, out string? ThemeColor, out string? ThemeTint, out string? ThemeShade)
    {
        // Outputs follow constructor order: value, color, then the three theme attributes.
        Value = this.Value;
        Color = this.Color;
        ThemeColor = this.ThemeColor;
        ThemeTint = this.ThemeTint;
        ThemeShade = this.ThemeShade;
    }
}
