using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A Word redline turned into a departures table.
/// </summary>
public readonly record struct DocxDeparturesTableComparisonResult(
   PreprocessedComparisonContext Ctx,
   RedlineDeparturesTableResponse DeparturesTableResponse) : IComparisonResult;
