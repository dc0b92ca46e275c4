using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies whether the inside and outside indents should be mirrored.
/// </summary>
public sealed record class MirrorIndents(bool Value) : OnOffReplacementProperty(XNames.W.mirrorIndents, Value)
{
    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static MirrorIndents From(IReadOnlyXElement element)
    {
        // The unwrap with .Value throws if CtOnOffToBool returns null, so MirrorIndents always
        // carries a definite bool.
        return new MirrorIndents(element.CtOnOffToBool()!.Value);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The printed name is fixed by this literal and does not follow the type name.
        var builder = new StringBuilder();
        builder.Append("MirrorIndents");
        builder.Append(" { ");
        // The space before '}' is written only when the base reported printed members.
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
        // Value is the only member, so printing and the return flag come from the base.
        return base.PrintMembers(builder);
    }
}
