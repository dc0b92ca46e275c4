using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// Wraps a completed comparison with its execution context.
/// The context is carried alongside the result so downstream consumers
/// don't need to access the ephemeral work item.
/// </summary>
/// <param name="Ctx">Preprocessed context of the comparison.</param>
/// <param name="Response">DOCX compare response with the generated track-changes DOCX.</param>
public readonly record struct TcComparisonResult(
    PreprocessedComparisonContext Ctx,
    DocxCompareResponse Response) : IComparisonResult;
