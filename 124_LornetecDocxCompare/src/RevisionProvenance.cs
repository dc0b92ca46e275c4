/*
 * Numbers every run and paragraph across all content parts of a revision document as r1, r2, … and
 * p1, p2, …. The counters carry across parts, so each id is unique in the document. Parts without
 * an XML root are skipped.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using System.Globalization;

namespace Lornetec.Docx.Compare;

public static class RevisionProvenance
{
    public static void Stamp(DocxDocument revision)
    {
        var runnerCount = 0;
        var paragraphCount = 0;
        foreach (var part in revision.ContentParts)
        {
            var xRoot = part.XRoot;
            if (xRoot == null)
            {
                continue;
            }

            // Descendants yields document order, so a paragraph is numbered before its runs: a
            // paragraph holding two runs gets p1, and its runs get r1 and r2.
            foreach (var element in xRoot.Descendants().Where(e => e.Name == Schema.XNames.W.r || e.Name == Schema.XNames.W.p).ToArray())
            {
                if (element.Name == Schema.XNames.W.r)
                {
                    element.SetAttributeValue(Schema.DR.runIds, "r" + (++runnerCount).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    element.SetAttributeValue(Schema.DR.revisionParaId, "p" + (++paragraphCount).ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
