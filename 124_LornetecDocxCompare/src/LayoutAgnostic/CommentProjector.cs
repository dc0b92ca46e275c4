/*
 * Carries comments from the right (content) document into the output, using the paragraph groups
 * of a finished alignment. Project first sorts each content comment by its paragraphs. A comment
 * with any paragraph in a group that has left units is consumed and tied to the structure comment
 * found in that group, while its unpaired paragraphs are kept as stranded. ReanchorMatchedPartners
 * appends those stranded paragraphs to the tied structure comment. ImportRelocated adds each
 * comment with no paired paragraph as a new comment with fresh ids and a new reference run, and
 * ImportVerbatim imports every content comment that way, untracked.
 */
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal sealed class CommentProjector
{
    public static void Project(
        DocxDocument output,
        DocxDocument content,
        ComparedParagraphSequence sequence,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper)
    {
        // Content comment elements with at least one paragraph paired to left units. The set is
        // read only after all groups are walked, so a paragraph stranded in an early group still
        // counts as matched when a later group pairs another paragraph of the same comment.
        var consumed = new HashSet<IReadOnlyXElement>();
        var filteredElements = new List<IReadOnlyXElement>();
        // Maps a consumed content comment to its structure comment; TryAdd keeps the one from the
        // first paired group.
        var matchedTransfer = new Dictionary<IReadOnlyXElement, XElement>();
        // Unpaired paragraphs of each content comment, in group order, to be appended to its
        // structure partner if it has one.
        var strandedContent = new Dictionary<IReadOnlyXElement, List<XElement>>();

        foreach (var group in sequence.Groups)
        {
            foreach (var contentComment in group.Right.Where(unit => unit.Kind == OutOfLineKind.Comment))
            {
                var commentEl = GetSourceElement(contentComment);
                if (commentEl is null)
                {
                    continue;
                }

                if (group.Left.Count > 0)
                {
                    consumed.Add(commentEl);
                    // A paired group with no left paragraph inside a w:comment still consumes the
                    // comment without giving it a target, so that comment is neither extended nor
                    // relocated.
                    if (FindStructureComment(group) is { } transferred)
                    {
                        matchedTransfer.TryAdd(commentEl, transferred);
                    }
                }
                else
                {
                    // Example: a comment has paragraphs P1 and P2, and only P1's group has left
                    // units. P1 marks the comment consumed and P2 lands here as stranded, so the
                    // structure partner is extended and the comment is not relocated.
                    filteredElements.Add(commentEl);
                    if (contentComment.SourceParagraph is { } anchorElement)
                    {
                        if (!strandedContent.TryGetValue(commentEl, out var recovered))
                        {
                            strandedContent[commentEl] = recovered = [];
                        }

                        recovered.Add(anchorElement);
                    }
                }
            }
        }

        // Style references in cloned content are rewritten through this map by both WithMark and
        // ImportRelocated.
        var styleMap = ContentStyleMap.Between(content, output);
        ReanchorMatchedPartners(consumed, matchedTransfer, strandedContent, orientation.ContentKind.Mark, configHelper, styleMap);

        // Distinct collapses the repeated entries of multi-paragraph comments, and the consumed
        // filter drops comments that are being extended instead.
        var relocated = filteredElements.Distinct().Where(commentEl => !consumed.Contains(commentEl)).ToList();
        ImportRelocated(output, content, sequence, relocated, orientation.ContentKind.Mark, configHelper, styleMap);
    }

    /// <summary>
    /// Appends the stranded content paragraphs of each matched content comment to its structure
    /// partner, moving the partner's <c>w14:paraId</c> from its former last paragraph onto the new
    /// last paragraph.
    /// </summary>
    private static void ReanchorMatchedPartners(
        HashSet<IReadOnlyXElement> consumed,
        IReadOnlyDictionary<IReadOnlyXElement, XElement> targetForCommentElement,
        IReadOnlyDictionary<IReadOnlyXElement, List<XElement>> recoveredByContentCommentElement,
        XName? mark,
        DocxCompareConfigHelper configHelper,
        ContentStyleMap styleMap)
    {
        foreach (var kvp in recoveredByContentCommentElement)
        {
            var content = kvp.Key;
            var recovered = kvp.Value;

            if (!consumed.Contains(content)
                || !targetForCommentElement.TryGetValue(content, out var target))
            {
                continue;
            }

            // The paraId is read from the last paragraph before anything is appended, since that
            // is where it sits, as StampParaId also writes it.
            var lastAnchor = target.Elements(XNames.W.p).LastOrDefault();
            var paraId = lastAnchor is null ? null : ParaId.FromW14(lastAnchor);

            foreach (var element in recovered)
            {
                target.Add(WithMark(element, mark, configHelper, styleMap));
            }

            var contentCommentParagraph = target.Elements(XNames.W.p).LastOrDefault();
            if (contentCommentParagraph is null)
            {
                continue;
            }

            // When nothing appended was a w:p, the last paragraph is unchanged and the paraId
            // stays put. A target that had no paragraph yields a null paraId, which SetParaId
            // turns into removing the attribute.
            if (!ReferenceEquals(contentCommentParagraph, lastAnchor))
            {
                if (lastAnchor is not null)
                {
                    RemoveParaId(lastAnchor);
                }

                SetParaId(contentCommentParagraph, paraId);
            }
        }
    }

    /// <summary>
    /// Returns the nearest w:comment ancestor of the first left unit that sits inside a comment;
    /// body paragraphs have no such ancestor and are passed over.
    /// </summary>
    private static XElement? FindStructureComment(ParagraphGroup group)
    {
        foreach (var unit in group.Left)
        {
            var structureComment = unit.SourceParagraph?.Ancestors()
                .FirstOrDefault(static ancestor => ancestor.Name == XNames.W.comment);
            if (structureComment is not null)
            {
                return structureComment;
            }
        }

        return null;
    }

    /// <summary>
    /// When a mark is given, wraps every child except w:pPr in one revision element. Example: pPr,
    /// r1, r2 becomes pPr, mark(r1, r2); a paragraph holding only pPr is returned unwrapped.
    /// </summary>
    private static XElement WithMark(XElement element, XName? mark, DocxCompareConfigHelper configHelper, ContentStyleMap styleMap)
    {
        var clone = element.Clone();
        clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
        styleMap.Rewrite(clone);

        if (mark is null)
        {
            return clone;
        }

        var runs = clone.Elements().Where(element => element.Name != XNames.W.pPr).ToArray();
        if (runs.Length == 0)
        {
            return clone;
        }

        runs.Remove();
        clone.Add(new XElement(mark, configHelper.GetRevisionAttributes(), runs.Cast<object>().ToArray()));
        return clone;
    }

    /// <summary>
    /// A null paraId clears the attribute instead of writing a value.
    /// </summary>
    private static void SetParaId(XElement paragraph, ParaId? paraId)
    {
        if (paraId is null)
        {
            RemoveParaId(paragraph);
            return;
        }

        paragraph.GetOrCreateAttribute(XNames.W14.paraId).Item1.SetValue(paraId);
    }

    private static void RemoveParaId(XElement paragraph)
    {
        paragraph.Attributes(XNames.W14.paraId).ToArray().Remove();
    }

    /// <summary>
    /// Imports every comment of the content document into the output with fresh ids and
    /// untracked references.
    /// </summary>
    public static void ImportVerbatim(
        DocxDocument output,
        DocxDocument content,
        ComparedParagraphSequence sequence,
        DocxCompareConfigHelper configHelper)
    {
        // Every comment, paired or not, is imported with no mark, so the references are plain runs
        // and nothing is re-anchored.
        var relocated = content.MainDocxPart.CommentsDict.Values.ToList();
        ImportRelocated(output, content, sequence, relocated, mark: null, configHelper, ContentStyleMap.Between(content, output));
    }

    /// <summary>
    /// Adds the given content comments to the output's comments with fresh ids, paraIds and durable ids,
    /// and appends a reference run (tracked with <paramref name="mark"/> when given) to the structure
    /// paragraph paired with the content paragraph that held the original reference, or else to the
    /// last body paragraph.
    /// </summary>
    private static void ImportRelocated(
        DocxDocument output,
        DocxDocument content,
        ComparedParagraphSequence sequence,
        IReadOnlyList<IReadOnlyXElement> relocated,
        XName? mark,
        DocxCompareConfigHelper configHelper,
        ContentStyleMap styleMap)
    {
        if (relocated.Count == 0)
        {
            return;
        }

        // Without a w:body there is no paragraph to hold a reference, so no comment is imported
        // either.
        var body = output.MainDocxPart.XRoot.Element(XNames.W.body);
        if (body is null)
        {
            return;
        }

        var comments = CommentCollection.From(output);
        // The content document's comments supply author, initials, date, status and durable ids,
        // matched by each element's original w:id.
        var incomingComments = CommentCollection.From(content);

        var maxId = MaxNumericId(comments);
        // Registers the paraIds already used by output comments before new ones are drawn.
        var paraIdManager = MakeParaIdManager(comments);
        // Built before the loop so a reply can find the new durable id of a parent listed after
        // it.
        var relocatedDurableIds = DurableIdMap(relocated, incomingComments);
        var groupByContentParagraph = ContentParagraphToGroup(sequence);

        foreach (var comment in relocated)
        {
            var authorAssignedId = comment.Attribute(XNames.W.id)?.Value;
            var newId = (maxId++).ToString(System.Globalization.CultureInfo.InvariantCulture);
            var clone = comment.Clone();
            clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
            styleMap.Rewrite(clone);
            // The clone gets the new id so that content and reference agree; the old id stays in
            // authorAssignedId for lookups.
            clone.SetAttributeValue(XNames.W.id, newId);

            var incomingComment = authorAssignedId is not null
                                  && incomingComments.TryFind(CommentId.From(authorAssignedId), out var matched)
                ? matched
                : null;
            var paraId = paraIdManager.GetNextId();
            StampParaId(clone, paraId);

            var resolvedDurableId = incomingComment?.DurableId;
            // A durable id found in the map reuses the value drawn in DurableIdMap, which keeps it
            // consistent with replies that point at this comment; otherwise a random one is drawn.
            var durableId = resolvedDurableId is not null
                            && relocatedDurableIds.TryGetValue(resolvedDurableId, out var mappedDurableId)
                ? mappedDurableId
                : DurableId.Random();

            var parentDurableId = incomingComment?.RootId;
            // A reply keeps its thread only when its parent is relocated in the same call;
            // otherwise rootId is null.
            var mappedParentDurableId = parentDurableId is not null
                                        && relocatedDurableIds.TryGetValue(parentDurableId, out var matchedRootId)
                ? matchedRootId
                : null;

            comments.Add(Comment.CreateModernComment(
                commentId: CommentId.From(newId),
                paraId: paraId,
                durableId: durableId,
                rootId: mappedParentDurableId,
                status: incomingComment?.Status ?? Comment.ThreadStatus.Open,
                dateUtc: incomingComment?.DateUtc,
                author: incomingComment?.Author,
                initials: incomingComment?.Initials,
                content: clone));

            var referenceRun = new XElement(XNames.W.r, new XElement(XNames.W.commentReference, new XAttribute(XNames.W.id, newId)));
            var tracked = mark is null
                ? referenceRun
                : new XElement(mark, configHelper.GetRevisionAttributes(), referenceRun);
            // Prefers the structure paragraph paired with the content paragraph that held the
            // original reference, and falls back to the last w:p anywhere in the body, including
            // inside tables.
            var consumer = FindContentParagraphConsumingComment(authorAssignedId, groupByContentParagraph)
                           ?? body.Descendants(XNames.W.p).LastOrDefault();
            // With no paragraph at all, the comment stays in the collection but gets no reference.
            if (consumer is null)
            {
                continue;
            }

            consumer.Add(tracked);
        }

        // All added comments are written in one flush after the loop.
        LaCommentParts.Flush(output, comments);
    }

    private static RelationshipIdManager<ParaId> MakeParaIdManager(CommentCollection comments)
    {
        var manager = new RelationshipIdManager<ParaId>(ParaId.From, "", StringIdFormat.Hexadecimal);
        foreach (var comment in comments)
        {
            var paraId = comment.ParaId;
            // Comments without a paraId are skipped, and Contains avoids adding one value twice
            // when two comments share it.
            if (paraId is null || manager.Contains(paraId))
            {
                continue;
            }

            manager.Add(paraId);
        }

        return manager;
    }

    /// <summary>
    /// Gives each relocated comment that resolves in the content collection a fresh random durable
    /// id keyed by its old one; the first occurrence of a durable id wins.
    /// </summary>
    private static Dictionary<DurableId, DurableId> DurableIdMap(IReadOnlyList<IReadOnlyXElement> relocated, CommentCollection incomingComments)
    {
        var map = new Dictionary<DurableId, DurableId>();
        foreach (var comment in relocated)
        {
            var authorAssignedId = comment.Attribute(XNames.W.id)?.Value;
            if (authorAssignedId is null || !incomingComments.TryFind(CommentId.From(authorAssignedId), out var match))
            {
                continue;
            }

            var oldDurableId = match.DurableId;
            if (oldDurableId is null || map.ContainsKey(oldDurableId))
            {
                continue;
            }

            map[oldDurableId] = DurableId.Random();
        }

        return map;
    }

    private static void StampParaId(XElement comment, ParaId paraId)
    {
        // Only the last top-level w:p receives the paraId, and a comment with no paragraph gets
        // none.
        var lastParagraph = comment.Elements(XNames.W.p).LastOrDefault();
        if (lastParagraph is null)
        {
            return;
        }

        lastParagraph.GetOrCreateAttribute(XNames.W14.paraId).Item1.SetValue(paraId);
    }

    /// <summary>
    /// Missing or non-numeric ids count as 0 and an empty collection gives 0, so the result is at
    /// least 1. Example: ids 3, 7 and x give 8.
    /// </summary>
    private static int MaxNumericId(CommentCollection comments)
    {
        return comments
                   .Select(static comment =>
                       int.TryParse(comment.Content.Attribute(XNames.W.id)?.Value, System.Globalization.NumberStyles.Integer,
                           System.Globalization.CultureInfo.InvariantCulture, out var id)
                           ? id
                           : 0)
                   .DefaultIfEmpty(0)
                   .Max()
               + 1;
    }

    /// <summary>
    /// Returns the nearest w:comment ancestor of the unit's paragraph, or null when the unit has no
    /// source paragraph or lies outside any comment.
    /// </summary>
    private static IReadOnlyXElement? GetSourceElement(ParagraphUnit unit)
    {
        var paragraph = unit.SourceParagraph;
        if (paragraph is null)
        {
            return null;
        }

        return paragraph.Ancestors().FirstOrDefault(static ancestor => ancestor.Name == XNames.W.comment);
    }

    /// <summary>
    /// Maps each right-document paragraph that is not part of a comment to its group.
    /// </summary>
    private static IReadOnlyDictionary<XElement, ParagraphGroup> ContentParagraphToGroup(ComparedParagraphSequence sequence)
    {
        // Comment units are left out, so only body paragraphs can be found as reference holders;
        // TryAdd keeps a paragraph's first group.
        var groups = new Dictionary<XElement, ParagraphGroup>();
        foreach (var group in sequence.Groups)
        {
            foreach (var unit in group.Right)
            {
                if (unit.Kind == OutOfLineKind.Comment || unit.SourceParagraph is not { } p)
                {
                    continue;
                }

                groups.TryAdd(p, group);
            }
        }

        return groups;
    }

    /// <summary>
    /// Returns the first in-line structure paragraph of the group whose content paragraph holds the
    /// reference to the given comment id.
    /// </summary>
    private static XElement? FindContentParagraphConsumingComment(
        string? authorAssignedId, IReadOnlyDictionary<XElement, ParagraphGroup> groupByContentParagraph)
    {
        if (authorAssignedId is null)
        {
            return null;
        }

        // A paragraph holding the reference whose group has no in-line left paragraph does not end
        // the search.
        foreach (var (paragraph, group) in groupByContentParagraph)
        {
            var referenceIsInThisParagraph = paragraph.Descendants(XNames.W.commentReference)
                .Any(reference => reference.Attribute(XNames.W.id)?.Value == authorAssignedId);
            if (referenceIsInThisParagraph
                && group.Left.FirstOrDefault(unit => !unit.IsOutOfLine && unit.SourceParagraph is not null)?.SourceParagraph is { } structureParagraph)
            {
                return structureParagraph;
            }
        }

        return null;
    }
}
