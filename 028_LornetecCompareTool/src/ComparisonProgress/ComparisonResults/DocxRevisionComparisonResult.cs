/*
 * Pairs the preprocessed context with its DOCX compare response in an immutable value.
 */
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

public readonly record struct DocxRevisionComparisonResult(
   PreprocessedComparisonContext Ctx,
   DocxCompareResponse Response) : IComparisonResult;
