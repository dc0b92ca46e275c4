namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Extension methods for JobStatus enum to provide string conversion utilities
/// </summary>
public static class JobStatusExtensions
{
    /// <summary>
    /// Converts a JobStatus enum value to its string representation for the API
    /// </summary>
    /// <param name="status">The job status to convert</param>
    /// <returns>The lowercase string representation used by the API</returns>
    public static string ToStringValue(this JobStatus status)
    {
        // Any value outside the five named members, such as an integer cast to JobStatus, throws
        // rather than producing text the API cannot read back.
        return status switch
        {
            JobStatus.Queued => "queued",
            JobStatus.Processing => "processing",
            JobStatus.Completed => "completed",
            JobStatus.Failed => "failed",
            JobStatus.Cancelled => "cancelled",
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown JobStatus value")
        };
    }

    /// <summary>
    /// Converts a string representation to its corresponding JobStatus enum value
    /// </summary>
    /// <param name="statusString">The string representation to convert</param>
    /// <returns>The corresponding JobStatus enum value</returns>
    public static JobStatus FromString(string statusString)
    {
        // Matching is exact and case-sensitive, so "Queued", padded text or null all reach the
        // discard arm and throw ArgumentException. Each string here must stay identical to the one
        // ToStringValue emits, or a stored status will no longer round-trip.
        return statusString switch
        {
            "queued" => JobStatus.Queued,
            "processing" => JobStatus.Processing,
            "completed" => JobStatus.Completed,
            "failed" => JobStatus.Failed,
            "cancelled" => JobStatus.Cancelled,
            _ => throw new ArgumentException($"Unknown job status: {statusString}", nameof(statusString))
        };
    }
}
