namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The structural-sharing mapper for the frame tree's post-materialize rewrites, such as
/// <see cref="FrameReflowResolver"/> and <see cref="FramePostProcessor"/>. Each pass returns its
/// input collection unchanged when the rewrite touched nothing, so callers can compare frame
/// references directly instead of walking content.
/// </summary>
internal static class FrameRewrite
{
    /// <summary>
    /// One level of a rewrite: when <paramref name="rewrite"/> maps every item to itself the input
    /// list is returned; otherwise a new list holds the mapped items, untouched siblings keeping
    /// their shared frames.
    /// </summary>
    public static IReadOnlyList<T> List<T>(IReadOnlyList<T> items, Func<T, T> rewrite)
        where T : class
    {
        List<T>? rebuilt = null;
        for (int index = 0; index < items.Count; index++)
        {
            T mapped = rewrite(items[index]);
            // Unchanged items are compared by reference; an equal but new instance counts as a
            // change.
            if (!ReferenceEquals(mapped, items[index]))
                (rebuilt ??= [.. items.Take(index)]).Add(mapped);
            else
                rebuilt?.Add(mapped);
        }
        // When no item changed the input list itself comes back, which is what callers test with
        // ReferenceEquals.
        return rebuilt ?? items;
    }
}
