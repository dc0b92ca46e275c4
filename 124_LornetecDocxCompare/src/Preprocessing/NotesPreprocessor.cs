/*
 * Registers the ids of footnotes and endnotes whose w:type is set to something other than
 * "normal", such as separator notes, in the shared unique-id manager. A missing notes part yields
 * an empty sequence, and an id already present is not added again, so repeated calls leave each
 * set unchanged.
 */
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing
{
    internal static class NotesPreprocessor
    {
        public static void AddSpecialIdsToUniqueIdManager(
        UniqueIdManager idManager,
            IReadOnlyDocxDocument document
        )
        {
            var footNoteElements =
                document.MainDocxPart.FootnotesPart?.XRoot.AssertNotNull().Elements(XNames.W.footnote)
                ?? Enumerable.Empty<IReadOnlyXElement>();

            var endNoteElements =
                document.MainDocxPart.EndnotesPart?.XRoot.AssertNotNull().Elements(XNames.W.endnote)
                ?? Enumerable.Empty<IReadOnlyXElement>();

            foreach (var footNoteElement in footNoteElements)
            {
                var type = footNoteElement.Attribute(XNames.W.type)?.Value;
                // Notes with no type attribute or type "normal" are ordinary user notes and are
                // skipped here.
                if (type == null || type == "normal")
                {
                    continue;
                }

                var footnoteId = FootnoteId.From(footNoteElement);

                if (!idManager.Footnotes.Contains(footnoteId))
                {
                    idManager.Footnotes.Add(footnoteId);
                }
            }

            foreach (var endNoteElement in endNoteElements)
            {
                var type = endNoteElement.Attribute(XNames.W.type)?.Value;
                if (type == null || type == "normal")
                {
                    continue;
                }

                // Endnotes follow the same rule as footnotes, using the endnote id set.
                var endnoteId = EndnoteId.From(endNoteElement);

                if (!idManager.Endnotes.Contains(endnoteId))
                {
                    idManager.Endnotes.Add(endnoteId);
                }
            }
        }
    }
}
