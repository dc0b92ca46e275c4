using System;
using System.Text;
using Lornetec.Json;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>The one type that crosses the pipe.
///
/// Every frame body deserializes to this and nothing else, because polymorphic
/// deserialization would let a hostile same-user frame name any type in the
/// assembly that has a parameterless constructor. <see cref="WorkerPipe"/> carries
/// no type information at all. A task event enters a message only through
/// <see cref="Of"/>, which sets exactly one member.
/// </summary>
public sealed record WireMessage
{
    /// <summary>
    /// Every member defaults to null or false, so a frame names only what it carries; Of always
    /// sets exactly one.
    /// </summary>
    public Hello? Hello { get; init; }
    public string? Auth { get; init; }
    public TaskSpec? Submit { get; init; }
    public string? Cancel { get; init; }
    public TaskEvent.Progress? Progress { get; init; }
    public Heartbeat? Heartbeat { get; init; }
    public TaskEvent.Completed? Completed { get; init; }
    public TaskEvent.Failed? Failed { get; init; }
    /// <summary>
    /// Plain flags: a frame that omits them reads as false, not as absent.
    /// </summary>
    public bool Drain { get; init; }
    public bool Shutdown { get; init; }

    /// <returns>The event this message carries, or <c>null</c>.</returns>
    public TaskEvent? AsTaskEvent() =>
        Progress as TaskEvent
        ?? (TaskEvent?)Completed
        ?? Failed;

    /// <summary>The only way a <see cref="TaskEvent"/> enters a message at the
    /// worker side, so the wire cannot carry a subclass the receiving switch
    /// does not expect.</summary>
    public static WireMessage Of(TaskEvent e) => e switch
    {
        TaskEvent.Progress p => new() { Progress = p },
        TaskEvent.Completed c => new() { Completed = c },
        TaskEvent.Failed f => new() { Failed = f },
        _ => throw new ArgumentOutOfRangeException(nameof(e), e.GetType().Name, "unknown task event")
    };

    public override string ToString()
    {
        StringBuilder sb = new();
        sb.Append("WireMessage");
        sb.Append(" { ");
        // PrintMembers always returns true, so a space always comes before the closing brace.
        if (PrintMembers(sb)) sb.Append(' ');
        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder sb)
    {
        // Throws InsufficientExecutionStackException when nested member printing runs the stack
        // low, instead of overflowing it.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        // Members print in declaration order; a null member appends nothing after its label.
        sb.Append("Hello = "); sb.Append(Hello);
        sb.Append(", Auth = "); sb.Append((object?)Auth);
        sb.Append(", Submit = "); sb.Append(Submit);
        sb.Append(", Cancel = "); sb.Append((object?)Cancel);
        sb.Append(", Progress = "); sb.Append(Progress);
        sb.Append(", Heartbeat = "); sb.Append(Heartbeat);
        sb.Append(", Completed = "); sb.Append(Completed);
        sb.Append(", Failed = "); sb.Append(Failed);
        sb.Append(", Drain = "); sb.Append(Drain.ToString());
        sb.Append(", Shutdown = "); sb.Append(Shutdown.ToString());
        return true;
    }
}
