/*
 * Pairs one comparison's right-file display name with the departure extraction parameters it uses.
 */
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable;

public record CombinedDeparturesComparisonData(FileName RightFileDisplayName, DepartureExtractionParameters ExtractionParameters);
