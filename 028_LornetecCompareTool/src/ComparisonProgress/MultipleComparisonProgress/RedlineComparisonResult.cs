using System;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    /// <summary>
    /// Provides comparison data for various Redlines comparison result types.
    /// </summary>
    public readonly record struct RedlineComparisonResult(
        // Common for all Redline results
        PreprocessedComparisonContext Ctx,
        DocxCompareResponse Response,
        Task<DocxRedlineChangeListResponse>? ChangeListGenerationTask = null,

        // Two Pane Viewer (Docx or Pdf)
        IObservable<DocxViewerPdfResponse>? ViewerPdfGenerationTask = null,

        // Redline Docx
        Task<DocxRedlineResponse>? RedlineDocxGenerationTask = null,

        // Redline Pdf
        Task<DocxRedlinePdfResponse>? RedlinePdfGenerationTask = null,

        // Three Pane View
        Task<DocxThreePaneViewResponse>? ThreePaneViewDataTask = null,
        FilterPdfPagesResponse? RedlinePdfChangedPagesResponse = null,
        RedlineDeparturesTableResponse? DeparturesTableResponse = null) : IComparisonResult;
}
