/*
 * Gives every run in the part the same run properties: the given font for ASCII, high-ANSI and
 * complex-script text, at size 24 half-points (12 pt). Existing rPr elements are replaced first,
 * then runs still lacking one get a copy.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Stamps a font into a docx part.
/// </summary>
internal static class RunFontStamper
{
    public static void StampFont(DocxPart part, string fontFamily)
    {
        if (part.XRoot is null)
        {
            return;
        }

        XElement rPr =
            new(XNames.W.rPr,
                new XElement(XNames.W.rFonts,
                             new XAttribute(XNames.W.ascii, fontFamily),
                             new XAttribute(XNames.W.hAnsi, fontFamily),
                             new XAttribute(XNames.W.cs, fontFamily)),
                new XElement(XNames.W.sz, new XAttribute(XNames.W.val, "24")),
                new XElement(XNames.W.szCs, new XAttribute(XNames.W.val, "24")));

        // This matches every rPr in the part, including those inside paragraph properties, not
        // just run-level ones.
        foreach (XElement element in part.XRoot.Descendants(XNames.W.rPr).BufferOne())
        {
            element.ReplaceWith(new XElement(rPr));
        }

        foreach (XElement element in part.XRoot.Descendants(XNames.W.r).ToList())
        {
            if (element.Element(XNames.W.rPr) == null)
            {
                // The rPr goes first because it must be the first child of a run.
                element.AddFirst(new XElement(rPr));
            }
        }
    }
}
