/*
 * Models paragraph borders as six optional sides. Each side is built from the matching child
 * element and written back under its own element name. When styles are merged, the child's sides
 * replace the parent's side by side.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;


public sealed record PBdr(
    Border? Top,
    Border? Left,
    Border? Bottom,
    Border? Right,
    Border? Between,
    Border? Bar) : StyleProperty(XNames.W.pBdr)
{
    public static PBdr From(IReadOnlyXElement element)
    {
        return new PBdr(
            Top: Border.From(element.Element(XNames.W.top)),
            Left: Border.From(element.Element(XNames.W.left)),
            Bottom: Border.From(element.Element(XNames.W.bottom)),
            Right: Border.From(element.Element(XNames.W.right)),
            Between: Border.From(element.Element(XNames.W.between)),
            Bar: Border.From(element.Element(XNames.W.bar)));
    }


    public override XElement ToXElement()
    {
        // Sides that are null give null content, which the XElement constructor skips, so only
        // sides that are set become child elements.
        return new XElement(
            this.XName,
            this.Top?.ToXElement(XNames.W.top),
            this.Left?.ToXElement(XNames.W.left),
            this.Bottom?.ToXElement(XNames.W.bottom),
            this.Right?.ToXElement(XNames.W.right),
            this.Between?.ToXElement(XNames.W.between),
            this.Bar?.ToXElement(XNames.W.bar));
    }


    internal override StyleProperty Merge(StyleProperty other)
    {
        // Throws InvalidCastException when other is not a PBdr.
        PBdr child = (PBdr)other;
        // Each side is taken whole: a child's Top replaces the parent's Top entirely, and its
        // attributes are not combined with the parent's.
        return new PBdr(
            child.Top ?? this.Top,
            child.Left ?? this.Left,
            child.Bottom ?? this.Bottom,
            child.Right ?? this.Right,
            child.Between ?? this.Between,
            child.Bar ?? this.Bar);
    }
}
