/*
 * Bundles what one departures export needs: extraction settings, display names for both files,
 * optional template paths, and the export scope.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

public record DeparturesExportParameters(
    DepartureExtractionParameters ExtractionParameters,
    FileName LeftFileDisplayName,
    FileName RightFileDisplayName,
    FilePath DocxTemplateFilePath,
    FilePath HtmlTemplateFilePath,
    DeparturesExportScope DeparturesExportScope
);
