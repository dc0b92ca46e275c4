using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Represents a unified context for export operations, handling both background and viewer scenarios.
/// Provides strongly typed alternatives to the weak typing of objects in background export processing.
/// </summary>
public sealed class ExportComparisonContext
{
    /// <summary>
    /// The comparison job containing the result and additional metadata (for background operations).
    /// </summary>
    public BackgroundComparisonJob? BackgroundJob { get; init; }
    
    /// <summary>
    /// The preprocessed comparison context (for viewer operations).
    /// </summary>
    public PreprocessedComparisonContext? ViewerContext { get; init; }
    
    /// <summary>
    /// Indicates whether this context is for background processing or viewer processing.
    /// </summary>
    public bool IsViewer { get; init; }
    
    /// <summary>
    /// Indicates whether this context is for background processing.
    /// </summary>
    public bool IsBackground => BackgroundJob != null;
    
    /// <summary>
    /// The default position for new summary pages in the export.
    /// </summary>
    public NewPagePosition DefaultSummaryPagePosition { get; init; }
    
    /// <summary>
    /// Whether to include changed pages on the first page of the export, only applicable for exports that support it.
    /// </summary>
    public bool DefaultIncludeChangedPagesFirstPage { get; init; }

    /// <summary>
    /// The private constructor makes the three factory methods the only way to build a context, so
    /// each one fixes which of BackgroundJob and ViewerContext is set.
    /// </summary>
    private ExportComparisonContext() { }

    /// <summary>
    /// Creates a background export context from a comparison job.
    /// </summary>
    /// <param name="job">The comparison job containing the result and metadata</param>
    /// <param name="defaultSummaryPagePosition">The default summary page position for exports</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Whether to include changed pages on the first page of the export</param>
    /// <returns>A new ExportComparisonContext configured for background processing</returns>
    public static ExportComparisonContext ForBackground(BackgroundComparisonJob job, NewPagePosition defaultSummaryPagePosition, bool defaultIncludeChangedPagesFirstPage = false)
    {
        // A null job would yield a context that IsBackground reports as false, silently turning it
        // into a direct export.
        ArgumentNullException.ThrowIfNull(job);
        
        // IsBackground is derived from BackgroundJob rather than stored, so setting the job is
        // what marks this context as background.
        return new ExportComparisonContext
        {
            BackgroundJob = job,  // This is what makes IsBackground = true
            IsViewer = false,
            DefaultSummaryPagePosition = defaultSummaryPagePosition,
            DefaultIncludeChangedPagesFirstPage = defaultIncludeChangedPagesFirstPage
        };
    }

    /// <summary>
    /// Creates a viewer export context from a comparison context.
    /// </summary>
    /// <param name="context">The comparison context from the comparison viewer</param>
    /// <param name="defaultSummaryPagePosition">The default summary page position for exports</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Whether to include changed pages on the first page of the export</param>
    /// <returns>A new ExportComparisonContext configured for viewer processing</returns>
    public static ExportComparisonContext ForViewer(PreprocessedComparisonContext context, NewPagePosition defaultSummaryPagePosition, bool defaultIncludeChangedPagesFirstPage = false)
    {
        // Rejected here because IsViewer is set to true regardless, and Validate would otherwise
        // throw later, far from the caller.
        ArgumentNullException.ThrowIfNull(context);
        
        return new ExportComparisonContext
        {
            ViewerContext = context,
            IsViewer = true,
            DefaultSummaryPagePosition = defaultSummaryPagePosition,
            DefaultIncludeChangedPagesFirstPage = defaultIncludeChangedPagesFirstPage
        };
    }

    /// <summary>
    /// Creates an export context for direct comparison (no background job or viewer context).
    /// This mode is used when exports are generated directly without waiting for job completion.
    /// </summary>
    /// <param name="defaultSummaryPagePosition">The default summary page position for exports</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Whether to include changed pages on the first page of the export</param>
    /// <returns>A new ExportComparisonContext configured for direct processing</returns>
    public static ExportComparisonContext ForDirect(NewPagePosition defaultSummaryPagePosition, bool defaultIncludeChangedPagesFirstPage = false)
    {
        // Neither BackgroundJob nor ViewerContext is set, so IsViewer and IsBackground are both
        // false; that pair of false values is what identifies a direct export.
        return new ExportComparisonContext
        {
            IsViewer = false,
            DefaultSummaryPagePosition = defaultSummaryPagePosition,
            DefaultIncludeChangedPagesFirstPage = defaultIncludeChangedPagesFirstPage
        };
    }

    /// <summary>
    /// Validates that the context has the correct data for its intended operation.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when the context is in an invalid state</exception>
    public void Validate()
    {
        // IsViewer is stored independently of ViewerContext, so an object initializer elsewhere
        // could set one without the other; the factories never do.
        if (IsViewer && ViewerContext == null)
        {
            throw new InvalidOperationException("Viewer context cannot be null when IsViewer is true");
        }

        // IsBackground is defined as BackgroundJob != null, so this condition can never be true
        // and this check never throws.
        if (IsBackground && BackgroundJob == null)
        {
            throw new InvalidOperationException("BackgroundJob cannot be null when context is for background");
        }

        // The factories never set both, so this only guards against a context built some other
        // way.
        if (BackgroundJob != null && ViewerContext != null)
        {
            throw new InvalidOperationException("Cannot have both BackgroundJob and ViewerContext set");
        }
    }
}
