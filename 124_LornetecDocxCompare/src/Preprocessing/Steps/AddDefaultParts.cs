/*
 * Before comparison, makes sure the main document part has footnotes, endnotes and comments parts,
 * adding each missing one from its default template. Parts that already exist are left untouched,
 * and postprocessing does nothing.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Templates;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class AddDefaultParts : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        MainDocxPart mainDocxPart = document.MainDocxPart;

        if (mainDocxPart.FootnotesPart == null)
        {
            mainDocxPart.AddFootnotesPart(DefaultTemplates.DefaultFootnotesPart);
        }

        if (mainDocxPart.EndnotesPart == null)
        {
            mainDocxPart.AddEndnotesPart(DefaultTemplates.DefaultEndnotesPart);
        }

        if (mainDocxPart.CommentsPart == null)
        {
            mainDocxPart.AddDefaultCommentsPart(DefaultTemplates.DefaultCommentsPart);
        }
    }

    public void Postprocess(DocxDocument document)
    {
        // Nothing to do
    }
}
