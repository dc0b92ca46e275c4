using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using System;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Defines contracts for a view model that manages the user interface and logic for displaying the progress of an
/// ongoing comparison operation.
/// </summary>
public interface IComparisonProgressViewModel : IDisposable
{
    /// <summary>
    /// Raised when the user or CancelIfRunning stops the comparison; Completed carries the result
    /// separately.
    /// </summary>
    event EventHandler? Cancelled;
    event EventHandler<ComparisonCompletedEventArgs>? Completed;
    
    /// <summary>
    /// Meant to be callable at any time; it should have no effect once the comparison has finished.
    /// </summary>
    void CancelIfRunning();

    /// <summary>
    /// Read together with ComparisonResult, which stays null until a result exists.
    /// </summary>
    bool Success { get; }
    
    IComparisonResult? ComparisonResult { get; }
    
    void OnLoaded();
}
