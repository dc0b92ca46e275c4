namespace Lornetec.CompareTool.Exporters.Composition;

/// <summary>
/// Execution context determining which composition strategy to use.
/// </summary>
public enum ExportExecutionContext
{
    /// <summary>
    /// Export from an open viewer session.
    /// </summary>
    Viewer,
    
    /// <summary>
    /// Direct execution - lightweight file operations only.
    /// </summary>
    Direct,
    
    /// <summary>
    /// Background job execution - complex operations allowed.
    /// </summary>
    Background
}
