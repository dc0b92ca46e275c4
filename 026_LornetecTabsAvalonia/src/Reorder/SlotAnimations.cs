namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// A scalar that eases toward its target: Avalonia's Animation package is
/// not referenced, so every live-order strip animates hand-rolled. The per-frame motor is the
/// reorder presenter's render loop (see <c>TabsControl.LiveReorder.cs</c>): it calls Tick every
/// frame, reads Current to drive the shifting, and keeps ticking until IsSettled.
/// </summary>
/// <remarks>Double, not float — approved additional cost.</remarks>
internal struct EasedDouble
{
    private double _from;
    private double _to;
    private double _elapsedMs;
    private double _durationMs;

    /// <summary>Starts settled at <paramref name="value"/> — a fresh slot appears in place, it does not glide in from zero.</summary>
    /// <param name="value">The value the scalar starts, and stays, at.</param>
    public EasedDouble(double value)
    {
        _from = value;
        _to = value;
        _elapsedMs = 0;
        _durationMs = 0;
    }

    /// <summary>Where the scalar is heading (the value it settles at).</summary>
    public double Target => _to;

    /// <summary>True once it has reached the target — the motor may stop ticking it.</summary>
    public bool IsSettled => _elapsedMs >= _durationMs;

    /// <summary>The value right now — between the old and the new target while travelling.</summary>
    public double Current
    {
        get
        {
            if (IsSettled)
            {
                return _to;
            }

            // Example: 0 to 100 at t = 0.5 gives 100 × (1 − 0.125) = 87.5.
            return _from + ((_to - _from) * CubicEaseOut(_elapsedMs / _durationMs));
        }
    }

    /// <summary>Jumps to <paramref name="value"/> with no travel — used while parked and on insert.</summary>
    /// <param name="value">The value to settle at immediately.</param>
    public void SnapTo(double value)
    {
        _from = value;
        _to = value;
        _elapsedMs = 0;
        _durationMs = 0;
    }

    /// <summary>Starts easing toward <paramref name="value"/> over <paramref name="durationMs"/>.</summary>
    /// <param name="value">The new target; a no-op when it equals the current target.</param>
    /// <param name="durationMs">Milliseconds the ease takes.</param>
    public void AnimateTo(double value, double durationMs)
    {
        // Re-aiming at the same target keeps the ease running instead of restarting its clock on
        // every layout pass.
        if (NearlyEquals(value, _to))
        {
            return;
        }

        // Starting from Current rather than the old start means a redirected ease begins where the
        // slot visibly is.
        _from = Current;
        _to = value;
        _elapsedMs = 0;
        // A zero or negative duration leaves the scalar settled, so Current jumps straight to the
        // new value.
        _durationMs = Math.Max(0.0, durationMs);
    }

    /// <summary>Advances the ease by one frame's elapsed time.</summary>
    /// <param name="dtMs">Milliseconds since the last frame; ignored once settled.</param>
    public void Tick(double dtMs)
    {
        if (dtMs <= 0 || IsSettled)
        {
            return;
        }

        // Clamped at the duration so IsSettled turns true exactly and Current reports the target.
        _elapsedMs = Math.Min(_elapsedMs + dtMs, _durationMs);
    }

    /// <summary>
    /// Visual nicety at ε well below 0.5 px: float cast error alone may not keep an ease
    /// spinning, and a stray fraction is invisible at the pixel grid.
    /// </summary>
    /// <param name="a">One scalar.</param>
    /// <param name="b">The other scalar.</param>
    public static bool NearlyEquals(double a, double b) => Math.Abs(a - b) < 0.01;

    // Cubic ease-out.
    private static double CubicEaseOut(double t)
    {
        // The clamp keeps a rounding overshoot from easing past the target.
        var u = Math.Clamp(t, 0, 1);
        var inverted = 1.0 - u;
        return 1.0 - (inverted * inverted * inverted);
    }
}

/// <summary>
/// Eased x/width pairs for the strip slots — two scalars per slot. The render loop ticks the
/// animator and reads each slot's Current to offset its container while it travels.
/// </summary>
/// <remarks>Double, not float — approved additional cost.</remarks>
internal sealed class SlotAnimator
{
    /// <summary>
    /// Tuples of structs are copied out, changed and written back; changing a read copy would be
    /// lost.
    /// </summary>
    private readonly List<(EasedDouble X, EasedDouble Width)> _slots = [];

