using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies the justification that is applied to the content within a
/// Paragraph, Table Cell, or Page.
/// </summary>
public sealed record class Justification(Jc Value) : EnumValueReplacementProperty<Jc>(XNames.W.jc, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static Justification From(IReadOnlyXElement element)
    {
        // The val attribute is parsed with ParseEnum, not ParseEnumOrNull. Unlike the frame
        // attributes, justification has no unset state here, and the result is passed straight to
        // the non-nullable Jc constructor.
        return new Justification(element.Attribute(W.val).ParseEnum<Jc>());
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The name is written literally so the output keeps its "Justification { ... }" form.
        var builder = new StringBuilder();
        builder.Append("Justification");
        builder.Append(" { ");
        // The trailing space is added only if the base printed members, which keeps the braces
        // balanced in both cases.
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
        // Justification has no members of its own beyond Value. Printing is left entirely to the
        // base, so the override only keeps the protected contract in place.
        return base.PrintMembers(builder);
    }
}
