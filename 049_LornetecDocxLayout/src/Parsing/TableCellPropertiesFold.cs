using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

// A cell may carry more than one w:tcPr: fold them into one copy, a later child replacing an earlier
// one of the same name. A cell with a single tcPr gets that element back unchanged.
internal static class TableCellPropertiesFold
{
    internal static TableCellProperties? Resolve(TableCell cell)
    {
        TableCellProperties? layer = null;
        TableCellProperties? merged = null;
        foreach (var sibling in cell.Elements<TableCellProperties>())
        {
            // The first tcPr is kept uncloned; a clone is made only once a second one appears, so
            // a single tcPr is returned as the same instance.
            if (layer is null)
            {
                layer = sibling;
                continue;
            }
            merged ??= (TableCellProperties)layer.CloneNode(true);
            foreach (var child in sibling.ChildElements)
            {
                // Comments and other misc nodes carry no properties, so they are not copied
                // across.
                if (child is OpenXmlMiscNode) continue;
                var clone = child.CloneNode(true);
                // Children match by local name and namespace, so a later tcPr's child replaces the
                // merged copy's child of the same element.
                var existing = merged.ChildElements.FirstOrDefault(
                    c => c.LocalName == child.LocalName && c.NamespaceUri == child.NamespaceUri);
                if (existing is null) merged.AppendChild(clone);
                else merged.ReplaceChild(clone, existing);
            }
        }
        return merged ?? layer;
    }
}
