namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Represents core output type for comparison configurations.
/// </summary>
public enum ComparisonOutputType
{
    /// <summary>
    /// Side-by-side view output.
    /// </summary>
    SideBySide,
    
    /// <summary>
    /// Redline document output.
    /// </summary>
    Redline,
    
    /// <summary>
    /// Track changes Word document output.
    /// </summary>
    TrackChanges
}
