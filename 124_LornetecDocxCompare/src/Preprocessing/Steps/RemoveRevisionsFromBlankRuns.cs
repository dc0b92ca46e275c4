using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Removes run property change revisions from runs whose text is only whitespace.
/// </summary>
internal class RemoveRevisionsFromBlankRuns : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
    }

    public void Postprocess(DocxDocument document)
    {
        var mainRoot = document.MainDocxPart.XRoot!;

        // Only runs that have a w:t count; a run without text, such as a lone break, keeps its
        // revision. A run whose text is empty or spaces loses every w:rPrChange.
        mainRoot.Descendants(XNames.W.r)
                .Where(r => r.Element(XNames.W.t) is not null && string.IsNullOrWhiteSpace(r.Element(XNames.W.t)?.Value))
                .Elements(XNames.W.rPr)
                .Elements(XNames.W.rPrChange).Remove();
    }
}
