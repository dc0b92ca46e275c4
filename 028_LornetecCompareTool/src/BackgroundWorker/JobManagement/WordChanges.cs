namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Information about word changes
/// </summary>
public record WordChanges(int Inserted, int Deleted);
