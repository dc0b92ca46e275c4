using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Linq;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
/// <summary>
/// Embed 'altChunk' content.
/// An 'altChunk' refers through a relationship to a part holding content to
/// import. Where that part has a 'body', its content, apart from section
/// properties, replaces the 'altChunk' directly and the part is deleted.
/// Afterwards the last 'sectPr' of the main body is moved to the end of the body.
/// </summary>
internal class EmbedAltChunks : IProcessingStep
{
    public void Preprocess(DocxDocument document) =>
        ReplaceAltChunks(document);


    public void Postprocess(DocxDocument document)
    {
    }

    private static void ReplaceAltChunks(DocxDocument document)
    {
        var mainPart = document.MainDocxPart;
        // The chunks are copied to an array because each replacement changes the tree being
        // searched.
        foreach (var altChunk in mainPart.XRoot.Descendants(W.altChunk).ToArray())
        {
            var id = altChunk.Attribute(R.id).AssertNotNull().Value;
            // A chunk whose part has no body is left in place and its part is kept.
            var body = mainPart.GetDocxAltChunk(id)?.Element(W.body);

            if (body is not null)
            {
                altChunk.ReplaceWith(
                    body.Elements().Where(e => e.Name != W.sectPr).ToArray());
                // The part is deleted only after its content has been copied into the main body.
                mainPart.DeletePart(id);
            }
        }

        FixBodySectionOrdering(document);
    }

    private static void FixBodySectionOrdering(DocxDocument document)
    {
        var body = document.MainDocxPart.XRoot.Element(W.body);
        // When the body has several sectPr elements, the last one is the one moved to the end.
        var sectPr = body.Elements(W.sectPr).LastOrDefault();
        if (sectPr is null)
        {
            return;
        }

        // Section properties 'sectPr' must be at the end of the body so move if needed.
        sectPr.Remove();
        body.Add(sectPr);
    }
}
