using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Utilities.NetStandard
{
    public static partial class HashingHelper
    {
        /// <summary>
        /// Combines the hash codes of the items in order; a null item counts as 0.
        /// </summary>
        public static int CombineHashables(IEnumerable<object?> items) =>
            items.Select(item => item?.GetHashCode() ?? 0).CombineHashes();
    }
}
