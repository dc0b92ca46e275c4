namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Lifecycle of a background comparison job; <see cref="JobStatusExtensions"/> maps it to the API
/// strings.
/// </summary>
public enum JobStatus
{
    Queued,
    Processing,
    Completed,
    Failed,
    Cancelled
}
