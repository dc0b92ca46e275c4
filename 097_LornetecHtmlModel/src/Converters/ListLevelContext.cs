/*
 * Records the nesting path of list types, outermost first, with MarkerLevel as the depth.
 * Instances are never changed: each Next method copies the path with one level appended.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Html.Model.Converters;

internal sealed class ListLevelContext
{
    public enum ListType { Ordered, Unordered }

    private readonly List<ListType> context;

    private ListLevelContext(IEnumerable<ListType> context)
    {
        this.context = context.ToList();
    }

    private ListLevelContext(ListType type)
    {
        this.context = new List<ListType> { type };
    }

    public IReadOnlyList<ListType> Context => context;

    public int MarkerLevel => context.Count;

    public static ListLevelContext Ordered() => new ListLevelContext(ListType.Ordered);

    public static ListLevelContext Unordered() => new ListLevelContext(ListType.Unordered);

    /// <summary>
    /// Builds a path of depth unordered levels; for depth 3, MarkerLevel is 3, and depth 0 gives an
    /// empty path.
    /// </summary>
    public static ListLevelContext Unordered(int depth) => new ListLevelContext(Enumerable.Repeat(ListType.Unordered, depth));

    public ListLevelContext NextOrdered() => new ListLevelContext(context.Append(ListType.Ordered));

    public ListLevelContext NextUnordered() => new ListLevelContext(context.Append(ListType.Unordered));
}
