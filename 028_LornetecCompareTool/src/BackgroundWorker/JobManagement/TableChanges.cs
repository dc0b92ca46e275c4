namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Information about table changes
/// </summary>
public record TableChanges(int Inserted, int Deleted, int Modified);
