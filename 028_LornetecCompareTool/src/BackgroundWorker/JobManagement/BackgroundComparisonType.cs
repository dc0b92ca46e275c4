namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// The kind of output a background comparison job produces.
/// </summary>
public enum BackgroundComparisonType
{
    Redline,
    TrackChanges,
    SideBySide
}
