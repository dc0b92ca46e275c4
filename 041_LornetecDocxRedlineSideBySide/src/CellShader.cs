using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

// Shades the table cell that holds a paragraph.
internal static class CellShader
{
    // Adds or replaces the cell's `w:tcPr/w:shd`, in schema order; a paragraph outside a `w:tc` is left alone.
    public static void Shade(XElement paragraph, string fill)
    {
        // Only the nearest enclosing cell is shaded, so in nested tables the inner cell gets the
        // fill.
        if (paragraph.Ancestors(XNames.W.tc).FirstOrDefault() is not { } cell)
        {
            return;
        }

        var shd = new XElement(XNames.W.shd,
            new XAttribute(XNames.W.val, "clear"),
            new XAttribute(XNames.W.color, "auto"),
            new XAttribute(XNames.W.fill, fill));
        // The tcPr is created when the cell has none, and an existing shd is replaced rather than
        // duplicated.
        cell.GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc)
            .InsertOrReplaceInWmlOrder(shd, XNames.W.CT_TcPr);
    }
}
