/*
 * Turns extraction parameters into a rendered departures table file. Export builds one extraction
 * context, extracts departures in standard mode within the configured scope, and turns them into
 * DOCX departure models. It then picks a renderer from the output file's extension: the DOCX
 * renderer directly, or the HTML renderer after converting the models. A template path comes from
 * the parameters when it is set; otherwise the embedded resource bytes are written to a temporary
 * file and that path is used. The two public static helpers apply the same temp-file step to the
 * single and combined DOCX templates.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.DeparturesTable.Rendering;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

using DeparturesTable = List<DocxDeparture>;

public class DeparturesExporter(DeparturesExportParameters parameters)
{
    private readonly DeparturesExportParameters _parameters = parameters;

    /// <summary>
    /// Lets callers get the embedded single-table template as a file path, using the same steps as
    /// the fallback in GetDocxTemplateFilePath.
    /// </summary>
    public static FilePath ResolveDefaultDocxTemplate()
    {
        var defaultDocxFileName = FileName.Parse("DeparturesTableTemplate.docx");
        var defaultDocxTemplate = Properties.Resources.DeparturesTableTemplateDocx;
        var tempFileInfo = TempFileFactory.Default.FromBytes(defaultDocxFileName, defaultDocxTemplate);
        return tempFileInfo.FilePath;
    }
    
    public static FilePath ResolveDefaultCombinedDocxTemplate()
    {
        var defaultDocxFileName = FileName.Parse("CombinedDeparturesTableTemplate.docx");
        var defaultDocxTemplate = Properties.Resources.CombinedDeparturesTableTemplateDocx;
        var tempFileInfo = TempFileFactory.Default.FromBytes(defaultDocxFileName, defaultDocxTemplate);
        return tempFileInfo.FilePath;
    }

    public void Export(FilePath outputFilePath)
    {
        // The title shown in the output joins both display names with an arrow, for example
        // left.docx → right.docx.
        var includeDocumentName = $"{_parameters.LeftFileDisplayName} → {_parameters.RightFileDisplayName}";
        Export(GetDocxDepartures(), includeDocumentName, outputFilePath, GetDocxTemplateFilePath(_parameters),
            GetHtmlTemplateFilePath(_parameters));
    }

    private DeparturesTable GetDocxDepartures()
    {
        // The extractor and the factory both take this one context instance, so it is built only
        // once per export.
        var context = ExtendedClauseInfoBuilder.BuildContext(_parameters.ExtractionParameters);
        var departureExtractor = new DepartureExtractor(_parameters.ExtractionParameters, context); 
        var departures = departureExtractor.Extract(DepartureExtractionMode.Standard, _parameters.DeparturesExportScope);
        var departureFactory = new DocxDepartureFactory(_parameters.ExtractionParameters, context);
        return departureFactory.Build(departures);
    }

    private static void Export(DeparturesTable docxDepartures, string documentName, FilePath outputFilePath,
        FilePath docxTemplateFilePath, FilePath htmlTemplateFilePath)
    {
        // Only the output path's extension decides the format. Any extension other than Docx or
        // Html throws before anything is rendered.
        switch (outputFilePath.Extension)
        {
            case FileExtension.Docx:
                var renderer = new DocxDeparturesRenderer((string)docxTemplateFilePath);
                renderer.RenderDepartures(docxDepartures, outputFilePath, documentName);
                break;

            case FileExtension.Html:
                // HTML output is derived from the DOCX departure models, so both formats show the
                // same extracted departures.
                var htmlDepartures = HtmlDepartureConverter.Convert(docxDepartures);
                var htmlRenderer = new HtmlDeparturesRenderer((string)htmlTemplateFilePath);
                htmlRenderer.RenderDepartures(htmlDepartures, outputFilePath, documentName);
                break;

            default:
                throw new ArgumentOutOfRangeException($"Output format {outputFilePath.Extension} not supported");
        }
    }

    private static FilePath GetDocxTemplateFilePath(DeparturesExportParameters parameters)
    {
        var docxTemplateFilePath = parameters.DocxTemplateFilePath;
        // A null path selects the embedded default template. A non-null path is returned
        // unchanged, and this code does not check that the file exists.
        if (docxTemplateFilePath != null)
            return docxTemplateFilePath;
            
        var defaultDocxTemplateFileName = FileName.Parse("DeparturesTableTemplate.docx");
        var defaultDocxTemplate = Properties.Resources.DeparturesTableTemplateDocx;
        var defaultDocxTemplateFileInfo =
            TempFileFactory.Default.FromBytes(defaultDocxTemplateFileName, defaultDocxTemplate);
        return defaultDocxTemplateFileInfo.FilePath;
    }

    private static FilePath GetHtmlTemplateFilePath(DeparturesExportParameters parameters)
    {
        var htmlTemplateFilePath = parameters.HtmlTemplateFilePath;
        if (htmlTemplateFilePath != null)
            return htmlTemplateFilePath;

        var defaultHtmlTemplateFileName = FileName.Parse("DeparturesTableTemplate.html");
        var defaultHtmlTemplateFileInfo =
            TempFileFactory.Default.FromBytes(defaultHtmlTemplateFileName,
                Properties.Resources.DeparturesTableTemplateHtml);
        return defaultHtmlTemplateFileInfo.FilePath;
    }

}
