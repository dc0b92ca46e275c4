namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Information about image changes
/// </summary>
public record ImageChanges(int Inserted, int Deleted);
