using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

/// <summary>
/// Defines a component responsible for executing post-processing operations on comparison results.
/// </summary>
public interface IPostProcessor<in TResult>
    where TResult : IComparisonResult
{
    /// <summary>
    /// Contravariant in TResult, so a processor for a general result type can serve a more specific
    /// one.
    /// </summary>
    IPostProcessorResult Run(TResult result);
}
