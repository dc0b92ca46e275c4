using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// Derives an <see cref="OperationState"/> from an operation's history and maps it to its column value.
/// </summary>
public static class OperationStates
{
    /// <summary>
    /// The history's last transition decides the state; an operation without history is queued.
    /// A group reports the first of its members' states in <see cref="s_derived"/> order.
    /// <paramref name="ops"/> is consulted for group members only.
    /// </summary>
    public static OperationState Of(Operation op, IReadOnlyList<Operation> ops)
    {
        // A group's own history is ignored, so its state comes only from its members.
        if (op is OperationGroup)
        {
            // Members are found by GroupId and resolved recursively, so nested groups work. The
            // set records only which states occur.
            var derived = ops.Where(o => o.GroupId == op.Id).Select(o => Of(o, ops)).ToHashSet();
            // A group with no members, or with only abandoned members, reads as abandoned.
            return s_derived.FirstOrDefault(derived.Contains, OperationState.Abandoned);
        }

        if (op.History is not [var first, ..])
        {
            return OperationState.Queued;
        }

        var last = op.History[^1].Transition;

        // an unapplied op that failed is invalid;
        // an op that failed but was undone is restored to queued, not invalid, so it can retry.

        OperationState state = last switch
        {
            HistoryTransition.Failed when first.Transition == HistoryTransition.Undone => OperationState.Queued,

            HistoryTransition.Queued or HistoryTransition.Conflict or HistoryTransition.Undone => OperationState.Queued,
            HistoryTransition.Applied or HistoryTransition.Undoing or HistoryTransition.Succeeded => OperationState.Applied,
            HistoryTransition.Failed => OperationState.Invalid,
            HistoryTransition.Abandoned => OperationState.Abandoned,

            _ => throw new InvalidOperationException($"Unknown history transition '{last}' on {op.Id}")
        };

        return state;
    }


    /// <summary>Priority of member states: a group reads as the first of these that any member is in,
    /// otherwise as abandoned.</summary>
    private static readonly OperationState[] s_derived =
        [OperationState.Queued, OperationState.Applied, OperationState.Invalid];

    /// <summary>
    /// The column holds the enum name in lower case, so Applied is stored as "applied" and renaming
    /// a member changes the stored values.
    /// </summary>
    public static string Column(OperationState state) => state.ToString().ToLowerInvariant();
}
