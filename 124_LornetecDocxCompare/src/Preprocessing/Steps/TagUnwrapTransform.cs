/*
 * Turns Word content controls (w:sdt) and smart tags into flat pairs of start and end marker
 * elements before comparison, and rebuilds them afterwards from the markers that carry
 * DR.sdtIdLeft or DR.sdtIdRight. Preprocess does two things: it wraps watermark or cover-page
 * controls that the config excludes from comparison in DR.watermark or DR.coverPage holders, then
 * flattens each remaining w:sdt with an sdtContent and each w:smartTag into start marker, content,
 * end marker, numbering both kinds from one counter. Postprocess restores the held controls first,
 * then content controls, then smart tags. A pair present on both sides becomes a plain element
 * again. A pair present on one side is rebuilt with customXml insertion or deletion ranges around
 * its boundaries, using revision ids from UniqueIdManager and the configured author. Markers still
 * present after each rebuild pass are deleted, and the content they bracketed stays in place.
 */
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
using TagTupleAttrs = (string? SdtIdLeft, string? SdtIdRight);
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    /// <summary>
    /// Replaces Content Control tags (aka structured document tags, aka SDT) with equivalent blocks of marker
    /// elements in the Lornetec namespace, which make tags explicit to Lornetec algorithms.
    /// </summary>
    internal class TagUnwrapTransform : IProcessingStep
    {
        /// <summary>
        /// Shared by SDT and smart tag flattening and never reset, so within one instance each
        /// start/end pair gets its own DR.sdtId value, counting up from 0 across all content parts.
        /// </summary>
        private int sdtIdSource;
        /// <summary>
        /// Supplies the watermark and cover-page comparison switches and the author written on
        /// tracked customXml ranges.
        /// </summary>
        private readonly DocxCompareConfig docxCompareConfig;
        /// <summary>
        /// Source of revision ids for tracked ranges; ids are drawn only when the rebuilt markup is
        /// enumerated.
        /// </summary>
        private readonly UniqueIdManager uniqueIdManager;

        public TagUnwrapTransform(PreprocessingContext context)
        {
            docxCompareConfig = context.DocxCompareConfig;
            uniqueIdManager = context.UniqueIdManager;
        }

        public void Preprocess(DocxDocument document)
        {
            // Run this earlier, as otherwise other modifications may interfere with it. For example, converting
            // w:drawing into r:drawingUnsupported may interfere with figuring out if a paragraph has a watermark
            // in it or not, due to the loss of VML sub-elements. The changes this transform performs do not risk
            // interfering with such differencers.
            foreach (var part in document.ContentParts)
            {
                // Content controls are flattened before smart tags; both draw from sdtIdSource, so
                // an SDT pair and a smart tag pair in the same part never share an id.
                WatermarkSdtToTag(part);
                SmartTagToTags(part);
            }
        }

        public void Postprocess(DocxDocument document)
        {
            foreach (var part in document.ContentParts)
            {
                // Held watermark and cover-page controls are restored first, so the later passes
                // then see the markers of nested controls inside them like any others.
                UnwrapTagsInWatermarksAndCoverPages(part);
                ConvertModifiedTagsToTagTransitions(part);
                WatermarkTagsToSdt(part);
            }
        }

        /// <summary>
        /// Reverses the holder wrapping done in WatermarkSdtToTag. The holders are copied to a list
        /// because each one is replaced inside the loop.
        /// </summary>
        private static void UnwrapTagsInWatermarksAndCoverPages(DocxPart part)
        {
            var descendants = part.XRoot.Descendants(DR.watermark, DR.coverPage).ToList();
            foreach (var watermarkOrCoverPage in descendants)
            {
                // SingleOrDefault yields null for a holder with no child elements and throws if it
                // has more than one; a holder built in Preprocess has the one sdt.
                var first = watermarkOrCoverPage.Elements().SingleOrDefault();

                // A holder whose child is not a w:sdt stays in the tree unchanged.
                if (first is null || first.Name != W.sdt)
                    continue;

                // A missing sdtContent counts as empty content, which IsEmptyBlockLevel accepts
                // because All is true on an empty list.
                var sdtContentElements = first.Element(W.sdtContent)?.Elements().ToList()
                                      ?? new List<XElement>();

                first.Remove();

                // For a block-level control whose content is only zero-weight elements or SDT
                // markers (nested controls were flattened in Preprocess), the sdt wrapper is
                // dropped and only that content is put back; otherwise the whole sdt replaces the
                // holder.
                if (IsEmptyBlockLevel(watermarkOrCoverPage, sdtContentElements))
                {
                    sdtContentElements.Remove();
                    watermarkOrCoverPage.ReplaceWith(sdtContentElements.ToArray());
                }
                else
                {
                    watermarkOrCoverPage.ReplaceWith(first);
                }
            }
        }

        private void WatermarkSdtToTag(DocxPart part)
        {
            // Walks a snapshot of every w:sdt in document order, so outer controls are handled
            // before inner ones; flattening re-inserts the same child elements, so inner sdt
            // elements stay in the tree and are processed later, including those inside a holder.
            foreach (var tag in part.XRoot.Descendants(W.sdt).ToArray())
            {
                switch (SdtUtils.GetSdtType(tag))
                {
                    // The sdt is swapped for a DR.watermark holder and then added back as its
                    // child, so the control itself stays unflattened; continue skips the
                    // flattening below.
                    case SdtType.WaterMark when !docxCompareConfig.CompareWatermarks:
                        var watermarkElement = new XElement(DR.watermark);
                        tag.ReplaceWith(watermarkElement);
                        watermarkElement.Add(tag);
                        continue;
                    case SdtType.CoverPage when !docxCompareConfig.CompareCoverPage:
                        var coverPageElement = new XElement(DR.coverPage);
                        tag.ReplaceWith(coverPageElement);
                        coverPageElement.Add(tag);
                        continue;
                }

                // Every other control, including watermark and cover-page controls when their
                // comparison is enabled, is flattened.
                TransformSdtToParagraphAndInlineTags(tag);
            }
        }

        /// <summary>
        /// Replaces a w:sdt with DR.sdtStart, its former content elements as siblings, and
        /// DR.sdtEnd; the start marker holds the control's sdtPr and sdtEndPr as children for
        /// Postprocess. For example, sdt(sdtPr, sdtContent(p, p)) becomes sdtStart(sdtId=5, sdtPr),
        /// p, p, sdtEnd(sdtId=5).
        /// </summary>
        private void TransformSdtToParagraphAndInlineTags(XElement tag)
        {
            var sdtPr = tag.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = tag.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            var children = tag.Element(XNames.W.sdtContent)?.Elements().ToList();

            // Without sdtContent there is nothing to flatten and the sdt element stays in the
            // tree.
            if (children is null)
                return;

            children.Remove();

            // Generate a unique id attribute to connect the two new elements.
            var id = new XAttribute(DR.sdtId, sdtIdSource++);
            // Both markers get the same id value; the counter advances once per control.
            var startTag = new XElement(DR.sdtStart, id, sdtPr, sdtEndPr);
            var endTag = new XElement(DR.sdtEnd, id);

            // Inserting before removing keeps the markers and content at the position the sdt
            // held.
            tag.AddAfterSelf(startTag, children.ToArray(), endTag);
            // Remove the old SDT tag.
            tag.Remove();
        }

        private void SmartTagToTags(DocxPart part)
        {
            // Use reverse order of descendants to handle nesting correctly.
            var descendants = part.XRoot.Descendants(W.smartTag).Reverse();
            // Reverse buffers the whole sequence before the first replacement, so the loop is not
            // disturbed by the tree edits.
            foreach (var tag in descendants)
                TransformSmartTagToSingleSdtTag(tag);
        }

        /// <summary>
        /// Replaces a w:smartTag with DR.smartTagStart, its child elements, and DR.smartTagEnd. The
        /// start marker takes every original attribute plus DR.sdtId and holds smartTagPr as a
        /// child; the end marker carries only the id.
        /// </summary>
        private void TransformSmartTagToSingleSdtTag(XElement tag)
        {
            var id = new XAttribute(DR.sdtId, sdtIdSource++);

            // Attributes are detached first so they can be placed on the new start element.
            var attrs = tag.Attributes().ToList();
            attrs.Remove();

            var smartTagPr = tag.Element(W.smartTagPr);
            smartTagPr?.Remove();

            var start = new XElement(DR.smartTagStart, id, attrs, smartTagPr);
            var end = new XElement(DR.smartTagEnd, id);

            // Perform the replacement.
            var children = tag.Elements().ToList();
            children.Remove();
            tag.ReplaceWith(start, children, end);
        }

        /// <summary>
        /// Rebuilds content controls from sdtStart/sdtEnd markers carrying DR.sdtIdLeft or
        /// DR.sdtIdRight. Starts and ends are paired by the (left, right) tuple, which compares by
        /// value; ToDictionary throws if two starts or two ends carry the same tuple. Markers with
        /// neither id are filtered out here and only removed at the end.
        /// </summary>
        private void ConvertModifiedTagsToTagTransitions(DocxPart part)
        {
            var starts = part.XRoot
                             .Descendants(DR.sdtStart)
                             .Select(tag => (TagId: GetAttrIdsFromSdtTag(tag), Tag: tag))
                             .Where(p => p.TagId.SdtIdLeft != null || p.TagId.SdtIdRight != null)
                             .ToDictionary(p => p.TagId, p => p.Tag);

            var ends = part.XRoot
                           .Descendants(DR.sdtEnd)
                           .Select(tag => (TagId: GetAttrIdsFromSdtTag(tag), Tag: tag))
                           .Where(p => p.TagId.SdtIdLeft != null || p.TagId.SdtIdRight != null)
                           .ToDictionary(p => p.TagId, p => p.Tag);

            // Only ids found on both a start and an end are rebuilt; a lone marker is dropped by
            // the removal at the end of this method.
            var commonTags = starts.Keys.Intersect(ends.Keys).ToHashSet();

            foreach (var tagId in commonTags)
            {
                var start = starts[tagId];
                var end = ends[tagId];

                // Skip over this tag if the tags are not within the same parent.
                if (start.Parent != end.Parent)
                    continue;

                // The filter above rules out both ids being null, so one case matches: ("3", "7")
                // is modified, (null, "7") inserted, ("3", null) deleted.
                switch (tagId.SdtIdLeft, tagId.SdtIdRight)
                {
                    // Content control present in both documents
                    case var (left, right) when left is object && right is object:
                        ContentControlTagModified(start, end);
                        break;
                    // Content control present in only one of the documents:
                    case var (left, _) when left is null:
                        ContentControlTagInserted(start, end);
                        break;
                    case var (_, right) when right is null:
                        ContentControlTagDeleted(start, end);
                        break;
                }
            }

            // Removes every marker still present (unmatched, split across parents, or refused by
            // BlocksAllowed) together with any sdtPr left inside a start, leaving the bracketed
            // content without a control.
            part.XRoot.Descendants(DR.sdtStart).Remove();
            part.XRoot.Descendants(DR.sdtEnd).Remove();
        }

        /// <summary>
        /// Rebuilds a pair with both ids as a plain w:sdt placed after the end marker, with the
        /// elements between the markers as its sdtContent.
        /// </summary>
        private static void ContentControlTagModified(XElement start, XElement end)
        {
            var sdtPr = start.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = start.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            // On refusal the markers stay and are deleted by the caller's cleanup, so the content
            // survives without a content control.
            if (BlocksAllowed(start, sdtPr, children) is false)
                return;

            children.Remove();

            var textBoxContainer = new XElement(XNames.W.sdt,
                ConvertAnyDateSdtPr(sdtPr),
                sdtEndPr,
                new XElement(XNames.W.sdtContent, children.ToArray()));

            end.AddAfterSelf(textBoxContainer);
            start.Remove();
            end.Remove();
        }

        /// <summary>
        /// Returns a MarkupRuns closure over the detached properties and content;
        /// MarkupRunsWithTrackingInfo calls it to put the tracked boundary elements first and last
        /// inside sdtContent, around the content.
        /// </summary>
        private MarkupRuns BuildCreateSdtRuns(
            XElement? sdtPr,
            XElement? sdtEndPr,
            IEnumerable<XElement> children)
        {
            return CreateSdtRuns;

            XElement CreateSdtRuns(XElement contentStart, XElement contentEnd)
            {
                return new XElement(XNames.W.sdt,
                    ConvertAnyDateSdtPr(sdtPr),
                    sdtEndPr,
                    new XElement(XNames.W.sdtContent,
                        contentStart,
                        children,
                        contentEnd));
            }
        }

        /// <summary>
        /// Handles a pair with no right id. The result is customXmlDelRangeStart(id1), then a w:sdt
        /// whose sdtContent holds customXmlDelRangeEnd(id1), the content and
        /// customXmlDelRangeStart(id2), then customXmlDelRangeEnd(id2), so only the control's
        /// opening and closing boundaries fall inside deletion ranges.
        /// </summary>
        private void ContentControlTagDeleted(XElement start, XElement end)
        {
            var sdtPr = start.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = start.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            if (BlocksAllowed(start, sdtPr, children) is false)
                return;

            children.Remove();

            var deletes =
                MarkupRunsWithTrackingInfo(
                    BuildCreateSdtRuns(sdtPr, sdtEndPr, children),
                    XNames.W.customXmlDelRangeStart,
                    XNames.W.customXmlDelRangeEnd);

            start.Remove();
            // ReplaceWith enumerates the lazy sequence here, which is when the two revision ids
            // are drawn.
            end.ReplaceWith(deletes);
        }

        /// <summary>
        /// Counterpart of ContentControlTagDeleted for a pair with no left id, framing the
        /// control's boundaries with customXmlIns ranges instead.
        /// </summary>
        private void ContentControlTagInserted(XElement start, XElement end)
        {
            var sdtPr = start.Element(XNames.W.sdtPr);
            sdtPr?.Remove();

            var sdtEndPr = start.Element(XNames.W.sdtEndPr);
            sdtEndPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            if (BlocksAllowed(start, sdtPr, children) is false)
                return;

            children.Remove();

            var inserts =
                MarkupRunsWithTrackingInfo(
                    BuildCreateSdtRuns(sdtPr, sdtEndPr, children),
                    XNames.W.customXmlInsRangeStart,
                    XNames.W.customXmlInsRangeEnd);

            start.Remove();
            end.ReplaceWith(inserts);
        }

        /// <summary>
        /// A missing attribute yields null in the tuple; the tuple is the key that pairs start and
        /// end markers.
        /// </summary>
        private static TagTupleAttrs GetAttrIdsFromSdtTag(XElement tag)
        {
            string? idLeft = tag.Attribute(DR.sdtIdLeft)?.Value;
            string? idRight = tag.Attribute(DR.sdtIdRight)?.Value;

            return (idLeft, idRight);
        }

        /// <summary>
        /// Decides whether a marker pair may become a w:sdt again. An empty block-level range is
        /// refused; a control with no sdtPr or no w:text in it is accepted; a plain-text control is
        /// accepted only if IsPlainTextContent holds for its content.
        /// </summary>
        private static bool BlocksAllowed(XElement start, IReadOnlyXElement? sdtPr, IReadOnlyList<XElement> children)
        {
            if (IsEmptyBlockLevel(start, children))
                return false;

            if (sdtPr?.Element(W.text) is null)
                return true;

            return IsPlainTextContent(children);
        }

        /// <summary>
        /// True when every element is an SDT marker or a zero-weight element (an empty list
        /// included) and SdtUtils treats the given element as block level; for example an empty
        /// list under a block-level tag gives true.
        /// </summary>
        private static bool IsEmptyBlockLevel(XElement tag, IEnumerable<XElement> children)
        {
            return children.All(e => e.Name.IsAnyOf(DR.sdtStart, DR.sdtEnd) ||
                                     e.Name.IsAnyOf(MarkupClass.ZeroWeightElements))
                   && SdtUtils.IsBlockLevel(tag);
        }

        /// <summary>
        /// Examples: one w:p with runs gives true; two w:p give false; [w:r, w:ins] gives true; a
        /// w:r containing w:fldChar gives false. Only descendants are searched for nested tags,
        /// since a child that is itself a marker already fails both shape tests.
        /// </summary>
        private static bool IsPlainTextContent(IReadOnlyList<IReadOnlyXElement> children)
        {
            // A plain text content control holds at most one paragraph,
            var singleParagraph = children.Count <= 1 && children.All(c => c.Name == W.p);

            // or only runs and revision markers,
            var onlyRuns = children.All(c => c.Name.IsAnyOf(W.r, W.del, W.ins));

            // and nothing nested that would break it.
            var noNestedTags = children.SelectMany(c => c.Descendants()).Select(d => d.Name).All(d =>
                !d.IsAnyOf(W.sdt, W.fldChar, W.hyperlink, DR.sdtStart, DR.sdtEnd));

            return (singleParagraph || onlyRuns) && noNestedTags;
        }

        /// <summary>
        /// Null passes through. A date control's sdtPr lacking showingPlcHdr gets an empty one
        /// inserted at its CT_SdtPr schema position; the same element is modified and returned.
        /// </summary>
        private static XElement? ConvertAnyDateSdtPr(XElement? element)
        {
            if (element is null)
                return null;

            Assert.That(element.Name == XNames.W.sdtPr, "sdtPr.Name == W.sdtPr");

            if (element.Element(XNames.W.date) != null && element.Element(XNames.W.showingPlcHdr) == null)
                element.InsertInWmlOrder(new XElement(XNames.W.showingPlcHdr), XNames.W.CT_SdtPr);

            return element;
        }

        /// <summary>
        /// Rebuilds smart tags from smartTagStart/smartTagEnd markers with the same pairing,
        /// skipping and final cleanup as ConvertModifiedTagsToTagTransitions, but makes no
        /// BlocksAllowed check.
        /// </summary>
        private void WatermarkTagsToSdt(DocxPart part)
        {
            var starts = part.XRoot
                             .Descendants(DR.smartTagStart)
                             .Select(tag => (TagId: GetAttrIdsFromSdtTag(tag), Tag: tag))
                             .Where(p => p.TagId.SdtIdLeft != null || p.TagId.SdtIdRight != null)
                             .ToDictionary(p => p.TagId, p => p.Tag);

            var ends = part.XRoot
                           .Descendants(DR.smartTagEnd)
                           .Select(tag => (TagId: GetAttrIdsFromSdtTag(tag), Tag: tag))
                           .Where(p => p.TagId.SdtIdLeft != null || p.TagId.SdtIdRight != null)
                           .ToDictionary(p => p.TagId, p => p.Tag);

            var commonTags = starts.Keys.Intersect(ends.Keys).ToHashSet();

            foreach (var tagId in commonTags)
            {
                var start = starts[tagId];
                var end = ends[tagId];

                // Skip over this tag if the tags are not within the same parent.
                if (start.Parent != end.Parent)
                    continue;

                switch (tagId.SdtIdLeft, tagId.SdtIdRight)
                {
                    // Smart tag present in both documents
                    case var (left, right) when left is object && right is object:
                        SmartTagModified(start, end);
                        break;
                    // Smart tag present in only one of the documents:
                    case var (left, _) when left is null:
                        SmartTagInserted(start, end);
                        break;
                    case var (_, right) when right is null:
                        SmartTagDeleted(start, end);
                        break;
                }
            }

            // Leftover smart tag markers are removed along with the attributes and smartTagPr they
            // still hold, leaving their content in place.
            part.XRoot.Descendants(DR.smartTagStart).Remove();
            part.XRoot.Descendants(DR.smartTagEnd).Remove();
        }

        /// <summary>
        /// Counterpart of BuildCreateSdtRuns: the rebuilt w:smartTag holds its attributes,
        /// smartTagPr, the first boundary element, the content and the second boundary element as
        /// direct children.
        /// </summary>
        private static MarkupRuns BuildCreateSmartTagRuns(
            IEnumerable<XAttribute> attrs,
            XElement? smartTagPr,
            IEnumerable<XElement> children)
        {
            return CreateSmartTagRuns;

            XElement CreateSmartTagRuns(XElement contentStart, XElement contentEnd)
            {
                return new XElement(XNames.W.smartTag, attrs,
                    smartTagPr,
                    contentStart, children, contentEnd);
            }
        }

        /// <summary>
        /// Every attribute except DR.sdtIdLeft and DR.sdtIdRight moves onto the rebuilt w:smartTag,
        /// which replaces the end marker and takes the elements between the markers.
        /// </summary>
        private static void SmartTagModified(XElement start, XElement end)
        {
            var attrs = start.Attributes().Where(a =>
                !a.Name.IsAnyOf(DR.sdtIdLeft, DR.sdtIdRight))
                .ToList();

            attrs.Remove();

            var smartTagPr = start.Element(XNames.W.smartTagPr);
            smartTagPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            children.Remove();

            var watermarkContainer =
                new XElement(XNames.W.smartTag, attrs, smartTagPr,
                    children.ToArray());

            start.Remove();
            end.ReplaceWith(watermarkContainer);
        }

        /// <summary>
        /// Same extraction as SmartTagModified, but the rebuilt smart tag is framed by customXmlDel
        /// ranges, the first closing and the second opening inside it.
        /// </summary>
        private void SmartTagDeleted(XElement start, XElement end)
        {
            var attrs = start.Attributes().Where(a =>
                !a.Name.IsAnyOf(DR.sdtIdLeft, DR.sdtIdRight))
                .ToList();

            attrs.Remove();

            var smartTagPr = start.Element(XNames.W.smartTagPr);
            smartTagPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            children.Remove();

            var deletes = MarkupRunsWithTrackingInfo(
                BuildCreateSmartTagRuns(attrs, smartTagPr, children),
                XNames.W.customXmlDelRangeStart,
                XNames.W.customXmlDelRangeEnd);

            start.Remove();
            end.ReplaceWith(deletes);
        }

        /// <summary>
        /// Insertion counterpart of SmartTagDeleted, using customXmlIns ranges.
        /// </summary>
        private void SmartTagInserted(XElement start, XElement end)
        {
            var attrs = start.Attributes().Where(a =>
                !a.Name.IsAnyOf(DR.sdtIdLeft, DR.sdtIdRight))
                .ToList();

            attrs.Remove();

            var smartTagPr = start.Element(XNames.W.smartTagPr);
            smartTagPr?.Remove();

            var children = start.Parent.ChildrenBetweenExclusive(start, end).ToList();

            children.Remove();

            var inserts = MarkupRunsWithTrackingInfo(
                BuildCreateSmartTagRuns(attrs, smartTagPr, children),
                XNames.W.customXmlInsRangeStart,
                XNames.W.customXmlInsRangeEnd);

            start.Remove();
            end.ReplaceWith(inserts);
        }

        /// <summary>
        /// Produces a tracked range start, the content built by <paramref name="createRuns" /> (which receives the
        /// end of the first range and the start of a second range), and the end of the second range. Each range
        /// gets a fresh revision id.
        /// </summary>
        /// <param name="createRuns">The factory that builds the content between the two ranges.</param>
        /// <param name="rangeStart">
        /// The range start element name, e.g. <c>w:customXmlInsRangeStart</c> or <c>w:customXmlDelRangeStart</c>.
        /// </param>
        /// <param name="rangeEnd">
        /// The range end element name, e.g. <c>w:customXmlInsRangeEnd</c> or <c>w:customXmlDelRangeEnd</c>.
        /// </param>
        /// <returns>The insertion/deletion markup.</returns>
        private IEnumerable<XElement> MarkupRunsWithTrackingInfo(
            MarkupRuns createRuns,
            XName rangeStart,
            XName rangeEnd)
        {
            // As an iterator, nothing here runs until the caller enumerates the result, so ids are
            // reserved at that point; enumerating it again would reserve two more.
            var id1 = uniqueIdManager.Revisions.GetNextId();
            var id2 = uniqueIdManager.Revisions.GetNextId();

            yield return new XElement(rangeStart, GetTrackChangesRangeAttributes(id1));

            // The first range closes and the second opens inside the element built by createRuns,
            // so each range covers just one boundary of the rebuilt tag.
            yield return createRuns(new XElement(rangeEnd, new XAttribute(XNames.W.id, id1)),
                new XElement(rangeStart, GetTrackChangesRangeAttributes(id2)));

            yield return new XElement(rangeEnd, new XAttribute(XNames.W.id, id2));
        }

        /// <summary>
        /// Returned as object[] so it can be passed straight as XElement content.
        /// </summary>
        private object[] GetTrackChangesRangeAttributes(RevisionId revisionId)
        {
            return new XAttribute[]
            {
                new(XNames.W.id, revisionId),
                new(XNames.W.author, docxCompareConfig.Author)
            }.ToArray<object>();
        }

        /// <summary>
        /// Builds an element whose content begins with contentStart and ends with contentEnd, the
        /// tracked range boundaries supplied by MarkupRunsWithTrackingInfo.
        /// </summary>
        private delegate XElement MarkupRuns(XElement contentStart, XElement contentEnd);
    }
}
