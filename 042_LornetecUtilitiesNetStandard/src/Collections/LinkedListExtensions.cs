namespace Lornetec.Utilities.NetStandard.Collections;

public static class LinkedListExtensions
{
    /// <summary>
    /// Adds each item to the front in turn, so the items end up in reverse order before the
    /// existing ones: [a, b] added to [c] gives [b, a, c]. Joining two paths that start at the same
    /// point this way gives one continuous path.
    /// </summary>
    public static void AddRangeFirst<T>(this LinkedList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            list.AddFirst(item);
        }
    }

    /// <summary>
    /// Appends the items in their order.
    /// </summary>
    public static void AddRangeLast<T>(this LinkedList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            list.AddLast(item);
        }
    }
}
