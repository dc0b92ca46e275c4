/*
 * Ties the comments part, the comment ids part and the extended comments part to one comment
 * collection. The constructor parses all three together with the main document. Flush writes the
 * collection back to each part.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Opc;

namespace Lornetec.Docx.Model.Comments;

public class CommentParts
{
    private readonly OpcPart myCommentIdsPart;
    private readonly OpcPart myCommentsExPart;
    private readonly OpcPart myCommentsPart;
    public CommentCollection Comments { get; }

    internal CommentParts(OpcPart commentsPart, OpcPart commentsIdsPart, OpcPart commentsExPart,
        Document mainDocumentPart)
    {
        myCommentsPart = commentsPart;
        myCommentIdsPart = commentsIdsPart;
        myCommentsExPart = commentsExPart;

        // The collection is built once here, so later edits go to Comments and not to the raw
        // parts.
        Comments = CommentPartsParser.Parse(
            ModelPartContext.FromOpc(commentsPart),
            ModelPartContext.FromOpc(commentsIdsPart),
            ModelPartContext.FromOpc(commentsExPart),
            mainDocumentPart);
    }

    /// <summary>
    /// Each part's XML is replaced wholesale from the collection, so changes reach the package only
    /// after this call.
    /// </summary>
    internal void Flush()
    {
        ModelPackage.ReplaceXml(myCommentsPart, Comments.AsCommentsPart());
        ModelPackage.ReplaceXml(myCommentIdsPart, Comments.AsCommentIdsPart());
        ModelPackage.ReplaceXml(myCommentsExPart, Comments.AsCommentsExtendedPart());
    }
}
