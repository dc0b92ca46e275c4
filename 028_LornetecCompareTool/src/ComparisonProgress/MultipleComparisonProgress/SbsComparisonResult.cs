using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// Wraps a completed comparison with its execution context.
/// The context is carried alongside the result so downstream consumers
/// don't need to access the ephemeral work item.
/// </summary>
/// <param name="Ctx">Preprocessed context of the comparison that produced this result.</param>
/// <param name="Response">PDF compare response from the CompareRunner.</param>
public readonly record struct SbsComparisonResult(
    PreprocessedComparisonContext Ctx,
    PdfCompareResponse Response) : IComparisonResult;
