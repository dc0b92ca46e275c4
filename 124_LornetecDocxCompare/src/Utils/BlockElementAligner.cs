/*
 * Pairs elements of two lists by diffing their string forms. A first maximal non-crossing matching
 * is filtered by the caller's sufficiency test and yielded. When crossings are allowed, further
 * layers rerun the same matching on the still-unmatched elements. Results stream lazily, so no
 * work happens until the sequence is enumerated.
 */
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Utils
{
    /// <summary>
    /// Aligns (matches) elements in a list with matching elements in another list.
    /// </summary>
    internal static class BlockElementAligner
    {
        public static IEnumerable<Match<T>> AlignElements<T>(
            IList<T> leftElements,
            IList<T> rightElements,
            Func<T, string> stringify,
            Func<MatchingEdge, bool> sufficientMatch,
            bool allowCrossings = false,
            int maxLayers = int.MaxValue)
        {
            // With either list empty nothing can pair, so the sequence ends at once.
            if (leftElements.Count == 0 || rightElements.Count == 0)
                yield break;

            var lhs = leftElements.Select(stringify).ToList();
            var rhs = rightElements.Select(stringify).ToList();

            List<MatchingEdge> nonCrossingMatching =
                StringDiffMatching.FindMaximalNonCrossingMatching(lhs, rhs).Where(sufficientMatch).ToList();

            foreach (MatchingEdge match in nonCrossingMatching)
            {
                yield return new Match<T>(leftElements[match.LeftIndex], rightElements[match.RightIndex]);
            }

            if (!allowCrossings)
                yield break;

            // Indices of elements the first pass left unmatched; later layers index into these
            // lists, not the originals.
            List<int> leftIndices = Enumerable.Range(0, leftElements.Count)
                .Except(nonCrossingMatching.Select(m => m.LeftIndex))
                .ToList();

            List<int> rightIndices = Enumerable.Range(0, rightElements.Count)
                .Except(nonCrossingMatching.Select(m => m.RightIndex))
                .ToList();

            int iter = 1;
            // The first pass counts as layer one, so maxLayers 1 yields only that pass, and
            // maxLayers 3 allows two crossing layers.
            while (iter < maxLayers && leftIndices.Count > 0 && rightIndices.Count > 0)
            {
                var lhsi = leftIndices.Select(idx => lhs[idx]);
                var rhsi = rightIndices.Select(idx => rhs[idx]);

                var nextCrossingMatching = StringDiffMatching.FindMaximalNonCrossingMatching(lhsi, rhsi)
                    .Where(sufficientMatch)
                    .ToList();

                // A layer with no sufficient edge ends the loop, since the remaining index lists
                // would not change.
                if (nextCrossingMatching.Count == 0)
                    yield break;

                foreach (MatchingEdge match in nextCrossingMatching)
                {
                    // Edge indices are positions in the reduced lists, so they map back through
                    // the index lists: with leftIndices [1, 4], LeftIndex 1 means element 4.
                    yield return new Match<T>(leftElements[leftIndices[match.LeftIndex]], rightElements[rightIndices[match.RightIndex]]);
                }

                // Rebuilds the remaining index lists from this layer's matched positions before
                // the next layer.
                leftIndices = leftIndices.ExceptIndices(nextCrossingMatching.Select(m => m.LeftIndex)).ToList();
                rightIndices = rightIndices.ExceptIndices(nextCrossingMatching.Select(m => m.RightIndex)).ToList();

                iter++;
            }
        }

        public record struct Match<T>(T Left, T Right);
    }
}
