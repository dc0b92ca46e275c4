namespace Lornetec.Utilities.NetStandard.Ranges;

/// <summary>
/// A half-open span [Start, End) of positions, e.g. character offsets [0,2) for "ab".
/// </summary>
public class Range<T>
{
    public Range(T start, T end)
    {
        Start = start;
        End = end;
    }

    public T Start { get; }

    public T End { get; }
}

/// <summary>
/// A span [Start, End) tagged with a value, e.g. the index of the line or the portion it covers.
/// </summary>
public class Range<T, TValue> : Range<T>
{
    public Range(T start, T end, TValue value)
        : base(start, end)
    {
        Value = value;
    }

    public Range(Range<T> range, TValue value)
        : this(range.Start, range.End, value)
    {
    }

    public TValue Value { get; }
}

/// <summary>
/// Non-generic entry point; callers alias it (it shares its name with System.Range).
/// </summary>
public static class Range
{
    public static Range<T> Create<T>(T start, T end) => new(start, end);
}
