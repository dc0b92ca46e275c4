using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

// Run properties that take part in comparison: the allow-listed children of an rPr element, with their uuid
// attributes removed.
internal static class TrustedRunProperties
{
    // The run property elements that are kept.
    static readonly XName[] AllowList =
    [
        XNames.W.b, XNames.W.bCs, XNames.W.i, XNames.W.iCs, XNames.W.u,
        XNames.W.vertAlign, XNames.W.strike, XNames.W.dstrike, XNames.W.caps, XNames.W.smallCaps
    ];

    // Trusted properties of an rPr element, or null when the run carries none that are kept.
    public static XElement? Simplify(XElement? rPr)
    {
        if (rPr is null)
        {
            return null;
        }

        var trusted = new XElement(XNames.W.rPr, rPr.Elements()
            .Where(element => AllowList.Contains(element.Name))
            .Select(StripUuids));

        // Returning null when nothing is kept makes a run with no kept properties compare the same
        // as a run with no rPr.
        return trusted.HasElements ? trusted : null;
    }

    static XElement StripUuids(XElement element)
    {
        // Copying leaves the caller's rPr element unchanged.
        var copy = new XElement(element);

        // Drop the uuid attributes of the copy and its descendants.
        copy.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();

        return copy;
    }
}
