using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

/// <summary>
/// Everything a consumer needs to document (and, for a DOCX, render) a combined pass-two departures table: an
/// ordered list of comparison sources, the DOCX template to bake/render cells against, and an optional left-file
/// display name plus optional reviewer comments.
/// </summary>
public record CombinedDeparturesExportParameters(
    CombinedDeparturesExportMode Mode,
    IReadOnlyList<CombinedDeparturesComparisonData> Comparisons,
    FilePath DocxTemplateFilePath,
    FileName? LeftFileDisplayName = null,
    IReadOnlyList<CombinedDeparturesReviewAnnotation>? Annotations = null);
