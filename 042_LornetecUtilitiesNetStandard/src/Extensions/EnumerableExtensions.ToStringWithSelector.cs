namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// The selected strings of the items joined with no separator; a null string adds nothing, so
    /// ["a", null, "b"] gives "ab".
    /// </summary>
    public static string ToString<T>(this IEnumerable<T> items, Func<T, string> selector) =>
        string.Concat(items.Select(selector));
}
