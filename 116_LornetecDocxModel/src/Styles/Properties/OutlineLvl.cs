using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies the outline level to be applied to a certain paragraph.
/// </summary>
/// <remarks>
/// This element specifies the outline level to be applied to the paragraph. This outline level
/// shall override the outline level, if any, applied via the style hierarchy as defined in §17.7.2.
/// The outline level is used to structure a document outline.
/// </remarks>
public sealed record class OutlineLvl(int Value) : DecimalReplacementProperty(XNames.W.outlineLvl, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static OutlineLvl From(IReadOnlyXElement element)
    {
        // FromCtDecimal is unwrapped with .Value, so a null result throws
        // InvalidOperationException instead of producing a level. No range check is made here, so
        // any integer the helper returns is stored as the outline level.
        return new OutlineLvl(element.FromCtDecimal()!.Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The name is written literally, which gives the "OutlineLvl { ... }" form used by the
        // other properties.
        var builder = new StringBuilder();
        builder.Append("OutlineLvl");
        builder.Append(" { ");
        // The trailing space is added only when the base printed members, so the braces stay
        // evenly spaced.
        if (PrintMembers(builder)) {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends the specified members of this record to the content of <see cref="ToString"/>.
    /// </summary>
    /// <remarks>
    /// This method will not print the delimiters that wrap the property values; it can only print the
    /// content of the delimiters. Consider calling <see cref="ToString"/> if you only want to print
    /// a single instance of this object.
    /// </remarks>
    /// <param name="builder">
    /// The text-builder instance to which additional content should be written.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if any members were printed in the delimiters, but the last member did not
    /// insert a trailing space.
    /// </returns>
    protected override bool PrintMembers(StringBuilder builder)
    {
        // OutlineLvl adds no members, so the base decides what is printed and whether true is
        // returned.
        return base.PrintMembers(builder);
    }
}
