using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// This specifies all indentation that shall be applied between the text extents and the paragraph margins, or
/// the inside and outside margins when the paragraphIndentation.mirrorIndents element is specified.
/// </summary>
/// <remarks>
/// WORDDOC: http://webapp.docx4java.org/OnlineDemo/ecma376/WordML/ind.html
/// </remarks>
public sealed record Indent(
    int? Start,
    int? StartChars,
    int? End,
    int? EndChars,
    int? Left,
    int? LeftChars,
    int? Right,
    int? RightChars,
    int? Hanging,
    int? HangingChars,
    int? FirstLine,
    int? FirstLineChars) : StyleProperty(XNames.W.ind)
{
    /// <summary>
    /// Specifies the indentation that shall be placed before the text of a paragraph
    /// in a left-to-right paragraph or after the text in a right-to-left paragraph.
    /// </summary>
    public int? Start { get; init; } = Start;

    /// <summary>
    /// Specifies that the start indent value of a paragraph is specified in hundredths
    /// of a character, where the value 100 equals one character width.
    /// </summary>
    /// <remarks>
    /// Note: New paragraphs inherit the same start indent value from the previous paragraph,
    /// so new paragraphs disregard the value of the startChars attribute.
    /// Consequently, if the author wishes to remove the start indentation previously specified,
    /// they would either need to specify a value of "0" using the start attribute,
    /// or programmatically disregard any pre-existing startChars attribute when inserting a new paragraph.
    /// </remarks>
    public int? StartChars { get; init; } = StartChars;

    /// <summary>
    /// Specifies the indentation that shall be placed after the text of a paragraph
    /// in a left-to-right paragraph or before the text in a right-to-left paragraph.
    /// </summary>
    // WORD DOC: End specifies the indentation that shall be placed after the text of a paragraph
    // in a left-to-right paragraph or before the text in a right-to-left paragraph.
    public int? End { get; init; } = End;

    /// <summary>
    /// Specifies that the end indent value of a paragraph is specified in hundredths
    /// of a character, where the value 100 equals one character width.
    /// </summary>
    /// <remarks>
    /// Note: New paragraphs inherit the same end indent value from the previous paragraph,
    /// so new paragraphs disregard the value of the endChars attribute.
    /// Consequently, if the author wishes to remove the endChars indentation previously specified,
    /// they would either need to specify a value of "0" using the endChars attribute, or
    /// programmatically disregard any pre-existing endChars attribute when inserting a new paragraph.
    /// </remarks>
    public int? EndChars { get; init; } = EndChars;

    /// <summary>
    /// Deprecated in favour of the start attribute.
    /// Specifies the left indentation in twentieths of a point.
    /// If both left and start are specified, left is ignored.
    /// </summary>
    // WORD DOC: Specifies the left indentation in twentieths of a point.
    // If both left and start are specified, left is ignored.
    // This attribute is deprecated in favor of the start attribute.
    public int? Left { get; init; } = Left;
    public int? LeftChars { get; init; } = LeftChars;

    /// <summary>
    /// Specifies the right indentation in twentieths of a point.
    /// If both right and end are specified, this value is ignored.
    /// </summary>
    /// <remarks>
    /// This attribute is deprecated in favor of the end alias that specifies the same value.
    /// If both end and right are specified, end is used for consistency.
    /// </remarks>
    // WORD DOC: Specifies the right indentation in twentieths of a point.
    // If both right and end are specified, end is used for consistency.
    public int? Right { get; init; } = Right;
    public int? RightChars { get; init; } = RightChars;

    /// <summary>
    /// Specifies the position of the first line in the paragraph relative to the left side
    /// of the text when reading in the text direction.
    /// A positive value shall indicate a hanging indentation and a negative value, a first-line indentation
    /// in twentieths of a point.
    /// </summary>
    // WORD DOC: Specifies the position of the first line in the paragraph relative to the left side
    // of the text when reading in the text direction specified as a hanging indentation from the left
    // side of the paragraph. If a positive value is given, the
    // first line of the paragraph is moved back that much distance, with subsequent lines moved in.
    // Negative indentation values will be ignored if they exceed the left margin of the page.
    // If both hanging and firstLine are specified, firstLine is ignored
    public int? Hanging { get; init; } = Hanging;
    public int? HangingChars { get; init; } = HangingChars;

    /// <summary>
    /// Specifies the position of the first line in the paragraph relative to the left side
    /// of the text when reading in the text direction.
    /// A positive value shall indicate a first line indentation and a negative value,
    /// a hanging indentation in twentieths of a point.
    /// </summary>
    // WORD DOC: Specifies the position of the first line in the paragraph relative to the left side
    // of the text when reading in the text direction. If a positive value is given,
    // the first line of the paragraph is moved horizontally by that amount.
    // Confusingly, since the default alignment for Left-to-Right text is Left, a positive indentation
    // value will move the first line of a paragraph to the right, and a negative value will move the first
    // line of a paragraph to the left.
    // Negative indentation values will be ignored if they exceed the left margin of the page.
    public int? FirstLine { get; init; } = FirstLine;
    public int? FirstLineChars { get; init; } = FirstLineChars;

    public static Indent From(IReadOnlyXElement element)
    {
        // Distance attributes are parsed as twips and the *Chars attributes as plain integers. An
        // attribute that is not present leaves its property null, which Merge treats as "not set".
        var start = element.Attribute(XNames.W.start).ParseTwipsOrNull();
        var startChars = element.Attribute(XNames.W.startChars).ParseIntOrNull();
        var end = element.Attribute(XNames.W.end).ParseTwipsOrNull();
        var endChars = element.Attribute(XNames.W.endChars).ParseIntOrNull();
        var left = element.Attribute(XNames.W.left).ParseTwipsOrNull();
        var leftChars = element.Attribute(XNames.W.leftChars).ParseIntOrNull();
        var right = element.Attribute(XNames.W.right).ParseTwipsOrNull();
        var rightChars = element.Attribute(XNames.W.rightChars).ParseIntOrNull();
        var hanging = element.Attribute(XNames.W.hanging).ParseTwipsOrNull();
        var hangingChars = element.Attribute(XNames.W.hangingChars).ParseIntOrNull();
        var firstLine = element.Attribute(XNames.W.firstLine).ParseTwipsOrNull();
        var firstLineChars = element.Attribute(XNames.W.firstLineChars).ParseIntOrNull();
        return new Indent(start, startChars, end, endChars, left, leftChars, right, rightChars, hanging, hangingChars, firstLine, firstLineChars);
    }

    /// <summary>
    /// Null properties produce no attribute, so a value that was absent when read stays absent when
    /// written back.
    /// </summary>
    public override XElement ToXElement() => new (
        XName,
        // 1st CT_Ind
        Conversions.ToAttributeIfNotNull(XNames.W.start, Start),
        Conversions.ToAttributeIfNotNull(XNames.W.startChars, StartChars),
        Conversions.ToAttributeIfNotNull(XNames.W.end, End),
        Conversions.ToAttributeIfNotNull(XNames.W.endChars, EndChars),
        Conversions.ToAttributeIfNotNull(XNames.W.left, Left),
        Conversions.ToAttributeIfNotNull(XNames.W.leftChars, LeftChars),
        Conversions.ToAttributeIfNotNull(XNames.W.right, Right),
        Conversions.ToAttributeIfNotNull(XNames.W.rightChars, RightChars),
        Conversions.ToAttributeIfNotNull(XNames.W.hanging, Hanging),
        Conversions.ToAttributeIfNotNull(XNames.W.hangingChars, HangingChars),
        Conversions.ToAttributeIfNotNull(XNames.W.firstLine, FirstLine),
        Conversions.ToAttributeIfNotNull(XNames.W.firstLineChars, FirstLineChars)
    );

    /// <summary>
    /// The cast throws InvalidCastException if other is not an Indent, so callers may only merge
    /// properties of the same kind.
    /// </summary>
    internal override StyleProperty Merge(StyleProperty other) => Merge((Indent)other);

    private Indent Merge(Indent a)
    {
        // Each call pairs a current attribute with its deprecated alias, so an override written
        // with either name replaces the inherited pair.
        var (start, left) = Merge(Start, Left, a.Start, a.Left);
        var (startChars, leftChars) = Merge(StartChars, LeftChars, a.StartChars, a.LeftChars);
        var (end, right) = Merge(End, Right, a.End, a.Right);
        var (endChars, rightChars) = Merge(EndChars, RightChars, a.EndChars, a.RightChars);
        var (hanging, firstLine) = Merge(Hanging, FirstLine, a.Hanging, a.FirstLine);
        var (hangingChars, firstLineChars) = Merge(HangingChars, FirstLineChars, a.HangingChars, a.FirstLineChars);

        // The merged result is passed through GetEffectiveIndent, so each group keeps at most one
        // of its four values. Later merges therefore always compare already-reduced values.
        return new Indent(start, startChars, end, endChars, left, leftChars, right, rightChars, hanging,
            hangingChars, firstLine, firstLineChars).GetEffectiveIndent();
    }

    /// <summary>
    /// The pair is replaced as a whole: if the overriding style sets either value, both inherited
    /// values are dropped. For example, inherited (Start 720, Left null) merged with an override of
    /// (Start null, Left 360) gives (null, 360), not (720, 360).
    /// </summary>
    private static (int? First, int? Second) Merge(int? a, int? b, int? c, int? d) => (c is null) && (d is null) ? (a, b) : (c, d);

    /// <summary>
    /// This returns a copy in which every group holds a single value. ToXElement then writes at
    /// most one attribute per group, so no competing values are serialized.
    /// </summary>
    public Indent GetEffectiveIndent()
    {
        var (startChars, leftChars, start, left) = GetPriority(StartChars, LeftChars, Start, Left);
        var (endChars, rightChars, end, right) = GetPriority(EndChars, RightChars, End, Right);
        // Hanging is passed before FirstLine, so when both are present firstLine is discarded. For
        // example, HangingChars null, FirstLineChars null, Hanging 360 and FirstLine 720 give
        // (null, null, 360, null).
        var (hangingChars, firstLineChars, hanging, firstLine) = GetPriority(HangingChars, FirstLineChars, Hanging, FirstLine);

        return new Indent(start, startChars, end, endChars, left, leftChars, right, rightChars, hanging, hangingChars, firstLine, firstLineChars);
    }

    /// <summary>
    /// The arguments are in priority order: character-based values first, then twips, and within
    /// each kind the current name before its deprecated alias. Exactly one slot is kept, or none if
    /// all four are null.
    /// </summary>
    private static (int? First, int? Second, int? Third, int? Fourth) GetPriority(int? a, int? b, int? c, int? d)
    {
        // order is important here: the first value present wins and all others are dropped
        if (a != null)
        {
            return (a, null, null, null);
        }

        if (b != null)
        {
            return (null, b, null, null);
        }

        // This is reached only when neither character value is present. A null here means all four
        // inputs were null.
        return c != null ? (null, null, c, null) : (null, null, null, d);
    }

    /// <summary>
    /// Start takes precedence over Left. Only when both are null do the character counts apply,
    /// multiplied by 100, and with nothing set the result is 0. For example, Start null and Left
    /// 720 gives 720.
    /// </summary>
    public int GetApproximateIndentInTwips(Indent ind) => Start ?? Left ?? 100 * (StartChars ?? LeftChars ?? 0);
}
