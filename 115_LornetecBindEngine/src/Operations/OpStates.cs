using System;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// How an operation's state is <em>computed</em> from its history - never stored.
/// </summary>
internal static class OpStates
{
    /// <summary>
    /// An operation's state: a pure function of its history.
    /// </summary>
    public static string Of(Op op)
    {
        // A null or empty history counts as pending.
        if (op.History is not { Count: >= 1 } h)
            return "pending";
        // The first entry decides whether an undo lands back at pending (the op began as staged)
        // or at undone.
        var first = h[0];
        var last = h[^1];
        return last.Transition switch
        {
            "undone" => first.Transition is "staged" ? "pending" : "undone",
            "staged" or "reconsidered" or "amended" => "pending",
            "applied" or "redone" => "applied",
            "withdrawn" => "undone",
            "discarded" => "discarded",
            _ => throw new InvalidOperationException($"Unknown history transition '{last.Transition}' on {op.Id}"),
        };
    }

    /// <summary>
    /// Whether this op's most recent history entry is an undo.
    /// </summary>
    public static bool IsUndone(Op op)
    {
        // A null or empty history gives false. Only the final entry is checked.
        var hLast = op.History;
        return hLast is { Count: >= 1 } last && last[^1] is { } entry && entry.Transition == "undone";
    }
}
