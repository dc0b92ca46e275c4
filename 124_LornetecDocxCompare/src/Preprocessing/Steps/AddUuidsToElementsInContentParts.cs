/*
 * Gives every element of each content part a DR.uuid attribute before comparison and strips them
 * all again afterwards.
 */
using Lornetec.Docx.Format;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class AddUuidsToElementsInContentParts : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        UuidUtils.AssignUuidsToMarkupInContentParts(document);
    }

    public void Postprocess(DocxDocument document)
    {
        UuidUtils.RemoveUuidsFromMarkupInContentParts(document);
    }
}
