namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// The drag state machine: a transition table from the current phase and a trigger to the
/// next phase. Ending triggers return any active phase to <see cref="DragPhase.None"/>.
/// </summary>
internal sealed class DragStateMachine
{
    /// <summary>The phase the drag is in right now.</summary>
    public DragPhase Phase { get; private set; }

    /// <summary><c>true</c> once the press has turned into an actual drag.</summary>
    public bool IsDragging => Phase is not (DragPhase.None or DragPhase.PendingDrag);

    /// <summary>Applies <paramref name="trigger"/> when the current phase accepts it.</summary>
    /// <param name="trigger">What happened.</param>
    /// <returns><c>true</c> when the phase changed.</returns>
    public bool TryTransition(DragTrigger trigger)
    {
        // A rejected trigger leaves Phase untouched, so callers may fire triggers freely and check
        // the result.
        if (!TryResolve(Phase, trigger, out var next))
        {
            return false;
        }

        Phase = next;
        return true;
    }

    /// <summary>Returns to no drag.</summary>
    public void Reset() => Phase = DragPhase.None;

    /// <summary>Resolves the phase <paramref name="trigger"/> leads to from <paramref name="from"/>.</summary>
    /// <param name="from">The current phase.</param>
    /// <param name="trigger">What happened.</param>
    /// <param name="to">The next phase, or <paramref name="from"/> when the trigger is not accepted.</param>
    /// <returns><c>true</c> when the trigger is accepted.</returns>
    public static bool TryResolve(DragPhase from, DragTrigger trigger, out DragPhase to)
    {
        to = from;
        // Every ending trigger ends any active phase, including PendingDrag, so a press that never
        // moved still resets.
        if (trigger is DragTrigger.Release or DragTrigger.Cancel or DragTrigger.CancelPoll or DragTrigger.WindowClosed)
        {
            if (from == DragPhase.None)
            {
                // Ending with no drag is rejected so a stray release or window close reports no
                // change.
                return false;
            }

            to = DragPhase.None;
            return true;
        }

        // Example: ReorderDragging plus LeaveStrip gives Detached; ReorderDragging plus EnterStrip
        // is not listed and is rejected.
        DragPhase? next = (from, trigger) switch
        {
            (DragPhase.None, DragTrigger.Press) => DragPhase.PendingDrag,
            (DragPhase.PendingDrag, DragTrigger.MoveBeyondThreshold) => DragPhase.ReorderDragging,
            (DragPhase.PendingDrag or DragPhase.ReorderDragging, DragTrigger.GrabWindow) => DragPhase.WindowDragging,
            (DragPhase.ReorderDragging, DragTrigger.LeaveStrip) => DragPhase.Detached,
            (DragPhase.Detached or DragPhase.TearingOff, DragTrigger.EnterStrip) => DragPhase.LiveInsertPreview,
            (DragPhase.Detached or DragPhase.LiveInsertPreview, DragTrigger.LeaveTarget) => DragPhase.TearingOff,
            _ => null,
        };

        // Any pair missing from the table is refused rather than treated as an error.
        if (next is not { } resolved)
        {
            return false;
        }

        to = resolved;
        return true;
    }

    /// <summary>Maps an internal phase onto the state the control reports publicly.</summary>
    /// <param name="phase">The internal phase.</param>
    public static DragState ToPublicState(DragPhase phase) => phase switch
    {
        DragPhase.ReorderDragging => DragState.ReorderDragging,
        DragPhase.Detached or DragPhase.TearingOff => DragState.TearingOff,
        DragPhase.LiveInsertPreview => DragState.LiveInsertPreview,
        DragPhase.WindowDragging => DragState.WindowDragging,
        _ => DragState.None,
    };
}
