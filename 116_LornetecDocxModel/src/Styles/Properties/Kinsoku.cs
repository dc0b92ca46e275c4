using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies whether East Asian kinsoku line breaking rules should be
/// applied to the text of the paragraph.
/// </summary>
public sealed record class Kinsoku(bool Value) : OnOffReplacementProperty(XNames.W.kinsoku, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static Kinsoku From(IReadOnlyXElement element)
    {
        // The value is unwrapped with .Value, so if the helper returns null, parsing throws
        // instead of creating a Kinsoku with no setting.
        return new Kinsoku(element.CtOnOffToBool()!.Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The literal name is used, so the output form is "Kinsoku { ... }".
        var builder = new StringBuilder();
        builder.Append("Kinsoku");
        builder.Append(" { ");
        // The separator space depends on whether the base printed anything, as in the sibling
        // properties.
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
        // There are no members of its own, so this returns whatever the base printed and reports.
        return base.PrintMembers(builder);
    }
}
