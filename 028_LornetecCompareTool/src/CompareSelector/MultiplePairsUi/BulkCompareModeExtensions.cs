using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    public static class BulkCompareModeExtensions
    {
        /// <summary>
        /// What kind of multiple-pairs gesture the user just made, based purely on
        /// which sides are now selected.
        /// </summary>
        /// <remarks>
        /// Giving the collection of pairs a double-side selection (or no selection at all)
        /// surfaces a malformed state ⇒ <see cref="BulkCompareMode.MultiplePairs"/>.
        /// </remarks>
        public static BulkCompareMode ToBulkCompareMode(this System.Collections.Generic.IEnumerable<FilePair> filePairs)
            => filePairs
                .Select(p => (left: p.LeftSide.IsFileSelected, right: p.RightSide.IsFileSelected))
                .ToBulkCompareMode();
        
        /// <summary>
        /// Suggest a bulk compare mode based on which side each pair's `File` is attached to.
        /// </summary>
        /// <remarks>
        /// Only a collection with exactly one file on a single side qualifies as
        /// <see cref="BulkCompareMode.MultipleOlder"/> or
        /// <see cref="BulkCompareMode.MultipleNewer"/>.
        /// </remarks>
        public static BulkCompareMode ToBulkCompareMode(
            this System.Collections.Generic.IEnumerable<(bool onLeft, bool onRight)> pairs)
        {
            // Materialize once, because the sequence is counted twice.
            var snapshot = pairs.AsList();
            // This counts pairs with a file on the left, not pairs with only a left file; a pair
            // selected on both sides adds to both counts.
            var onlyLeft = snapshot.Count(p => p.onLeft);
            var onlyRight = snapshot.Count(p => p.onRight);

            // Example: one left and three right gives MultipleNewer, three left and one right
            // gives MultipleOlder. One and one, zero and zero (empty input), or two and two all
            // fall to MultiplePairs.
            return (onlyLeft, onlyRight) switch
            {
                (1, > 1) => BulkCompareMode.MultipleNewer,
                (> 1, 1) => BulkCompareMode.MultipleOlder,
                _ => BulkCompareMode.MultiplePairs,
            };
        }
    }
}
