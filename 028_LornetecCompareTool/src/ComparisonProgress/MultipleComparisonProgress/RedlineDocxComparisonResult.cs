using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    /// <summary>
    /// Redline Docx special result with <see cref="DocxRedlineResponse"/> result data type.
    /// </summary>
    public readonly record struct RedlineDocxComparisonResult(
            PreprocessedComparisonContext Ctx,
            DocxCompareResponse DocxCompareResponse,
            DocxRedlineResponse DocxRedlineGenerationTask) : IComparisonResult;
}
