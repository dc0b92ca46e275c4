/*
 * Writes a comment collection into the main part's comments, comment IDs, extended and extensible
 * parts, adding a default comments part first when the document has none.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Templates;

/// <summary>
/// Stores a <see cref="CommentCollection"/> into a document's comment parts.
/// </summary>
internal static class LaCommentParts
{
    public static void Flush(DocxDocument output, CommentCollection comments)
    {
        var main = output.MainDocxPart;

        // Nothing is written when there is no comments part and the collection is empty, so no
        // part gets created.
        if (main.CommentsPart == null && !comments.Any())
            return;

        if (main.CommentsPart == null)
            main.AddDefaultCommentsPart(DefaultTemplates.DefaultCommentsPart);

        main.ReplaceCommentsPart(comments.AsCommentsPart());
        main.AddOrReplaceCommentIdsPart(comments.AsCommentIdsPart());
        main.AddOrReplaceCommentsExtendedPart(comments.AsCommentsExtendedPart());
        main.AddOrReplaceCommentsExtensiblePart(comments.AsCommentsExtensiblePart());
    }
}
