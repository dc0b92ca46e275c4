using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Represents statistics about a comparison with version tracking
/// </summary>
public record ComparisonStatistics
{
    /// <summary>
    /// Word changes found in the comparison
    /// </summary>
    public WordChanges? WordChanges { get; init; }
    
    /// <summary>
    /// Table changes found in the comparison
    /// </summary>
    public TableChanges? TableChanges { get; init; }
    
    /// <summary>
    /// Image changes found in the comparison
    /// </summary>
    public ImageChanges? ImageChanges { get; init; }
    
    /// <summary>
    /// The comparison version/revision identifier
    /// </summary>
    public string? Version { get; init; }
    
    /// <summary>
    /// Name of the original file being compared
    /// </summary>
    public string? OriginalFileName { get; init; }
    
    /// <summary>
    /// Name of the revised file being compared
    /// </summary>
    public string? RevisedFileName { get; init; }
}
