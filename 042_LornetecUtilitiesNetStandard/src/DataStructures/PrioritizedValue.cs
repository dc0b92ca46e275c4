namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>A value together with the priority it is queued under.</summary>
public readonly struct PrioritizedValue<TPriority, TValue>
{
    public PrioritizedValue(TPriority priority, TValue value)
    {
        Priority = priority;
        Value = value;
    }

    public TPriority Priority { get; }

    public TValue Value { get; }

    public override string ToString() => $"{Value} @ {Priority}";
}
