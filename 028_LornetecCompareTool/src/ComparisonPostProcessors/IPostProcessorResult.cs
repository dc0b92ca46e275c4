namespace Lornetec.CompareTool.ComparisonPostProcessors;

/// <summary>
/// What a post-processor produced for a comparison result: a file exported directly, or the files
/// and configuration the viewer opens.
/// </summary>
public interface IPostProcessorResult;
