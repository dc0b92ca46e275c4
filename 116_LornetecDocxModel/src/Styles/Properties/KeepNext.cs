using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies that a given paragraph is to be kept together on a single page
/// with the paragraph which follows it when rendered if at all possible.
/// </summary>
public sealed record class KeepNext(bool Value) : OnOffReplacementProperty(XNames.W.keepNext, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static KeepNext From(IReadOnlyXElement element)
    {
        // A null from CtOnOffToBool makes .Value throw, so a KeepNext is never built without a
        // definite on or off value.
        return new KeepNext(element.CtOnOffToBool()!.Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The literal "KeepNext" is used instead of GetType().Name, so the printed name is fixed.
        var builder = new StringBuilder();
        builder.Append("KeepNext");
        builder.Append(" { ");
        // A trailing space is written only after printed members, so an empty body prints as "{
        // }".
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
        // All printing is left to the base, because Value is the only member.
        return base.PrintMembers(builder);
    }
}
