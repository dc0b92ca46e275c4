/*
 * In every content part, replaces each a:noAutofit whose direct parent is wps:bodyPr with an empty
 * a:spAutoFit. Any other noAutofit is left untouched, and a part with no XML root is skipped.
 */
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal static class TextBoxAutofitCompat
    {
        public static void RemoveNoAutofit(DocxDocument document)
        {
            foreach (var part in document.ContentParts)
            {
                var root = part.XRoot;
                if (root is null) continue;
                
                root.Descendants(XNames.A.noAutofit)
                    .Where(e => Equals(e.Parent?.Name, XNames.WPS.bodyPr))
                    .BufferOne()
                    .ForEach(e => e.ReplaceWith(new XElement(XNames.A.spAutoFit)));
            }
        }
    }
}
