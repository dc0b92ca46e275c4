using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies that all lines of the paragraph are to be kept on a single
/// page whenever possible.
/// </summary>
public sealed record class KeepLines(bool Value) : OnOffReplacementProperty(XNames.W.keepLines, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static KeepLines From(IReadOnlyXElement element)
    {
        // The result of CtOnOffToBool is unwrapped with the null-forgiving operator and .Value. If
        // the helper returns null for this element, .Value throws InvalidOperationException, so
        // KeepLines always holds a definite bool.
        return new KeepLines(element.CtOnOffToBool()!.Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The type name is written by hand, so renaming the record does not change this text.
        var builder = new StringBuilder();
        builder.Append("KeepLines");
        builder.Append(" { ");
        // The space is added only when members were printed, matching the "Name { ... }" layout of
        // the other properties.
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
        // This has no members beyond the inherited Value, so the base output is returned
        // unchanged.
        return base.PrintMembers(builder);
    }
}
