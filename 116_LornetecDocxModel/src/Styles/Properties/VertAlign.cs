/*
 * Holds the vertical-alignment run property as a string record built from the element by
 * FromCtString. Its text, hash and equality are all left to the string base.
 */
using System.Text;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <inheritdoc cref="Docx.Schema.ComplexTypes.CtString" />
/// <remarks>
///     As described in <c>18.18.95 ST_VerticalAlignRun</c>.
/// </remarks>
public sealed partial record VertAlign : StringReplacementProperty, IEquatable<VertAlign>
{
    /// <summary>
    /// Builds the property for XNames.W.vertAlign.
    /// </summary>
    public VertAlign(string Value)
        : base(XNames.W.vertAlign, Value)
    {
    }

    public static VertAlign From(IReadOnlyXElement element)
        => new(element.FromCtString());

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(VertAlign));
        builder.Append(" { ");
        // If members were written, a space is added before the closing brace; otherwise the output
        // is "VertAlign { }".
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
    /// The same instance gives true at once; any other case is decided by the base.
    /// </summary>
    public bool Equals(VertAlign? other)
        => (object)this == other || base.Equals(other);

    private VertAlign(VertAlign original)
        : base(original)
    {
    }

    /// <summary>
    /// Lets positional patterns and deconstruction reach the stored string.
    /// </summary>
    public void Deconstruct(out string Value)
    {
        Value = this.Value;
    }
}
