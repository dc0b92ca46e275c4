/*
 * Wraps a table width as the tcW cell property. From builds the width from the whole element, and
 * the record members give the type its identity, text, equality and deconstruction, leaving the
 * width itself to the base.
 */
using System.Text;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <inheritdoc cref="TableWidthReplacementProperty" />
/// <remarks>
///     Element '<c>tcW</c>' corresponding to XML type <c>CT_TblWidth</c>.
/// </remarks>
public sealed partial record TcWidth : TableWidthReplacementProperty, IEquatable<TcWidth>
{
    /// <summary>
    /// Builds the property for XNames.W.tcW.
    /// </summary>
    public TcWidth(TableWidth Width)
        : base(XNames.W.tcW, Width)
    {
    }

    protected override Type EqualityContract
        => typeof(TcWidth);

    /// <summary>
    ///     Creates a new <see cref="TcWidth" />.
    /// </summary>
    public static TcWidth From(IReadOnlyXElement element)
        => new(TableWidth.From(element));

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(TcWidth));
        builder.Append(" { ");
        // A space separates written members from the closing brace; with none written, the text is
        // "TcWidth { }".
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

    public bool Equals(TcWidth? other)
        => (object)this == other || base.Equals(other);

    /// <summary>
    /// Copies through the base; a with-expression on a TcWidth goes through this constructor.
    /// </summary>
    private TcWidth(TcWidth original) : base(original)
    {
    }

    public void Deconstruct(out TableWidth Width)
    {
        Width = this.Width;
    }
}
