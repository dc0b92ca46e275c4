using System;
using System.Collections.Generic;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using DisplayStep = Lornetec.CompareTool.CustomControls.DisplayStep.DisplayStep;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Interface for progress reporting across different comparison workflows.
/// </summary>
/// <remarks>
/// Implementations define the lifecycle of progress reporting (beginning, advancing,
/// cancellation handling, cleanup).
/// </remarks>
public interface IProgressReporter : IDisposable
{
    /// <summary>
    /// Declares the steps to display before reporting begins; steps shown later are matched against
    /// this set.
    /// </summary>
    void Initialize(IEnumerable<DisplayStep> steps);
    
    /// <summary>
    /// The returned handle ends the reporting scope when disposed, so callers should wrap the run
    /// in using.
    /// </summary>
    IDisposable BeginReporting();
    
    /// <summary>
    /// Lets metadata discovered after preparation update what is shown mid-run.
    /// </summary>
    void EnrichMetadata(PreprocessedComparisonContext enrichedContext);
    
    /// <summary>
    /// Exactly one of completed, failed or cancelled is expected to end a run.
    /// </summary>
    void ReportCompleted(IComparisonResult result);
    
    void ReportFailed(string errorMessage);
    
    void ReportCancelled();
}
