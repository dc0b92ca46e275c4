using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Worker;

/// <summary>
/// A task's expected failure: the error key the caller translates, with the pages, refusals, bundle
/// entry and step it concerns where they apply. The executor turns it into a Failed event.
/// </summary>
internal sealed class TaskFailure : Exception
{
    public TaskFailure(string errorKey, string message, int[]? pages = null, PageRefusal[]? refusals = null)
        : base(message)
    {
        ErrorKey = errorKey;
        Pages = pages;
        Refusals = refusals;
    }

    public string ErrorKey { get; }

    public int[]? Pages { get; }

    public PageRefusal[]? Refusals { get; }

    /// <summary>The bundle entry being assembled when the task failed.</summary>
    public string? EntryId { get; init; }

    /// <summary>The assembly step that failed.</summary>
    public string? Step { get; init; }
}
