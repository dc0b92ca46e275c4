using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Hyperlinks;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Remove hyperlinks that don't have a d:relid or d:anchor attribute.
/// </summary>
internal class RemoveEmptyHyperlinks : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        foreach (var part in document.ContentParts)
        {
            RemoveHyperlinks(part);
        }

        // Comments wouldn't strictly be part of the main document flow, but comments
        // in docx do have links in it even if they are part of word/comments.xml and not
        // of the word/document.xml.
        var commentsPart = document.MainDocxPart.CommentsPart;
        if (commentsPart != null)
        {
            // The comments part is handled here because it is not among the content parts looped
            // over above.
            RemoveHyperlinks((DocxPart)commentsPart);
        }
    }

    private static void RemoveHyperlinks(DocxPart part)
    {
        var body = part.XRoot;
        if (body == null)
        {
            return;
        }
        // A link is removed only when it has neither a relationship nor an anchor; one of them is
        // enough to keep it.
        body.Descendants(W.hyperlink)
            .Where(l => HyperlinkUtils.GetRelationship(l, part) is null && HyperlinkUtils.GetAnchor(l) is null)
            .Remove();
    }

    public void Postprocess(DocxDocument document) { }
}
