using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.Redline;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Rewrites comment bodies in place on the given document; the document must be loaded with working
/// uuids so they can be stripped afterwards.
/// </summary>
internal static class CommentContentRedliner
{
    /// <summary>
    /// Converts the content of every comment of the document into tracked redline markup via the
    /// <see cref="RedlineMarkUpGenerator"/>, removes the working uuids from it and writes the comments
    /// back through <see cref="LaCommentParts.Flush"/>. Does nothing when the document has no comments part.
    /// </summary>
    public static void Redline(DocxDocument document, RedlineSettings redlineSettings)
    {
        if (document.MainDocxPart.CommentsPart is null)
        {
            return;
        }

        var comments = CommentCollection.From(document);
        var generator = new RedlineMarkUpGenerator(redlineSettings.ToCompatibilityMode());
        // Iterates over a snapshot because Replace changes the collection during the loop.
        foreach (var comment in comments.ToArray())
        {
            var redlinedContent = generator.ConvertToRedline(comment.Content);
            // Uuids are working markers and must not leak into the written comments part.
            redlinedContent.RemoveUuidsFromMarkupInElement();
            comments.Replace(comment.With(redlinedContent));
        }

        // Flush runs once after all comments are redlined, so the part is rewritten a single time.
        LaCommentParts.Flush(document, comments);
    }
}