    /// <param name="durationMs">Millisecs.</param>
    public SlotAnimator(double durationMs = 180) => DurationMs = durationMs;

    /// <summary>Millisecs.</summary>
    public double DurationMs { get; }

    /// <summary>Number of slots.</summary>
    public int Count => _slots.Count;

    /// <summary>Loop stops once it is true.</summary>
    public bool IsSettled
    {
        get
        {
            // An empty animator counts as settled, so the render loop stops with no slots.
            foreach (var (x, width) in _slots)
            {
                if (!x.IsSettled || !width.IsSettled)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>Eased layout value the loop feeds to X and the sweeps read.</summary>
    /// <param name="index">Slot index.</param>
    public TabSlot Current(int index)
    {
        var slot = _slots[index];
        return new TabSlot(slot.X.Current, slot.Width.Current);
    }

    /// <summary>Target layout value the slot is easing toward.</summary>
    /// <param name="index">Slot index.</param>
    public TabSlot Target(int index)
    {
        var slot = _slots[index];
        return new TabSlot(slot.X.Target, slot.Width.Target);
    }

    /// <summary>
    /// True once the slot is at its target — the loop stops once every slot is, so
    /// a slot refused mid-travel keeps easing to its restored target on its own.
    /// </summary>
    /// <param name="index">Slot index.</param>
    public bool IsSlotSettled(int index)
    {
        var slot = _slots[index];
        return slot.X.IsSettled && slot.Width.IsSettled;
    }

    /// <summary>Eases the slot toward its fresh layout value over the animator's duration.</summary>
    /// <param name="index">Slot index.</param>
    /// <param name="target">The slot's target layout value.</param>
    public void AnimateTo(int index, TabSlot target)
    {
        var slot = _slots[index];
        slot.X.AnimateTo(target.X, DurationMs);
        slot.Width.AnimateTo(target.Width, DurationMs);
        // The write-back is required because the slot read above is a copy.
        _slots[index] = slot;
    }

    /// <summary>Jumps the slot to <paramref name="value"/> with no travel — parked slots, and inserted ones.</summary>
    /// <param name="index">Slot index.</param>
    /// <param name="value">The slot's settled layout.</param>
    public void SnapTo(int index, TabSlot value)
    {
        var slot = _slots[index];
        slot.X.SnapTo(value.X);
        slot.Width.SnapTo(value.Width);
        _slots[index] = slot;
    }

    /// <summary>Appends a slot already settled at <paramref name="value"/> — a newly mounted ghost starts in place.</summary>
    /// <param name="value">The slot's settled layout.</param>
    public void Add(TabSlot value) => _slots.Add((new(value.X), new(value.Width)));

    /// <summary>
    /// Reindexes in lockstep with a committed move: slot i then continues
    /// the tween of the source it landed on instead of restarting from a snapped value, so live
    /// order changes read as one motion.
    /// </summary>
    public void Remap(ReadOnlySpan<int> sourceIndices)
    {
        // Example: sourceIndices {2, 0, 1} moves old slot 2 to the front, each keeping its
        // in-flight ease.
        var remapped = new (EasedDouble X, EasedDouble Width)[sourceIndices.Length];
        for (var i = 0; i < sourceIndices.Length; i++)
        {
            var source = sourceIndices[i];
            // An out-of-range source, such as -1, gives a default slot settled at zero width and
            // position.
            remapped[i] = source >= 0 && source < _slots.Count ? _slots[source] : default;
        }

        _slots.Clear();
        _slots.AddRange(remapped);
    }

    /// <summary>Advances every slot's Current toward its Target by one frame's elapsed time.</summary>
    /// <param name="dtMs">Milliseconds since the last frame; no-op at or below zero.</param>
    public void Tick(double dtMs)
    {
        if (dtMs <= 0)
        {
            return;
        }

        for (var i = 0; i < _slots.Count; i++)
        {
            var slot = _slots[i];
            slot.X.Tick(dtMs);
            slot.Width.Tick(dtMs);
            _slots[i] = slot;
        }
    }
}
