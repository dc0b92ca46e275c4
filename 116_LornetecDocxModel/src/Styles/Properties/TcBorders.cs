using System.Text;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed partial record TcBorders
    : ReplacementProperty,
      IEquatable<TcBorders>
{
    /// <summary>
    /// Builds the property for XNames.W.tcBorders.
    /// </summary>
    public TcBorders(Border? Top, Border? Start, Border? Left, Border? Bottom, Border? End, Border? Right, Border? InsideH, Border? InsideV, Border? Tl2Br, Border? Tr2Bl)
        : base(XNames.W.tcBorders)
    {
        this.Top = Top;
        this.Start = Start;
        this.Left = Left;
        this.Bottom = Bottom;
        this.End = End;
        this.Right = Right;
        this.InsideH = InsideH;
        this.InsideV = InsideV;
        this.Tl2Br = Tl2Br;
        this.Tr2Bl = Tr2Bl;
    }

    /// <summary>
    /// Pinning the contract to TcBorders keeps it from comparing equal to any other
    /// ReplacementProperty subtype.
    /// </summary>
    protected override Type EqualityContract
        => typeof(TcBorders);

    /// <summary>
    ///     The top border of the cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>top</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Top { get; init; }

    /// <summary>
    ///     A table cell start border is a border between the start of the table cell and
    ///     the first table cell contents.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>start</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Start { get; init; }

    /// <summary>
    ///     A left border is a special border for use in right-to-left tables.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>left</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Left { get; init; }

    /// <summary>
    ///     The bottom border of the cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>bottom</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Bottom { get; init; }

    /// <summary>
    ///     A table cell end border is a border between the end of the table cell,
    ///     and the last table cell contents.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>end</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? End { get; init; }

    /// <summary>
    ///     A right border is a special border for use in right-to-left tables.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>right</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Right { get; init; }

    /// <summary>
    ///     The horizontal inside border of a table cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>insideH</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? InsideH { get; init; }

    /// <summary>
    ///     The vertical inside border of a table cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>insideV</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? InsideV { get; init; }

    /// <summary>
    ///     A top-left-to-bottom-right diagonal border in a table cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>tl2br</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Tl2Br { get; init; }

    /// <summary>
    ///     A top-right-to-bottom-left diagonal border in a table cell.
    /// </summary>
    /// <remarks>
    ///     An XML element named <c>tr2bl</c> of type <c>CT_Border</c> defined in §17.4.38.
    /// </remarks>
    public Border? Tr2Bl { get; init; }

    /// <summary>
    /// Each side is looked up by its own child name and passed to Border.From even when absent, so
    /// Border.From decides what a missing child becomes. The argument order must match the
    /// constructor's parameter order exactly, because all ten share the type Border and a swap
    /// would still compile.
    /// </summary>
    public static TcBorders From(IReadOnlyXElement element)
        => new(
            Border.From(element.Element(Schema.XNames.W.top)),
            Border.From(element.Element(Schema.XNames.W.start)),
            Border.From(element.Element(Schema.XNames.W.left)),
            Border.From(element.Element(Schema.XNames.W.bottom)),
            Border.From(element.Element(Schema.XNames.W.end)),
            Border.From(element.Element(Schema.XNames.W.right)),
            Border.From(element.Element(Schema.XNames.W.insideH)),
            Border.From(element.Element(Schema.XNames.W.insideV)),
            Border.From(element.Element(Schema.XNames.W.tl2br)),
            Border.From(element.Element(Schema.XNames.W.tr2bl)));

    /// <summary>
    /// Absent borders are skipped through the null-conditional calls, since null content adds
    /// nothing to the element. Children are written in a fixed order that matches the property
    /// order, independent of the order they had in the source XML.
    /// </summary>
    public override XElement ToXElement()
        => new(
            XName,
            Top?.ToXElement(Schema.XNames.W.top),
            Start?.ToXElement(Schema.XNames.W.start),
            Left?.ToXElement(Schema.XNames.W.left),
            Bottom?.ToXElement(Schema.XNames.W.bottom),
            End?.ToXElement(Schema.XNames.W.end),
            Right?.ToXElement(Schema.XNames.W.right),
            InsideH?.ToXElement(Schema.XNames.W.insideH),
            InsideV?.ToXElement(Schema.XNames.W.insideV),
            Tl2Br?.ToXElement(Schema.XNames.W.tl2br),
            Tr2Bl?.ToXElement(Schema.XNames.W.tr2bl));

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(TcBorders));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Every side is printed even when null, so the text always lists all ten borders in
    /// declaration order.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append(nameof(Top));
        builder.Append(" = ");
        builder.Append((Top));
        builder.Append(", ");
        builder.Append(nameof(Start));
        builder.Append(" = ");
        builder.Append((Start));
        builder.Append(", ");
        builder.Append(nameof(Left));
        builder.Append(" = ");
        builder.Append((Left));
        builder.Append(", ");
        builder.Append(nameof(Bottom));
        builder.Append(" = ");
        builder.Append((Bottom));
        builder.Append(", ");
        builder.Append(nameof(End));
        builder.Append(" = ");
        builder.Append((End));
        builder.Append(", ");
        builder.Append(nameof(Right));
        builder.Append(" = ");
        builder.Append((Right));
        builder.Append(", ");
        builder.Append(nameof(InsideH));
        builder.Append(" = ");
        builder.Append((InsideH));
        builder.Append(", ");
        builder.Append(nameof(InsideV));
        builder.Append(" = ");
        builder.Append((InsideV));
        builder.Append(", ");
        builder.Append(nameof(Tl2Br));
        builder.Append(" = ");
        builder.Append((Tl2Br));
        builder.Append(", ");
        builder.Append(nameof(Tr2Bl));
        builder.Append(" = ");
        builder.Append((Tr2Bl));

        return true;
    }

    /// <summary>
    /// Each step multiplies the running hash before adding the next border, so the result depends
    /// on which side holds which border: swapping Top and Bottom changes the hash. Keep this order
    /// in step with Equals when adding or removing a side.
    /// </summary>
    public override int GetHashCode()
        => (((((((((base.GetHashCode()
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Top))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Start))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Left))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Bottom))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(End))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Right))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(InsideH))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(InsideV))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Tl2Br))
           * -1521134295
           + EqualityComparer<Border?>.Default.GetHashCode(Tr2Bl);

    /// <summary>
    /// All ten sides must match; a null side equals only a null side, so a cell with no top border
    /// differs from one with an explicit top border.
    /// </summary>
    public bool Equals(TcBorders? other)
        => (object)this == other || base.Equals(other)
                                 && EqualityComparer<Border?>.Default.Equals(Top, other.Top)
                                 && EqualityComparer<Border?>.Default.Equals(Start, other.Start)
                                 && EqualityComparer<Border?>.Default.Equals(Left, other.Left)
                                 && EqualityComparer<Border?>.Default.Equals(Bottom, other.Bottom)
                                 && EqualityComparer<Border?>.Default.Equals(End, other.End)
                                 && EqualityComparer<Border?>.Default.Equals(Right, other.Right)
                                 && EqualityComparer<Border?>.Default.Equals(InsideH, other.InsideH)
                                 && EqualityComparer<Border?>.Default.Equals(InsideV, other.InsideV)
                                 && EqualityComparer<Border?>.Default.Equals(Tl2Br, other.Tl2Br)
                                 && EqualityComparer<Border?>.Default.Equals(Tr2Bl, other.Tr2Bl);

    /// <summary>
    /// The copy constructor backs the with-expression; a new border property that is not copied
    /// here would be reset to null on every with-copy.
    /// </summary>
    private TcBorders(TcBorders original)
        : base(original)
    {
        Top = original.Top;
        Start = original.Start;
        Left = original.Left;
        Bottom = original.Bottom;
        End = original.End;
        Right = original.Right;
        InsideH = original.InsideH;
        InsideV = original.InsideV;
        Tl2Br = original.Tl2Br;
        Tr2Bl = original.Tr2Bl;
    }

    /// <summary>
    /// The out parameters follow declaration order, so positional patterns depend on it and
    /// reordering properties would silently rebind them.
    /// </summary>
    public void Deconstruct(
        out Border? Top,
        out Border? Start,
        out Border? Left,
        out Border? Bottom,
        out Border? End,
        out Border? Right,
        out Border? InsideH,
        out Border? InsideV,
        out Border? Tl2Br,
        out Border? Tr2Bl)
    {
        Top = this.Top;
        Start = this.Start;
        Left = this.Left;
        Bottom = this.Bottom;
        End = this.End;
        Right = this.Right;
        InsideH = this.InsideH;
        InsideV = this.InsideV;
        Tl2Br = this.Tl2Br;
        Tr2Bl = this.Tr2Bl;
    }
}
