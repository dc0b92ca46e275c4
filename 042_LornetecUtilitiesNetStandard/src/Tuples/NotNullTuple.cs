namespace Lornetec.Utilities.NetStandard.Tuples;

/// <summary>
/// A pair whose items are never null; the constructor throws ArgumentNullException otherwise.
/// </summary>
public sealed record NotNullTuple<T1, T2>
{
    public NotNullTuple(T1 item1, T2 item2)
    {
        Item1 = item1 ?? throw new ArgumentNullException(nameof(item1));
        Item2 = item2 ?? throw new ArgumentNullException(nameof(item2));
    }

    public T1 Item1 { get; }
    public T2 Item2 { get; }

    public void Deconstruct(out T1 item1, out T2 item2)
    {
        item1 = Item1;
        item2 = Item2;
    }
}

public static class NotNullTuple
{
    public static NotNullTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) => new(item1, item2);
}
