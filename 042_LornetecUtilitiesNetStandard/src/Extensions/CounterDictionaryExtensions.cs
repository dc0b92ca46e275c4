namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Counting on a plain dictionary of counts (as made by ToCounter): a key is present exactly while
/// its count is above zero, so Count is the number of distinct keys counted.
/// </summary>
public static class CounterDictionaryExtensions
{
    /// <summary>Counts the key once more and returns its new count.</summary>
    public static int Add<T>(this Dictionary<T, int> counter, T key)
        where T : notnull
    {
        counter.TryGetValue(key, out var count);
        return counter[key] = count + 1;
    }

    /// <summary>Counts the key once less, dropping it at zero, and returns its new count.</summary>
    public static int RemoveOne<T>(this Dictionary<T, int> counter, T key)
        where T : notnull
    {
        if (!counter.TryGetValue(key, out var count))
        {
            return 0;
        }

        if (count <= 1)
        {
            counter.Remove(key);
            return 0;
        }

        return counter[key] = count - 1;
    }
}
