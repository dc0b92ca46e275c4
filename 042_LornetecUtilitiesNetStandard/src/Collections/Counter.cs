namespace Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// Counts occurrences of keys, like Python's Counter. A missing key reads as 0, so
/// counter[key]++ works on first sight of a key.
/// </summary>
public class Counter<T> : DefaultDictionary<T, int>
    where T : notnull
{
    public Counter()
        : base(_ => 0)
    {
    }

    public Counter(IEnumerable<T> items)
        : this()
    {
        Add(items);
    }

    public void Add(T item) => this[item]++;

    public void Add(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    /// <summary>
    /// Keys by count, highest first; keys with equal counts keep the order they were first seen.
    /// </summary>
    public IEnumerable<KeyValuePair<T, int>> MostCommon() => this.OrderByDescending(pair => pair.Value);
}
