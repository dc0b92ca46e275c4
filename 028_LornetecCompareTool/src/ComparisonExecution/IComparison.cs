using System;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution;

/// <summary>
/// Provides methods to start and monitor document comparison operations, including execution, result retrieval, and
/// status updates.
/// </summary>
/// <remarks>Implementations of this interface are expected to manage the asynchronous process of comparing
/// documents and to notify consumers of progress and completion via the provided properties and methods. Instances of
/// this interface should be used to initiate a comparison operation and to observe its state, then disposed when
/// finished to release any associated resources.</remarks>
public interface IComparison : IDisposable
{
    /// <summary>
    /// Context for the comparison operation.
    /// </summary>
    PreprocessedComparisonContext Context { get; }
    
    /// <summary>
    /// Provides an observable stream of status updates for asynchronous comparison operations.
    /// </summary>
    /// <remarks>Subscribe to this property to receive real-time notifications about the outcome of comparison tasks.
    /// This is useful for monitoring progress or reacting to individual task completions or failures without blocking
    /// on the overall result.</remarks>
    IObservable<ComparisonStep> Updates { get; }
    
    /// <summary>
    /// Starts an asynchronous operation that returns the result of a document comparison when completed.
    /// </summary>
    /// <returns>A task that represents the asynchronous comparison operation. The task result contains the outcome of the
    /// comparison.</returns>
    Task<IComparisonResult> Start();
}
