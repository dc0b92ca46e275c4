using System;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonExecution.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution.TaskOrchestration;

/// <summary>
/// Represents a callback that is invoked in response to a comparison task notification.
/// </summary>
/// <param name="task">The comparison task for which the notification occurred. Cannot be null.</param>
public delegate void TaskNotificationCallback(IComparisonTask task);

/// <summary>
/// Defines a contract for orchestrating the execution of comparison tasks based on the capabilities of a given context.
/// </summary>
/// <remarks>Implementations of this interface are responsible for determining the appropriate task types to use for
/// a given comparison context, as well as describing which comparison result and output formats are supported.</remarks>
public interface ITaskOrchestrator
{
    /// <summary>
    /// Gets the type representing the supported comparison results for this instance.
    /// </summary>
    Type SupportedComparisonResultType { get; }

    /// <summary>
    /// Gets the output type that is supported by the comparison operation.
    /// </summary>
    ComparisonOutput SupportedOutputType { get; }
    
    /// <summary>
    /// Determines whether the specified comparison context is supported by the current implementation.
    /// </summary>
    /// <param name="context">The comparison context to evaluate. This context represents the data being compared and must not be null.</param>
    /// <returns>true if the comparison context is supported; otherwise, false.</returns>
    bool CanHandle(PreprocessedComparisonContext context);
}
