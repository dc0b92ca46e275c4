/*
 * Models the table cell's grid-span number as an immutable record whose value lives in the decimal
 * base. From reads that value from the XML element, and the other members give the record its own
 * type identity, text form, equality and deconstruction.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <remarks>
///     Element named <c>gridSpan</c> with type <code>CT_DecimalNumber (§17.18.38)</code>
/// </remarks>
public sealed partial record GridSpan : DecimalReplacementProperty, IEquatable<GridSpan>
{
    /// <summary>
    /// Builds the property for XNames.W.gridSpan.
    /// </summary>
    public GridSpan(int Value)
        : base(XNames.W.gridSpan, Value)
    {
    }

    protected override Type EqualityContract
        => typeof(GridSpan);

    public static GridSpan From(IReadOnlyXElement element)
        => new(element.FromCtDecimal().Value);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(GridSpan));
        builder.Append(" { ");
        // When members were written, a space goes before the closing brace; otherwise the result
        // is "GridSpan { }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
        => base.PrintMembers(builder);

    public override int GetHashCode()
        => base.GetHashCode();

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this returns true at once for the same instance; in
    /// every other case the base decides.
    /// </summary>
    public bool Equals(GridSpan? other)
        => (object)this == other || base.Equals(other);

    private GridSpan(GridSpan original) : base(original)
    {
    }

    public void Deconstruct(out int Value)
    {
        Value = this.Value;
    }
}
