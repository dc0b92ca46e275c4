namespace Lornetec.Bind.Worker.Contracts;

// The assignment, its inputs and its result, shared by the dispatcher and the worker.
//
// Work travels as paths plus hashes. A part already sits in the content store under its hash,
// and the worker fetches it by hash. The option map is free-form.

/// <summary>
/// One input the worker must have locally before the task runs. <paramref name="Hash"/> is the
/// content address; <paramref name="Path"/> is where that content lands.
/// </summary>
public sealed record TaskInput(string Hash, string Path);

/// <summary>
/// A unit of work the dispatcher asks an agent to do.
/// </summary>
public sealed record TaskSpec(
    string TaskId,
    string Kind,
    TaskInput[] Inputs,
    IReadOnlyDictionary<string, string> Options,
    TimeSpan Deadline,
    string? Secret = null)
{
    public static TaskSpec Of(
        string taskId,
        string kind,
        TimeSpan deadline,
        IReadOnlyDictionary<string, string>? options = null,
        params TaskInput[] inputs)
    {
        // A task built here never carries a secret, and a null option map becomes an empty one, so
        // Options is never null; no inputs gives an empty array.
        return new TaskSpec(taskId, kind, inputs, options ?? new Dictionary<string, string>(), deadline, null);
    }

    /// <summary>Describes the task without revealing the secret.</summary>
    public override string ToString()
    {
        // Replaces the record's generated text, which would print Secret; only the secret's
        // presence shows, and options are left out.
        return $"TaskSpec {{ {TaskId}, {Kind}, inputs {Inputs.Length}, deadline {Deadline}{(Secret == null ? "" : ", secret ***")} }}";
    }
}

/// <summary>
/// A task's output, by hash rather than by path: the dispatcher learns the same result the
/// worker wrote locally, without inferring it from a filename.
/// </summary>
public sealed record TaskOutput(string TempPath, string Hash, long Size)
{
    public static TaskOutput Of(string path)
    {
        using var stream = File.OpenRead(path);
        // Size comes from the same open stream that was hashed, not from a second lookup by path.
        return new TaskOutput(path, Sha256Hex.Of(stream), stream.Length);
    }
}
