/*
 * Turns comments into ordinary body text by copying each comment's paragraphs into the main part
 * right after the paragraph that references it, headed by "Comment [initials]: ". InlineComments
 * maps comment ids to comment elements, inserts the copies, and only then strips all comment
 * markup. It then empties the comments part and deletes the extended, ids and extensible comment
 * parts. Removal must come last because insertion reads the comments part.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal static class CommentInliner
{
    private const string COMMENT_HEADING_PREFIX = "Comment [";
    private const string COMMENT_HEADING_MIDDLE = "]: ";
    public static void InlineComments(DocxDocument document)
    {
        var commentsById = BuildCommentsById(document);

        InsertCommentAnnotations(document, commentsById);

        RemoveCommenting(document);
    }

    private static Dictionary<string, XElement> BuildCommentsById(DocxDocument document)
    {
        var root = document.MainDocxPart.CommentsPart?.XRoot;
        var result = new Dictionary<string, XElement>();

        if (root == null)
        {
            return result;
        }

        foreach (var comment in root.Descendants(W.comment))
        {
            if (comment is not XElement eComment)
            {
                continue;
            }

            // Comments with a blank id are skipped; when two share an id, the later one wins.
            var idText = comment.Attribute(W.id)?.Value;
            if (string.IsNullOrWhiteSpace(idText))
            {
                continue;
            }

            result[idText] = eComment;
        }

        return result;
    }

    private static void InsertCommentAnnotations(
        DocxDocument document,
        Dictionary<string, XElement> commentsById)
    {
        // The paragraph list is taken before any insertion, so copied comment paragraphs are not
        // themselves scanned for references.
        var paragraphs = document.MainDocxPart.XRoot.Descendants(W.p).ToArray();
        foreach (var paragraph in paragraphs)
        {
            var commentRefs = paragraph.Descendants(W.commentReference).ToList();
            if (!commentRefs.Any())
            {
                continue;
            }

            // When inserting actual content as we iterated we need to account for the paragraphs that were just added 
            var lastAnchor = paragraph;

            // Several comments in one paragraph keep reference order. With references to comments
            // 1 and 2, where comment 1 has two paragraphs, the result is P, C1a, C1b, C2a.
            foreach (var commentRef in commentRefs)
            {
                var idText = commentRef.Attribute(W.id)?.Value;

                // A reference whose id has no matching comment inserts nothing, but
                // RemoveCommenting still removes it afterwards.
                if (!string.IsNullOrWhiteSpace(idText)
                    && commentsById.TryGetValue(idText, out var comment))
                {
                    var initials = comment.Attribute(W.initials)?.Value;

                    // Paragraphs are copied with new XElement, so the originals stay in the
                    // comments part while insertion runs.
                    var commentParagraphs = comment.Elements(W.p)
                        .Select(c => new XElement(c))
                        .ToList();

                    // A comment without paragraphs still gets one to carry its heading
                    if (!commentParagraphs.Any())
                    {
                        commentParagraphs.Add(new XElement(W.p));
                    }

                    AddCommentHeader(commentParagraphs[0], initials);

                    lastAnchor.AddAfterSelf([.. commentParagraphs.Cast<object>()]);
                    lastAnchor = commentParagraphs.Last();
                }
            }
        }
    }

    private static void RemoveCommenting(DocxDocument document)
    {
        // Now comments are part of document body we can remove references and replace comments part with empty comments part
        document.MainDocxPart.XRoot.Descendants(MarkupClass.CommentReferences).ToArray().Remove();


        // The comments part is kept but emptied to a bare w:comments root, while the other three
        // comment parts are deleted when present.
        if (document.MainDocxPart.CommentsPart != null)
        {
            document.MainDocxPart.ReplaceCommentsPart(new XElement(W.comments));
        }

        if (document.MainDocxPart.CommentsExtendedPart is DocxPart commentsExtendedPart)
        {
            document.MainDocxPart.DeleteRelatedPart(commentsExtendedPart);
        }

        if (document.MainDocxPart.CommentIdsPart is DocxPart commentsIDsPart)
        {
            document.MainDocxPart.DeleteRelatedPart(commentsIDsPart);
        }

        if (document.MainDocxPart.CommentsExtensiblePart is DocxPart commentsExtensiblePart)
        {
            document.MainDocxPart.DeleteRelatedPart(commentsExtensiblePart);
        }
    }

    private static void AddCommentHeader(XElement paragraph, string? initials)
    {
        // Null initials give "Comment []: ". The preserve-whitespace attribute keeps the trailing
        // space.
        var headingText = COMMENT_HEADING_PREFIX + initials + COMMENT_HEADING_MIDDLE;

        var headingRun = new XElement(W.r,
            new XElement(W.t,
                [Lornetec.Docx.Schema.XNames.XML.PreserveWhitespaceAttr(), headingText]));

        // WordprocessingML requires w:pPr to be a paragraph's first child, so the heading run
        // cannot precede it.
        var paraProps = paragraph.Element(W.pPr);
        // The heading goes after the paragraph properties when present, otherwise first
        if (paraProps != null)
        {
            paraProps.AddAfterSelf(headingRun);
        }
        else
        {
            paragraph.AddFirst(headingRun);
        }
    }
}
