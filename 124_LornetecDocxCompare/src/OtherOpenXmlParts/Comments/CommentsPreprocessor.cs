/*
 * Renumbers every comment in a document with ids from the shared UniqueIdManager so that ids do
 * not collide with those of other documents. The comments part is cloned, renumbered and written
 * back as a new part, recording an old-to-new id map. Comment references in the main part are then
 * rewritten through that map, and references with no matching comment are removed.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Comments;

internal static class CommentsPreprocessor
{
    public static void EnsureUniqueCommentIds(DocxDocument document, UniqueIdManager idManager)
    {
        var commentsPart = document.MainDocxPart.CommentsPart;

        // Without a comments part nothing is changed, references included.
        if (commentsPart is null)
        {
            return;
        }

        // Dictionary.Add throws if the comments part holds two comments with the same id.
        var oldToNewCommentIdMap = new Dictionary<CommentId, CommentId>();

        // Work is done on a clone, which then replaces the part as a whole.
        var commentsPartElement = commentsPart.XRoot.AssertNotNull().Clone();

        foreach (var comment in commentsPartElement.Elements(XNames.W.comment))
        {
            var oldId = CommentId.From(comment);
            var newId = idManager.Comments.GetNextId();
            oldToNewCommentIdMap.Add(oldId, newId);

            comment
                .Attribute(XNames.W.id)
                .AssertNotNull()
                .SetValue(newId);
        }

        document.MainDocxPart.ReplaceCommentsPart(commentsPartElement);

        // ToArray lets references be removed during the loop.
        foreach (var commentReferenceElement in
                 document.MainDocxPart
                     .XRoot
                     .Descendants(MarkupClass.CommentReferences)
                     .ToArray())
        {
            var oldId = CommentId.From(commentReferenceElement);
            if (!oldToNewCommentIdMap.TryGetValue(oldId, out var newId))
            {
                // Within Google Docs, some text appears struck out, and have comments referenced within them,
                // despite the comment itself never appearing in the main Comments part.
                // Ensure we simply remove such comment refs.
                commentReferenceElement.Remove();
                continue;
            }

            commentReferenceElement
                .Attribute(XNames.W.id)
                .AssertNotNull()
                .SetValue(newId);
        }
    }
}
