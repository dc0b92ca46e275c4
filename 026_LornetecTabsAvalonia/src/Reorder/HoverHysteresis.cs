namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Keeps the transfer target from flickering while the carrier straddles a boundary.
/// Only the proposal of a new target and the loss of the current one are held.
/// <para>
/// Deliberately not used for the reorder surface: there the target is exactly where the cursor
/// is, so a straddle-hold would silently move the drop to a slot the user
/// is in the middle of crossing.
/// </para>
/// </summary>
internal sealed class HoverHysteresis
{
    private object? _pending;
    private long _pendingSince;
    private bool _leaving;
    private long _leavingSince;

    /// <param name="enterDwellMs">A new candidate must stay for this long before it wins.</param>
    /// <param name="leaveGraceMs">The current target is kept this long after the pointer leaves it.</param>
    public HoverHysteresis(double enterDwellMs = 90, double leaveGraceMs = 160)
    {
        EnterDwellMs = enterDwellMs;
        LeaveGraceMs = leaveGraceMs;
    }

    /// <summary>Millisecs.</summary>
    public double EnterDwellMs { get; }

    /// <summary>Millisecs.</summary>
    public double LeaveGraceMs { get; }

    /// <summary>The settled target — the held one during settling, otherwise the raw candidate.</summary>
    public object? Current { get; private set; }

    /// <summary>
    /// <c>true</c> while the settled <see cref="Current"/> lags a raw candidate/absence — a
    /// dwell/grace decision still in flight. Lets a drag's settle bound poll <c>Update</c> only
    /// while there is something left to settle, rather than for every move event of every drag.
    /// </summary>
    public bool Settling => _pending is not null || _leaving;

    /// <summary>
    /// Feeds one raw per-move candidate (<c>null</c> = no strip under the pointer) and returns the
    /// held target.
    /// </summary>
    public object? Update(long nowMs, object? candidate)
    {
        // Reference equality is used, so a distinct but equal object counts as a new candidate.
        if (candidate is not null && candidate == Current)
        {
            _leaving = false;
            _pending = null;
            return Current;
        }

        if (candidate is null)
        {
            // Losing the pointer cancels any pending dwell, so a new candidate has to restart its
            // wait.
            _pending = null;
            if (Current is null)
            {
                return null;
            }

            if (!_leaving)
            {
                _leaving = true;
                // The grace clock starts on the first empty update only; further empty updates do
                // not extend it.
                _leavingSince = nowMs;
            }

            // Example with the 160 ms default: left at 1000, still held at 1150, dropped at 1160.
            if (nowMs - _leavingSince < LeaveGraceMs)
            {
                return Current;
            }

            _leaving = false;
            Current = null;
            return null;
        }

        // Switching to a different candidate restarts the dwell from now.
        if (candidate != _pending)
        {
            _pending = candidate;
            _pendingSince = nowMs;
        }

        // Example with the 90 ms default: first seen at 500, wins at 590; until then the old
        // target is still reported.
        if (nowMs - _pendingSince < EnterDwellMs)
        {
            return Current;
        }

        _pending = null;
        _leaving = false;
        Current = candidate;
        return Current;
    }

    /// <summary>Forgets everything — a new drag starts from no target.</summary>
    public void Reset()
    {
        // Timestamps are not cleared; they are always rewritten before they are read again.
        Current = null;
        _pending = null;
        _leaving = false;
    }
}
