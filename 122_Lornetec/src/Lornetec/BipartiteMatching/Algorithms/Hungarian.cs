using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.BipartiteMatching.Graph;

namespace Lornetec.BipartiteMatching.Algorithms
{
    /// <summary>
    /// Hungarian Algorithm, or Kuhn-Munkres Algorithm.
    ///
    /// The algorithm solves the balanced assignment problem in cubic time
    /// complexity (for perfect matchings).
    /// </summary>
    public static class Hungarian
    {
        /// <summary>
        /// This uses the same bipartitematch library as HamiltonianPath.
        /// </summary>
        [DllImport("bipartitematch", EntryPoint = "HungarianMinimumWeightPerfectMatching")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeMinimumWeightPerfectMatching(int n, int edgeCount, [In] BipartiteEdge[] edges, [Out] int[] matching);

        /// <summary>
        /// Returns null when the native solver reports failure, otherwise the n-entry array it
        /// filled. Array inputs are passed without copying.
        /// </summary>
        public static int[]? MinimumWeightPerfectMatching(int n, IEnumerable<BipartiteEdge> edges)
        {
            var ri = edges is BipartiteEdge[] arr ? arr : edges.ToArray();
            var result = new int[n];

            bool ok = NativeMinimumWeightPerfectMatching(n, ri.Length, ri, result);

            if (!ok)
            {
                return null;
            }

            return result;
        }
    }
}
