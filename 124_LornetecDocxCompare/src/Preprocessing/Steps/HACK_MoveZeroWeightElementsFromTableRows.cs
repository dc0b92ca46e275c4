/*
 * Moves zero-weight elements that sit directly under a w:tbl or w:tr into a table cell. Under a
 * row they go into the last earlier cell. Under a table they go into the last cell of the previous
 * row. If there is no such cell, they go in front of the table. Postprocess does nothing.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class HACK_MoveZeroWeightElementsFromTableRows : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        // ToList fixes the set before the tree is changed by the moves.
        var elements = document.MainDocxPart.XRoot.Descendants(MarkupClass.ZeroWeightElements)
            .Where(static e => e.Parent.Name.IsAnyOf(XNames.W.tbl, XNames.W.tr))
            .ToList();

        foreach (var r in elements)
        {
            var c = r.Parent.Name != XNames.W.tbl
                ? r.ElementsBeforeSelf(XNames.W.tc).LastOrDefault()
                : r.ElementsBeforeSelf(XNames.W.tr).LastOrDefault()?.Elements(XNames.W.tc)?.LastOrDefault();

            // With no earlier cell, for example an element before the first w:tc of a row or
            // before the first w:tr, the element is placed before the nearest enclosing table.
            if (c is null)
            {
                r.Ancestors(XNames.W.tbl).First().AddBeforeSelf(r);
            }
            else
            {
                c.Add(r);
            }

            // Adding an element that still has a parent adds a copy, so the original must be
            // removed here after either branch.
            r.Remove();
        }
    }

    public void Postprocess(DocxDocument document)
    {
    }
}
