/*
 * Models task events as records: progress counts, completion with outputs and warnings, or failure
 * carrying an error key and retry flag.
 */
namespace Lornetec.Bind.Worker.Contracts;

public abstract record TaskEvent(string TaskId)
{
    public sealed record Progress(string TaskId, int Done, int Total) : TaskEvent(TaskId);

    public sealed record Completed(string TaskId, TaskOutput[] Outputs, string[] Warnings) : TaskEvent(TaskId);

    /// <summary>
    /// Fields after Retryable default to null.
    /// </summary>
    public sealed record Failed(
        string TaskId,
        string ErrorKey,
        bool Retryable,
        string? Details = null,
        int[]? Pages = null,
        PageRefusal[]? Refusals = null,
        string? EntryId = null,
        string? Step = null) : TaskEvent(TaskId);
}

public sealed record PageRefusal(int Page, string Reason);
