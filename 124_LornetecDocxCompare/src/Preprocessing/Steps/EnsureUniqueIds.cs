/*
 * Renumbers footnote, endnote, comment, comment-paragraph, bookmark and drawing ids, taking each
 * new id from the matching generator of the UniqueIdManager held by the preprocessing context.
 * Every reference to an old id is rewritten to its new value. Preprocess handles notes, comments,
 * comment paragraph ids and bookmarks in that order, and Postprocess handles drawing ids. Comment
 * parts are not edited in place: each step clones the current CommentsPart root, edits the clone
 * and swaps it back in with ReplaceCommentsPart, so each later step reads CommentsPart afresh.
 */
using System.Diagnostics.CodeAnalysis;

using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class EnsureUniqueIds(PreprocessingContext context)
    : IProcessingStep
{
    private readonly PreprocessingContext _context = context;

    public void Preprocess(DocxDocument document)
    {
        EnsureUniqueFootnoteIds(document, _context.UniqueIdManager);
        EnsureUniqueEndnoteIds(document, _context.UniqueIdManager);
        EnsureUniqueCommentIds(document, _context.UniqueIdManager);
        EnsureUniqueCommentParaIds(document, _context.UniqueIdManager);
        EnsureUniqueBookmarkIds(document, _context.UniqueIdManager);
    }

    public void Postprocess(DocxDocument document)
    {
        EnsureUniqueDrawingIds(document, _context.UniqueIdManager);
    }

    private static void EnsureUniqueFootnoteIds(DocxDocument document, UniqueIdManager idManager)
    {
        // Maps each footnote id to its reference in the main part. ToDictionary throws if two
        // references carry the same id.
        Dictionary<FootnoteId, XElement> footnoteReferences = document.MainDocxPart.XRoot
            .Descendants(XNames.W.footnoteReference)
            .ToDictionary(FootnoteId.From);

        foreach (XElement footnote in document.MainDocxPart.FootnotesPart.XRoot.Elements())
        {
            // Footnotes whose id cannot be read are skipped and keep their attribute.
            if (!FootnoteId.TryFrom(footnote, out FootnoteId documentId))
            {
                continue;
            }

            var type = footnote.Attribute(XNames.W.type)?.Value;
            // Only normal notes (w:type missing or "normal") are renumbered; other types, such as
            // separator notes, keep their ids.
            if (type is null or "normal")
            {
                FootnoteId uniqueId = idManager.Footnotes.GetNextId();
                footnote.Attribute(XNames.W.id).AssertNotNull().SetValue(uniqueId.ToString());

                // The lookup uses the original id read before the rewrite. Only references in the
                // main part are updated, and a footnote with no reference is still renumbered.
                if (footnoteReferences.TryGetValue(documentId, out XElement footnoteReference))
                {
                    footnoteReference.Attribute(XNames.W.id).AssertNotNull().SetValue(uniqueId.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the footnote step for endnotes and endnoteReference elements.
    /// </summary>
    private static void EnsureUniqueEndnoteIds(DocxDocument document, UniqueIdManager idManager)
    {
        Dictionary<EndnoteId, XElement> endnoteReferences = document.MainDocxPart.XRoot
            .Descendants(XNames.W.endnoteReference)
            .ToDictionary(EndnoteId.From);

        foreach (XElement endnote in document.MainDocxPart.EndnotesPart.XRoot.AssertNotNull().Elements())
        {
            if (!EndnoteId.TryFrom(endnote, out EndnoteId documentId))
            {
                continue;
            }

            var type = endnote.Attribute(XNames.W.type)?.Value;
            if (type is null or "normal")
            {
                EndnoteId uniqueId = idManager.Endnotes.GetNextId();
                endnote.Attribute(XNames.W.id).AssertNotNull().SetValue(uniqueId.ToString());

                if (endnoteReferences.TryGetValue(documentId, out XElement endnoteReference))
                {
                    endnoteReference.Attribute(XNames.W.id).AssertNotNull().SetValue(uniqueId.ToString());
                }
            }
        }
    }

    private static void EnsureUniqueCommentIds(DocxDocument document, UniqueIdManager idManager)
    {
        var comments = document.MainDocxPart.CommentsPart;
        if (comments is null)
        {
            return;
        }

        // Old comment id to new comment id, filled while renumbering so that references can be
        // rewritten after the part is replaced. Add throws if two comments share an id.
        Dictionary<CommentId, CommentId> idMappings = [];

        var commentsXRoot = comments.XRoot.AssertNotNull().Clone();
        foreach (var comment in commentsXRoot.Elements(XNames.W.comment))
        {
            var originalId = CommentId.From(comment);
            var newId = idManager.Comments.GetNextId();
            idMappings.Add(originalId, newId);

            comment.Attribute(XNames.W.id).AssertNotNull().SetValue(newId);
        }

        document.MainDocxPart.ReplaceCommentsPart(commentsXRoot);

        // ToArray fixes the list first, so removing a reference inside the loop does not disturb
        // the enumeration.
        foreach (var commentReference in document.MainDocxPart.XRoot.Descendants(MarkupClass.CommentReferences).ToArray())
        {
            var oldId = CommentId.From(commentReference);
            if (!idMappings.TryGetValue(oldId, out var newId))
            {
                // Kludge: Comment was deleted in document.
                commentReference.Remove();
                continue;
            }

            commentReference.Attribute(XNames.W.id).AssertNotNull().SetValue(newId);
        }
    }

    private static void EnsureUniqueCommentParaIds(DocxDocument document, UniqueIdManager idManager)
    {
        var commentParts = document.MainDocxPart.CommentsPart?.XRoot?.Clone();
        if (commentParts is null)
        {
            return;
        }
        var commentIds = document.MainDocxPart.CommentIdsPart?.XRoot?.Clone();
        var commentExtendedPart = document.MainDocxPart.CommentsExtendedPart?.XRoot?.Clone();

        // Only the last w:p of each comment is renumbered. Comments whose last paragraph yields no
        // w14:paraId are dropped by the Where.
        var paras = commentParts.Descendants(XNames.W.comment)
            .Select(static comment => comment.Descendants(XNames.W.p).LastOrDefault())
            .Select(static para => (para, paraId: ParaId.FromW14(para)!))
            .Where((p) => p.paraId is not null)
            .ToList();

        // RegisterAll returns the new ids and an old-to-new lookup. Zip pairs them by position, so
        // the new ids must follow the input order.
        var (regexMatchedParaIds, paraIdLookup) = idManager.ParaIds.RegisterAll([.. paras.Select(static p => p.paraId)]);

        foreach (var ((para, _), paraId) in EnumerableExtensions.Zip(paras, regexMatchedParaIds))
        {
            para.GetOrCreateAttribute(XNames.W14.paraId).attribute.SetValue(paraId);
        }

        // The commentsIds and commentsExtended parts are rewritten through the same lookup.
        // ReplaceParaId leaves any id not in the lookup unchanged.
        if (commentIds is not null)
        {
            foreach (var comment in commentIds.Elements(XNames.W16cid.commentId))
            {
                ReplaceParaId(comment, XNames.W16cid.paraId, ParaId.FromW16Cid(comment), paraIdLookup);
            }
        }
        if (commentExtendedPart is not null)
        {
            foreach (var comment in commentExtendedPart.Elements(XNames.W15.commentEx))
            {
                ReplaceParaId(comment, XNames.W15.paraId, ParaId.FromW15(comment), paraIdLookup);
                ReplaceParaId(comment, XNames.W15.paraIdParent, ParaId.FromW15Parent(comment), paraIdLookup);
            }
        }

        // All clones are written back only after every edit. The optional parts are written only
        // if they existed.
        document.MainDocxPart.ReplaceCommentsPart(commentParts);
        if (commentIds is not null)
        {
            document.MainDocxPart.AddOrReplaceCommentIdsPart(commentIds);
        }
        if (commentExtendedPart is not null)
        {
            document.MainDocxPart.AddOrReplaceCommentsExtendedPart(commentExtendedPart);
        }

        static void ReplaceParaId(XElement element, XName attribute, ParaId? paraId, IReadOnlyDictionary<ParaId, ParaId> paraIdLookup)
        {
            if (paraId is not null && paraIdLookup.TryGetValue(paraId, out ParaId? newParaId))
            {
                element.GetOrCreateAttribute(attribute).attribute.SetValue(newParaId);
            }
        }
    }

    private static void EnsureUniqueBookmarkIds(DocxDocument document, UniqueIdManager idManager)
    {
        // Each original bookmark id maps to a stack of new ids, shared across all content parts
        // and then the comments part. Starts push and ends pop, so repeated ids pair last-in
        // first-out. For example, starts 0, 0 get 10, 11, and the following ends 0, 0 get 11, then
        // 10.
        DefaultDictionary<BookmarkId, Stack<BookmarkId>> bookmarkIdDict = [];
        foreach (DocxPart part in document.ContentParts)
        {
            UpdateBookmarksInPart(idManager, part.XRoot, bookmarkIdDict);
        }

        // Without a comments part there is nothing more to do; otherwise its clone is processed
        // with the same stacks, so an end there can close a start left open in a content part.
        if (document.MainDocxPart.CommentsPart?.XRoot.Clone() is not XElement commentsXRoot) return;

        UpdateBookmarksInPart(idManager, commentsXRoot, bookmarkIdDict);
        document.MainDocxPart.ReplaceCommentsPart(commentsXRoot);
    }

    private static void UpdateBookmarksInPart(UniqueIdManager manager, XElement part, DefaultDictionary<BookmarkId, Stack<BookmarkId>> bookmarkIdDict)
    {
        // Descendants yields elements in document order, so a start is seen before the ends that
        // follow it.
        foreach (var element in part.Descendants(XNames.W.bookmarkStart, XNames.W.bookmarkEnd))
        {
            if (element.Name == XNames.W.bookmarkStart)
            {
                var originalId = BookmarkId.From(element);
                var newId = manager.Bookmarks.GetNextId();
                bookmarkIdDict[originalId].Push(newId);
                element.Attribute(XNames.W.id).AssertNotNull().SetValue(newId);
            }
            else
            {
                Assert.That(element.Name == XNames.W.bookmarkEnd);
                // An end with no id, or with no stack for its id, gets a fresh id from the else
                // branch. An end whose stack is already empty also gets a fresh id.
                if (BookmarkId.TryFrom(element, out var oldId) && bookmarkIdDict.TryGetValue(oldId, out var stack) && stack.TryPop(out var newId))
                {
                    element.Attribute(XNames.W.id).AssertNotNull().SetValue(newId);
                }
                else
                {
                    // We should always be able to match a start and end, but if not we just need unique ids
                    element.GetOrCreateAttribute(XNames.W.id).attribute.SetValue(manager.Bookmarks.GetNextId());
                }
            }
        }
    }

    /// <summary>
    /// Runs in Postprocess, per content part, through the XElement extension of the same name.
    /// </summary>
    private static void EnsureUniqueDrawingIds(DocxDocument document, UniqueIdManager manager)
    {
        foreach (DocxPart part in document.ContentParts)
        {
            part.XRoot.AssertNotNull().EnsureUniqueDrawingIds(manager);
        }
    }
}
