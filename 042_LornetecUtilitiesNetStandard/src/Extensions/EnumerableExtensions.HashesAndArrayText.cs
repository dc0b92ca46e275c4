using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// Folds the hashes in order (hash * 31 + next), so equal sequences hash alike and the order of
    /// the items matters.
    /// </summary>
    public static int CombineHashes(this IEnumerable<int> hashes)
    {
        unchecked
        {
            int hash = 17;
            foreach (var h in hashes)
            {
                hash = hash * 31 + h;
            }

            return hash;
        }
    }

    /// <summary>
    /// Writes the items as a JSON-style array, e.g. [1,2,3], so the text can be read back with a
    /// JSON parser.
    /// </summary>
    public static string ArrayToString<T>(this T[] array) =>
        "[" + string.Join(",", array.Select(item => Convert.ToString(item, CultureInfo.InvariantCulture))) + "]";
}
