/*
 * Repairs comment markup so that anchors in the main part and the comments part agree, running the
 * same four passes in Preprocess and in Postprocess. First, comment markup inside alternate
 * content is pulled out, and only one reference per id is kept, placed before the block. Next,
 * anchor spans that lack a reference or a matching start or end are stripped. Then comments with
 * no w:commentReference in the main part are pruned, and last, replies whose thread root is not
 * among the durable ids are pruned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Comparers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class CleanInvalidCommentReferences : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        DoTheThing(document);
    }

    public void Postprocess(DocxDocument document)
    {
        DoTheThing(document);
    }

    private static void DoTheThing(DocxDocument document)
    {
        HoistCommentReferencesFromAlternateContent(document);
        CleanIncompleteCommentSpans(document);
        RemoveDanglingCommentReferences(document);
        RemoveOrphanedComments(document);
    }

    private static void HoistCommentReferencesFromAlternateContent(DocxDocument document)
    {
        // Equates references by their numeric w:id, so "05" and "5" count as one; each hoisted
        // reference must carry a w:id or AssertNotNull fails.
        var stableSortComparer = ProjectionEqualityComparer.Create<XElement, int>(e => e.Attribute(W.id).AssertNotNull().Value.ToInt());

        foreach (var alternateContent in document.MainDocxPart.XRoot.Descendants(MC.AlternateContent, e => e.Name != MC.AlternateContent))
        {
            var hoistedMembers = alternateContent.Descendants()
                .Where(e => e.Name.IsAnyOf(MarkupClass.CommentReferences))
                .ToList();

            // Range starts and ends are removed here too but never re-added, so only references
            // come back out. Distinct keeps the first of each id in document order, so ids 5, 5, 2
            // become 5, 2.
            hoistedMembers.Remove();

            var sortedAndDistinct = hoistedMembers
                .Where(r => r.Name == W.commentReference)
                .Distinct(stableSortComparer)
                .ToList();

            if (sortedAndDistinct.Count > 0)
            {
                alternateContent.AddBeforeSelf(sortedAndDistinct);
            }
        }
    }

    private static void RemoveOrphanedComments(DocxDocument document)
    {
        var comments = CommentCollection.From(document);
        var commentIds = comments.Select(b => b.DurableId).WhereNotNull().ToHashSet();

        // A comment survives when it has no RootId or its RootId is one of the durable ids;
        // survivors are then matched against w:id as CommentId strings.
        var threadRoots = comments
            .Where(c => c.RootId == null || c.RootId.IsAnyOf(commentIds))
            .Select(r => r.CommentId.ToString())
            .ToHashSet();

        PruneComments(document, threadRoots);
    }

    private static void RemoveDanglingCommentReferences(DocxDocument document)
    {
        // Only references in the main part are counted, so a comment referenced from nowhere else
        // in that part is pruned.
        var commentReferenceIds = document.MainDocxPart.XRoot
            .Descendants(W.commentReference)
            .Select(c => c.AttributeValue(W.id))
            .WhereNotNull()
            .ToHashSet();

        PruneComments(document, commentReferenceIds);
    }

    private static void PruneComments(DocxDocument document, HashSet<string> commentIdsToKeep)
    {
        var root = document.MainDocxPart.CommentsPart?.XRoot;

        if (root != null)
        {
            // Removal is done on a clone, which is then installed through ReplaceCommentsPart
            // instead of editing the live tree.
            var clone = root.Clone();

            // Comments lacking a w:id are never removed.
            clone.Descendants(W.comment)
                .Select(comment => new { comment, idVal = comment.AttributeValue(W.id) })
                .Where(c => c.idVal != null)
                .Where(c => !c.idVal.IsAnyOf(commentIdsToKeep))
                .Select(c => c.comment)
                .Remove();

            document.MainDocxPart.ReplaceCommentsPart(clone);
        }
    }

    private static void CleanIncompleteCommentSpans(DocxDocument document)
    {
        var commentDataById = new DefaultDictionary<CommentId, CommentAnchor>();

        // Elements are grouped by CommentId through the indexer. If one id has several elements of
        // the same kind, only the last one seen is recorded.
        foreach (var item in document.MainDocxPart.XRoot.Descendants(MarkupClass.CommentReferences))
        {
            var id = CommentId.From(item);

            switch (item.Name.LocalName)
            {
                case nameof(W.commentReference):
                    commentDataById[id].CommentReference = item;
                    break;
                case nameof(W.commentRangeStart):
                    commentDataById[id].CommentRangeStart = item;
                    break;
                case nameof(W.commentRangeEnd):
                    commentDataById[id].CommentRangeEnd = item;
                    break;
            }
        }

        // Example: a start and end with no reference are both removed, while a reference with only
        // a start loses the start and keeps the reference, which Clean never touches.
        foreach (var invalidRef in commentDataById.Values.Where(r => !r.IsValid()))
        {
            // Dont leave any dangling anchors knowing we have an invalid anchor
            invalidRef.Clean();
        }
    }
}

internal class CommentAnchor
{
    public XElement CommentRangeStart { get; set; }

    public XElement CommentRangeEnd { get; set; }

    public XElement CommentReference { get; set; }

    public void Clean()
    {
        CommentRangeStart?.Remove();
        CommentRangeEnd?.Remove();
    }
    public bool IsValid()
    {
        // Valid means a reference exists and the range markers are either both present or both
        // absent.
        return CommentReference != null && ((CommentRangeStart == null) == (CommentRangeEnd == null));
    }
}
