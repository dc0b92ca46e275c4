/*
 * Holds a comment's body: both clone methods return CommentContent, and serialization flattens
 * each child element's XML into one sequence using the given part context.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Comments;

public class CommentContent : DocxContentContainer
{
    public CommentContent() { }

    public CommentContent(IEnumerable<DocxContent> content)
        : base(content) { }

    public override DocxContent Clone() => new CommentContent(Elements().Cast<DocxContent>());

    public override DocxContentContainer CloneWithoutChildren() => new CommentContent();

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        => Elements().SelectMany(e => e.ToXElement(part));
}
