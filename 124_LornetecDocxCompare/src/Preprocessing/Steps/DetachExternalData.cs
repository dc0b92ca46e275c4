using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
/// <summary>
/// Remove the externalData element from the entire document as it references a dataset
/// that we don't ship along with the file and since its not required for rendering the charts
/// we can remove it at no cost.
/// </summary>
internal class DetachExternalData : IProcessingStep
{
    /// <summary>
    /// Only chart parts reached through the main part are searched; the removal is not undone in
    /// Postprocess.
    /// </summary>
    public void Preprocess(DocxDocument document) =>
        document.MainDocxPart.ChartParts
            .SelectMany(chart =>
                chart.XRoot.AssertNotNull().Descendants(C.Namespace + "externalData"))
            .Remove();

    public void Postprocess(DocxDocument document)
    {
    }
}
