using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    class StructuredDocumentTagTransform : IProcessingStep
    {
        private int nextSdtId;

        private readonly DocxCompareConfig config;
        private readonly UniqueIdManager uniqueIdManager;

        public StructuredDocumentTagTransform(PreprocessingContext context)
        {
            config = context.DocxCompareConfig;
            uniqueIdManager = context.UniqueIdManager;
        }

        public void Preprocess(DocxDocument document)
        {
            foreach (var part in document.ContentParts)
            {
                ProcessDocumentPart(part);
            }
        }

        public void Postprocess(DocxDocument document)
        {
            foreach (var part in document.ContentParts)
            {
                ResurrectDocumentPart(part);
            }
        }

        private void ProcessDocumentPart(DocxPart part)
        {
            // It's easier to iterate over an immutable copy of the element descendants.
            foreach (var element in part.XRoot.Descendants(XNames.W.sdt).ToArray())
            {
                // The descendants are snapshotted into an array, so nested sdts are still visited
                // after their parent has been replaced.
                var sdtType = SdtUtils.GetSdtType(element);

                // If watermark comparison is turned off, wrap them in a watermark element,
                // so that they stay self-contained.
                if (sdtType == SdtType.WaterMark && !config.CompareWatermarks)
                {
                    // The element is replaced first and then added inside the wrapper, because
                    // adding it while it is still attached would place a copy inside the wrapper.
                    // This keeps the original sdt intact, with its properties, inside the
                    // watermark element.
                    var replacement = new XElement(DR.watermark);
                    element.ReplaceWith(replacement);
                    replacement.Add(element);
                }

                // If cover-page comparison is turned off, wrap them in a cover-page element,
                // so that they stay self-contained.
                else if (sdtType == SdtType.CoverPage && !config.CompareCoverPage)
                {
                    var replacement = new XElement(DR.coverPage);
                    element.ReplaceWith(replacement);
                    replacement.Add(element);
                }

                // In all other cases, transform them into pairs of XML tag elements.
                else
                {
                    TransformSdtIntoBracketedElements(element);
                }
            }
        }

        private void TransformSdtIntoBracketedElements(XElement sdt)
        {
            // Remove the sdt, sdtPr and sdtEndPr elements, the content of which is stored separately.
            var sdtPr = sdt.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = sdt.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            var contentChildren = sdt.Element(XNames.W.sdtContent)?.Elements().ToList();
            // An sdt that has no sdtContent is left in place, but it has already lost sdtPr and
            // sdtEndPr.
            if (contentChildren == null) return;
            contentChildren.Remove();

            // Both markers get the same attribute object; XElement clones an attribute that
            // already has a parent, so each marker holds its own copy of the same id value. The
            // counter is per instance, so ids are unique only within one transform run.
            var sdtIdAttribute = new XAttribute(DR.sdtId, nextSdtId++);
            var sdtStart = new XElement(DR.sdtStart, sdtIdAttribute, sdtPr, sdtEndPr);
            var sdtEnd = new XElement(DR.sdtEnd, sdtIdAttribute);

            // The content children were detached earlier so they move here as the sole copy,
            // between the start marker and the end marker, instead of being duplicated.
            sdt.AddAfterSelf(sdtStart, contentChildren.ToArray(), sdtEnd);

            sdt.Remove();
        }

        private void ResurrectDocumentPart(DocxPart part)
        {
            // Markers are keyed by the (left, right) id pair read from sdtIdLeft and sdtIdRight. A
            // marker with neither id is skipped. ToDictionary throws if two start markers, or two
            // end markers, share the same pair.
            var sdtStartMap =
                (from tag in part.XRoot.Descendants(DR.sdtStart)
                 let haystack = GetIdsForSdt(tag)
                 where haystack.left != null || haystack.right != null
                 select (haystack, tag))
                .ToDictionary(p => p.haystack, p => p.tag);

            var sdtEndMap =
                (from tag in part.XRoot.Descendants(DR.sdtEnd)
                 let haystack = GetIdsForSdt(tag)
                 where haystack.left != null || haystack.right != null
                 select (haystack, tag))
                .ToDictionary(p => p.haystack, p => p.tag);

            // Only pairs of start and end elements based on the same sdt should be considered,
            // and those with the same parent, to avoid cross-container match mangling.
            foreach (var key in sdtStartMap.Keys.Intersect(sdtEndMap.Keys).ToHashSet())
            {
                var sdtStart = sdtStartMap[key];
                var sdtEnd = sdtEndMap[key];

                // ChildrenBetweenExclusive walks the siblings of sdtStart, so a pair with
                // different parents is left as markers and later removed.
                if (sdtStart.Parent != sdtEnd.Parent) continue;

                // Deleted start and end elements can't produce pairs of del elements, because
                // they may be misaligned: like an unclosed tag in HTML.
                if (key.left != null && key.right == null)
                {
                    ResurrectSdtWithDeletedBracketCustomXmlTags(sdtStart, sdtEnd);
                }

                // Same problem, if the elements are inserted.
                else if (key.left == null && key.right != null)
                {
                    ResurrectSdtWithInsertedBracketCustomXmlTags(sdtStart, sdtEnd);
                }

                // We know this is a matched pair, so we can produce a "normal" pair of sdt elements.
                else
                {
                    ResurrectSdtWithoutBracketCustomXmlTags(sdtStart, sdtEnd);
                }
            }

            // Any unmatched custom-XML pairs should now be throw away.
            part.XRoot.Descendants(DR.sdtStart).Remove();
            part.XRoot.Descendants(DR.sdtEnd).Remove();
        }

        private static void ResurrectSdtWithoutBracketCustomXmlTags(XElement sdtStart, XElement sdtEnd)
        {
            // Remove the start and end tags, for reconstructing the document.
            var sdtPr = sdtStart.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = sdtStart.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            // Get the content between the start and end elements.
            var contentElements = sdtStart.Parent.ChildrenBetweenExclusive(sdtStart, sdtEnd).ToList();
            // If the check fails the method returns before the markers are removed. sdtPr and
            // sdtEndPr are already detached from the start marker, so the properties are lost with
            // it.
            if (!OkayToCreateSdtForContentElements(sdtPr, contentElements)) return;
            contentElements.Remove();

            // Create an sdt tag with all the appropriate elements.
            var sdt = new XElement(
                XNames.W.sdt,
                AddShowingPlcHdrToSdtPr(sdtPr),
                sdtEndPr,
                new XElement(XNames.W.sdtContent, contentElements.ToArray()));

            // Insert it back into the document, and destroy the old elements.
            sdtEnd.AddAfterSelf(sdt);
            sdtStart.Remove();
            sdtEnd.Remove();
        }

        private void ResurrectSdtWithDeletedBracketCustomXmlTags(XElement sdtStart, XElement sdtEnd)
        {
            // Remove the start and end tags, for reconstructing the document.
            var sdtPr = sdtStart.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = sdtStart.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            // Get the content between the start and end elements.
            var contentElements = sdtStart.Parent.ChildrenBetweenExclusive(sdtStart, sdtEnd).ToList();
            if (!OkayToCreateSdtForContentElements(sdtPr, contentElements)) return;
            contentElements.Remove();

            // Unique IDs, used to tie the start and end tags together.
            var delSdtIdLeft = uniqueIdManager.Revisions.GetNextId();
            var delSdtIdRight = uniqueIdManager.Revisions.GetNextId();

            // Create an sdt tag with all the appropriate elements.
            // Be sure to wrap the contents in del tags, because it has been marked deleted, but not its contents.
            var customTagStart = new XElement(
                XNames.W.customXmlDelRangeStart,
                GetCommonCustomTagAttributesFor(delSdtIdLeft));

            var sdt = new XElement(
                XNames.W.sdt,
                AddShowingPlcHdrToSdtPr(sdtPr),
                sdtEndPr,
                new XElement(XNames.W.sdtContent,
                    new XElement(XNames.W.customXmlDelRangeEnd, new XAttribute(XNames.W.id, delSdtIdLeft)),
                    contentElements.ToArray(),
                    new XElement(XNames.W.customXmlDelRangeStart, GetCommonCustomTagAttributesFor(delSdtIdRight))));

            var customTagEnd = new XElement(
                XNames.W.customXmlDelRangeEnd,
                new XAttribute(XNames.W.id, delSdtIdRight));

            // Insert it back into the document, and destroy the old elements.
            sdtEnd.AddAfterSelf(customTagStart, sdt, customTagEnd);
            sdtStart.Remove();
            sdtEnd.Remove();
        }

        private void ResurrectSdtWithInsertedBracketCustomXmlTags(XElement sdtStart, XElement sdtEnd)
        {
            // Remove the start and end tags, for reconstructing the document.
            var sdtPr = sdtStart.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = sdtStart.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            // Get the content between the start and end elements.
            var contentElements = sdtStart.Parent.ChildrenBetweenExclusive(sdtStart, sdtEnd).ToList();
            if (!OkayToCreateSdtForContentElements(sdtPr, contentElements)) return;
            contentElements.Remove();

            // Unique IDs, used to tie the start and end tags together.
            var insSdtIdLeft = uniqueIdManager.Revisions.GetNextId();
            var insSdtIdRight = uniqueIdManager.Revisions.GetNextId();

            // Create an sdt tag with all the appropriate elements.
            // Be sure to wrap the contents in ins tags, because it has been inserted, and so should its contents.
            var customTagStart = new XElement(
                XNames.W.customXmlInsRangeStart,
                GetCommonCustomTagAttributesFor(insSdtIdLeft));

            var sdt = new XElement(
                XNames.W.sdt,
                AddShowingPlcHdrToSdtPr(sdtPr),
                sdtEndPr,
                new XElement(XNames.W.sdtContent,
                    new XElement(XNames.W.customXmlInsRangeEnd, new XAttribute(XNames.W.id, insSdtIdLeft)),
                    contentElements.ToArray(),
                    new XElement(XNames.W.customXmlInsRangeStart, GetCommonCustomTagAttributesFor(insSdtIdRight))));

            var customTagEnd = new XElement(
                XNames.W.customXmlInsRangeEnd,
                new XAttribute(XNames.W.id, insSdtIdRight));

            // Insert it back into the document, and destroy the old elements.
            sdtEnd.AddAfterSelf(customTagStart, sdt, customTagEnd);
            sdtStart.Remove();
            sdtEnd.Remove();
        }

        private object[] GetCommonCustomTagAttributesFor(RevisionId revisionId)
        {
            return new object[]
            {
                new XAttribute(XNames.W.id, revisionId),
                new XAttribute(XNames.W.author, config.Author)
            };
        }

        /// <summary>
        /// The id values are compared as strings, so the ids must match exactly to form the same
        /// key.
        /// </summary>
        private static (string? left, string? right) GetIdsForSdt(XElement tag)
        {
            // Store both the left and right IDs.
            // We use this pair as a key to associate them later.
            var start = tag.Attribute(DR.sdtIdLeft)?.Value;
            var end = tag.Attribute(DR.sdtIdRight)?.Value;
            return (start, end);
        }

        private static bool OkayToCreateSdtForContentElements(
            IReadOnlyXElement? sdtPr, IReadOnlyList<XElement> contentElements)
        {
            // We cannot create plain text sdt tags on rPr > del elements,
            // as required by the OpenXml specs.
            if (sdtPr?.Element(XNames.W.text) != null)
            {
                if (!AllContentsAreSingleRunTags(contentElements)) return false;
            }

            return true;
        }

        /// <summary>
        ///     <li>
        ///         Content must be either...
        ///         <ol>Single-run paragraph(s) - We need to wrap these as they stand.</ol>
        ///         <ol>Deleted or inserted run(s) - Complex, but we can sometimes produce propagated deletions or insertions.</ol>
        ///     </li>
        /// </summary>
        private static bool AllContentsAreSingleRunTags(IReadOnlyList<IReadOnlyXElement> contentElements)
        {
            // An example that passes is a single w:p. So are any number of w:r, w:del or w:ins
            // siblings. An empty list also passes. Two paragraphs fail, and so does any content
            // containing a nested sdt, a field char, a hyperlink or a leftover marker.
            return ((contentElements.Count <= 1 && contentElements.All(e => e.Name == XNames.W.p)) ||
                    contentElements.All(e => e.Name.IsAnyOf(XNames.W.r, XNames.W.del, XNames.W.ins)))
                   && contentElements.SelectMany(c => c.Descendants())
                       .Select(d => d.Name)
                       .All(d => !d.IsAnyOf(XNames.W.sdt, XNames.W.fldChar, XNames.W.hyperlink, DR.sdtStart, DR.sdtEnd));
        }

        /// <summary>
        /// Returns null unchanged. Otherwise it changes sdtPr in place.
        /// </summary>
        private static XElement? AddShowingPlcHdrToSdtPr(XElement? sdtPr)
        {
            if (sdtPr == null)
            {
                return null;
            }

            Assert.That(sdtPr.Name == XNames.W.sdtPr, "sdtPr.Name == W.sdtPr");

            // A date control gets showingPlcHdr only if it does not already have one.
            // InsertInWmlOrder places it at the position that CT_SdtPr requires.
            if (sdtPr.Element(XNames.W.date) != null && sdtPr.Element(XNames.W.showingPlcHdr) == null)
            {
                sdtPr.InsertInWmlOrder(new XElement(XNames.W.showingPlcHdr), XNames.W.CT_SdtPr);
            }

            return sdtPr;
        }
    }
}
