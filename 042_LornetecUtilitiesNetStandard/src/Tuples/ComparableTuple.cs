/*
 * Holds a pair of values that sorts lexicographically: Item1 decides, and Item2 breaks ties, both
 * through the default comparers, while equality and hashing use both items so equal pairs hash
 * alike; the static Create lets the compiler infer the type arguments.
 */
namespace Lornetec.Utilities.NetStandard.Tuples;

/// <summary>A pair ordered by Item1, then by Item2.</summary>
public readonly struct ComparableTuple<T1, T2> : IComparable<ComparableTuple<T1, T2>>, IEquatable<ComparableTuple<T1, T2>>
{
    public readonly T1 Item1;
    public readonly T2 Item2;

    public ComparableTuple(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }

    public int CompareTo(ComparableTuple<T1, T2> other)
    {
        // Example: (1, "b") against (1, "a") compares Item1 as 0, so Item2 decides and the result
        // is positive.
        var comparison = Comparer<T1>.Default.Compare(Item1, other.Item1);
        return comparison != 0 ? comparison : Comparer<T2>.Default.Compare(Item2, other.Item2);
    }

    public bool Equals(ComparableTuple<T1, T2> other) =>
        EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2);

    public override bool Equals(object obj) => obj is ComparableTuple<T1, T2> other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Item1, Item2);

    public override string ToString() => $"({Item1}, {Item2})";
}

public static class ComparableTuple
{
    public static ComparableTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) => new ComparableTuple<T1, T2>(item1, item2);
}
