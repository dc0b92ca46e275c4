using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// Input parameters for <see cref="DepartureExtractor"/>, grouping the raw document data with user-specified options.
/// </summary>
public record DepartureExtractionParameters(
  RedlineSettings RedlineSettings,
  ChangeListData ChangeListData,
  ClausesData ClausesData,
  string Author,
  string ChangesReportPath,
  string? CommentsReportPath = null,
  bool FullClauseText = false);
