using System.Text;
using System.Runtime.CompilerServices;
using Lornetec.Xml;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies that a set of paragraphs is to be formatted as a frame.
/// </summary>
public sealed record class FramePr(
    DropCap? DropCap,
    int? Lines,
    int? Width,
    int? Height,
    int? VSpace,
    int? HSpace,
    Wrap? Wrap,
    Anchor? HAnchor,
    Anchor? VAnchor,
    int? X,
    XAlign? XAlign,
    int? Y,
    YAlign? YAlign,
    HeightRule? HeightRule,
    bool? AnchorLock
) : ReplacementProperty(W.framePr)
{
    /// <summary>
    /// Specifies how the paragraph should be formatted as a drop cap letter.
    /// </summary>
    public DropCap? DropCap { get; init; } = DropCap;

    /// <summary>
    /// The number of lines which this frame is wide.
    /// </summary>
    public int? Lines { get; init; } = Lines;

    /// <summary>
    /// The width of the frame around these paragraphs.
    /// </summary>
    public int? Width { get; init; } = Width;

    /// <summary>
    /// The height of the frame around these paragraphs.
    /// </summary>
    public int? Height { get; init; } = Height;

    /// <summary>
    /// The distance between the text within the frame and the document content
    /// which surrounds the text frame vertically.
    /// </summary>
    public int? VSpace { get; init; } = VSpace;

    /// <summary>
    /// The distance between the text within the frame and the document content
    /// which surrounds the text frame horizontally.
    /// </summary>
    public int? HSpace { get; init; } = HSpace;

    /// <summary>
    /// Specifies in which situations the contents of this frame should be wrapped around
    /// outside content that has been positioned in some manner on the page.
    /// </summary>
    public Wrap? Wrap { get; init; } = Wrap;

    /// <summary>
    /// Specifies the page or margin that is used as a reference for the
    /// horizontal placement of this frame around the other content of the document.
    /// If not specified, the frame will be placed with respect to the margin.
    /// </summary>
    public Anchor? HAnchor { get; init; } = HAnchor;

    /// <summary>
    /// Specifies the page or margin that is used as a reference for the
    /// vertical placement of this frame around the other content of the document.
    /// If not specified, the frame will be placed with respect to the margin.
    /// </summary>
    public Anchor? VAnchor { get; init; } = VAnchor;

    /// <summary>
    /// The horizontal position of the text frame.
    /// </summary>
    public int? X { get; init; } = X;

    /// <summary>
    /// The horizontal alignment of the contents within this text frame.
    /// If both x and xAlign are present, xAlign shall be ignored.
    /// </summary>
    public XAlign? XAlign { get; init; } = XAlign;

    /// <summary>
    /// The vertical position of the text frame.
    /// </summary>
    public int? Y { get; init; } = Y;

    /// <summary>
    /// The vertical alignment of the contents within this text frame.
    /// If both y and yAlign are present, yAlign shall be ignored.
    /// </summary>
    public YAlign? YAlign { get; init; } = YAlign;

    /// <summary>
    /// The height rule by which the height above should be interpreted.
    /// </summary>
    public HeightRule? HeightRule { get; init; } = HeightRule;

    /// <summary>
    /// Specifies whether or not the positioning of this text frame should be locked.
    /// </summary>
    public bool? AnchorLock { get; init; } = AnchorLock;

    /// <summary>
    /// Parses an element into the properties.
    /// </summary>
    /// <param name="element">The element to parse.</param>
    /// <returns>The properties contained in the element.</returns>
    public static FramePr From(IReadOnlyXElement element)
    {
        // Every attribute is optional, and a missing one stays null. The OrNull parsers are used
        // so an absent attribute does not fail the parse and the property keeps its "not
        // specified" meaning.
        var dropCap = element.Attribute((W.Namespace + "dropCap")).ParseEnumOrNull<DropCap>();
        var lines = element.Attribute((W.Namespace + "lines")).ParseIntOrNull();
        // Width, height, spacing and position go through the twips parser, while Lines goes
        // through the plain integer parser, so the two kinds of value must not share a parser.
        var width = element.Attribute(W.w).ParseTwipsOrNull();
        var height = element.Attribute(W.h).ParseTwipsOrNull();
        var vSpace = element.Attribute((W.Namespace + "vSpace")).ParseTwipsOrNull();
        var hSpace = element.Attribute((W.Namespace + "hSpace")).ParseTwipsOrNull();
        var wrap = element.Attribute((W.Namespace + "wrap")).ParseEnumOrNull<Wrap>();
        var hAnchor = element.Attribute((W.Namespace + "hAnchor")).ParseEnumOrNull<Anchor>();
        var vAnchor = element.Attribute((W.Namespace + "vAnchor")).ParseEnumOrNull<Anchor>();
        var x = element.Attribute((W.Namespace + "x")).ParseTwipsOrNull();
        var xAlign = element.Attribute((W.Namespace + "xAlign")).ParseEnumOrNull<XAlign>();
        var y = element.Attribute((W.Namespace + "y")).ParseTwipsOrNull();
        var yAlign = element.Attribute((W.Namespace + "yAlign")).ParseEnumOrNull<YAlign>();
        var heightRule = element.Attribute(W.hRule).ParseEnumOrNull<HeightRule>();
        // The anchorLock attribute is an on/off attribute, not an on/off element. A missing
        // attribute gives null rather than false, which keeps "unset" apart from "unlocked".
        var anchorLock = element.Attribute((W.Namespace + "anchorLock")).StOnOffToBool();

        // The arguments follow the order of the primary constructor. Several of them share the
        // type int?, so swapping two of them would still compile but would put values in the wrong
        // properties.
        return new FramePr(
            dropCap, lines, width, height, vSpace, hSpace, wrap, hAnchor, vAnchor,
            x, xAlign, y, yAlign, heightRule, anchorLock
        );
    }

    /// <inheritdoc/>
    public override XElement ToXElement()
    {
        // Null properties add no attribute, so a FramePr parsed by From and written back here
        // keeps the same attribute set. The attribute names must stay the same as the ones From
        // reads.
        return new XElement(
            XName,
            Conversions.ToAttributeIfNotNull((W.Namespace + "dropCap"), DropCap),
            Conversions.ToAttributeIfNotNull((W.Namespace + "lines"), Lines),
            Conversions.ToAttributeIfNotNull(W.w, Width),
            Conversions.ToAttributeIfNotNull(W.h, Height),
            Conversions.ToAttributeIfNotNull((W.Namespace + "vSpace"), VSpace),
            Conversions.ToAttributeIfNotNull((W.Namespace + "hSpace"), HSpace),
            Conversions.ToAttributeIfNotNull((W.Namespace + "wrap"), Wrap),
            Conversions.ToAttributeIfNotNull((W.Namespace + "hAnchor"), HAnchor),
            Conversions.ToAttributeIfNotNull((W.Namespace + "vAnchor"), VAnchor),
            Conversions.ToAttributeIfNotNull((W.Namespace + "x"), X),
            Conversions.ToAttributeIfNotNull((W.Namespace + "xAlign"), XAlign),
            Conversions.ToAttributeIfNotNull((W.Namespace + "y"), Y),
            Conversions.ToAttributeIfNotNull((W.Namespace + "yAlign"), YAlign),
            Conversions.ToAttributeIfNotNull(W.hRule, HeightRule),
            Conversions.ToAttributeIfNotNull((W.Namespace + "anchorLock"), AnchorLock)
        );
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // This repeats the shape of the record's generated ToString so the output has the form
        // "FramePr { ... }".
        var builder = new StringBuilder();
        builder.Append("FramePr");
        builder.Append(" { ");
        // The space before the closing brace is added only when PrintMembers reports that members
        // were printed. An empty record therefore prints as "FramePr { }".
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
        // The base members come first. The comma is added only when the base printed something, so
        // the output never starts with a stray separator.
        if (base.PrintMembers(builder)) {
            builder.Append(", ");
        }
        builder.Append("DropCap = ");
        builder.Append(DropCap);
        builder.Append(", Lines = ");
        builder.Append(Lines);
        builder.Append(", Width = ");
        builder.Append(Width);
        builder.Append(", Height = ");
        builder.Append(Height);
        builder.Append(", VSpace = ");
        builder.Append(VSpace);
        builder.Append(", HSpace = ");
        builder.Append(HSpace);
        builder.Append(", Wrap = ");
        builder.Append(Wrap);
        builder.Append(", HAnchor = ");
        builder.Append(HAnchor);
        builder.Append(", VAnchor = ");
        builder.Append(VAnchor);
        builder.Append(", X = ");
        builder.Append(X);
        builder.Append(", XAlign = ");
        builder.Append(XAlign);
        builder.Append(", Y = ");
        builder.Append(Y);
        builder.Append(", YAlign = ");
        builder.Append(YAlign);
        builder.Append(", HeightRule = ");
        builder.Append(HeightRule);
        builder.Append(", AnchorLock = ");
        builder.Append(AnchorLock);
        // This always returns true, because this method always prints all fifteen members, even
        // the null ones, which print an empty value after "= ".
        return true;
    }
}
