using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    /// <summary>
    /// Redline Pdf special result with <see cref="FilterPdfPagesResponse"/> result data type.
    /// </summary>
    public readonly record struct RedlinePdfChangedPagesResult(
            PreprocessedComparisonContext Ctx,
            DocxCompareResponse DocxCompareResponse,
            FilterPdfPagesResponse ChangedPagesResponse) : IComparisonResult;
}
