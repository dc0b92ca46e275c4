using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing
{
    /// <summary>
    /// Removes dynamic content elements from a Docx document, because the text within dynamic content elements are frozen and
    /// we don't want them included in the compare result.
    /// </summary>
    internal static class DynamicContentCleaner
    {
        public static void RemoveDynamicContent(DocxDocument document)
        {
            // Parts with no XML root are skipped, so only loaded content is unwrapped.
            foreach (var element in document.ContentParts.Select(p => p.XRoot).WhereNotNull())
            {
                RemoveDynamicContent(element);
            }
        }

        public static void RemoveDynamicContent(XElement root)
        {
            // Snapshot with ToArray because unwrapping edits the tree being enumerated. Nested sdt
            // elements still unwrap, since each keeps its content when its outer wrapper is
            // replaced.
            foreach (var sdt in root.Descendants(XNames.W.sdt).ToArray())
            {
                // Assumes every sdt has an sdtContent child; one without it throws here. The sdtPr
                // is discarded with the wrapper.
                RemoveAndUnwrap(sdt, sdt.Element(XNames.W.sdtContent)!.Elements());
            }

            // Hyperlinks run after sdt so hyperlinks that were inside content controls are found
            // too.
            foreach (var hyperlink in root.Descendants(XNames.W.hyperlink).ToArray())
            {
                RemoveAndUnwrap(hyperlink, hyperlink.Elements());
            }
        }

        private static void RemoveAndUnwrap(XElement wrapper, IEnumerable<XElement> children)
        {
            // Materialize before detaching, otherwise the lazy Elements() sequence would be empty
            // after Remove.
            var childArray = children.ToArray();
            childArray.Remove();
            wrapper.ReplaceWith(childArray.ToArray());
        }
    }
}
