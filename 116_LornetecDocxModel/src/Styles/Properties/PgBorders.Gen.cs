/*
 * Represents the page-borders section property as a replacement property bound to
 * XNames.W.pgBorders, holding up to four border objects. It reads and writes child elements top,
 * left, bottom and right rather than attributes, handing each to its border type's own From and
 * ToXElement. The rest extends the base record's printing, equality, hashing and copying with the
 * four borders, base part first.
 */
namespace Lornetec.Docx.Model.Styles.Properties;

using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

public sealed partial record PgBorders : ReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.pgBorders.
    /// </summary>
    public PgBorders(TopPageBorder? Top, PageBorder? Left, BottomPageBorder? Bottom, PageBorder? Right)
        : base(XNames.W.pgBorders)
    {
        this.Top = Top;
        this.Left = Left;
        this.Bottom = Bottom;
        this.Right = Right;
    }

    public TopPageBorder? Top { get; init; }
    public PageBorder? Left { get; init; }
    public BottomPageBorder? Bottom { get; init; }
    public PageBorder? Right { get; init; }

    public static PgBorders From(IReadOnlyXElement element)
    {
        // Top and Bottom use their own border types while Left and Right share PageBorder; each is
        // built from the matching child element.
        return new PgBorders(TopPageBorder.From(element.Element(XNames.W.top)), PageBorder.From(element.Element(XNames.W.left)), BottomPageBorder.From(element.Element(XNames.W.bottom)), PageBorder.From(element.Element(XNames.W.right)));
    }

    public override XElement ToXElement()
    {
        // A null side passes null through ?. instead of calling ToXElement; the children are
        // listed top, left, bottom, right.
        return new XElement(XName, Top?.ToXElement(XNames.W.top), Left?.ToXElement(XNames.W.left), Bottom?.ToXElement(XNames.W.bottom), Right?.ToXElement(XNames.W.right));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("PgBorders");
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Top = ");
        builder.Append(Top);
        builder.Append(", Left = ");
        builder.Append(Left);
        builder.Append(", Bottom = ");
        builder.Append(Bottom);
        builder.Append(", Right = ");
        builder.Append(Right);
        return true;
    }

    public override int GetHashCode()
    {
        // Folds the base hash with the four sides in declaration order; the default comparer
        // hashes a null side to 0.
        return ((((base.GetHashCode() * -1521134295 + EqualityComparer<TopPageBorder?>.Default.GetHashCode(Top)) * -1521134295 + EqualityComparer<PageBorder?>.Default.GetHashCode(Left)) * -1521134295 + EqualityComparer<BottomPageBorder?>.Default.GetHashCode(Bottom)) * -1521134295 + EqualityComparer<PageBorder?>.Default.GetHashCode(Right));
    }

    public bool Equals(PgBorders? other)
    {
        // Each side is compared with the default comparer for its type after base.Equals succeeds,
        // so two missing borders on the same side count as equal.
        return (object)this == other || (base.Equals(other) && EqualityComparer<TopPageBorder?>.Default.Equals(Top, other.Top) && EqualityComparer<PageBorder?>.Default.Equals(Left, other.Left) && EqualityComparer<BottomPageBorder?>.Default.Equals(Bottom, other.Bottom) && EqualityComparer<PageBorder?>.Default.Equals(Right, other.Right));
    }

    protected override Type EqualityContract => typeof(PgBorders);

    private PgBorders(PgBorders original) : base(original)
    {
        Top = original.Top;
        Left = original.Left;
        Bottom = original.Bottom;
        Right = original.Right;
    }

    public void Deconstruct(out TopPageBorder? Top, out PageBorder? Left, out BottomPageBorder? Bottom, out PageBorder? Right)
    {
        Top = this.Top;
        Left = this.Left;
        Bottom = this.Bottom;
        Right = this.Right;
    }
}
