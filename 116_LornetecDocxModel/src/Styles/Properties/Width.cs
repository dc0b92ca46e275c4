/*
 * Holds a width given as either a measure or a percent in Value. From parses the val attribute,
 * and ToXElement writes Value out under this property's name; equality, hashing and text output
 * each add Value to what the base contributes.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <remarks>
///     Element: <c>width</c> (<c>CT_TblWidth</c> from 17.4.87), (<c>CT_TblWidth</c> from 17.4.87)
/// </remarks>
public sealed partial record Width
    : ReplacementProperty,
      IEquatable<Width>
{
    /// <summary>
    /// Builds the property for XNames.W.w.
    /// </summary>
    public Width(IMeasureOrPercent Value)
        : base(XNames.W.w)
    {
        this.Value = Value;
    }

    /// <summary>
    ///     The width of the element.
    /// </summary>
    public IMeasureOrPercent Value { get; init; }

    public static Width From(IReadOnlyXElement element)
        => new(element.Attribute(Schema.XNames.W.val).ParseMeasureOrPercent());

    public override XElement ToXElement()
        => XName.ToValElementIfNotNull(Value);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(Width));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // A comma comes after the base's output only when the base wrote something, so the list
        // never starts with one; Value is always written, so the method returns true.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append(nameof(Value));
        builder.Append(" = ");
        builder.Append(Value);

        return true;
    }

    /// <summary>
    /// For example, a base hash of 1 and a Value hash of 2 give 1 * -1521134295 + 2 = -1521134293;
    /// larger products wrap around in unchecked arithmetic.
    /// </summary>
    public override int GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<IMeasureOrPercent>.Default.GetHashCode(Value);

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this means the same reference, or base equality
    /// together with an equal Value; other.Value is read only after base.Equals passes.
    /// </summary>
    public bool Equals(Width? other)
        => (object)this == other || base.Equals(other)
                                 && EqualityComparer<IMeasureOrPercent>.Default.Equals(Value, other.Value);

    private Width(Width original)
        : base(original)
    {
        Value = original.Value;
    }

    public void Deconstruct(out IMeasureOrPercent Value)
    {
        Value = this.Value;
    }
}
