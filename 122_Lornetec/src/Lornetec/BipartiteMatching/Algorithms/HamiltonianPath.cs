/*
 * Thin managed wrappers over two functions of the native bipartitematch library.
 * IdentifyPotentialSuccessors checks that the constraint array is n by n, allocates an n by n
 * result and lets native code fill it. MinimumWeightHamiltonianPath passes the edges as an array
 * with an output buffer of length n, and returns null when the native call reports failure.
 */
using Lornetec.BipartiteMatching.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lornetec.BipartiteMatching.Algorithms
{
    public static class HamiltonianPath
    {
        [DllImport("bipartitematch", EntryPoint = "IdentifyPotentialSuccessorsFromTopologicalConstraints")]
        private static extern void NativeIdentifyPotentialSuccessors(
            int nodeCount,
            [In] int[,] constraints,
            [Out] int[,] potentialSuccessors   // (nodeCount x nodeCount) result
        );

        [DllImport("bipartitematch", EntryPoint = "HungarianMinimumWeightHamiltonianPath")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeMinimumWeightHamiltonianPath(
            int n,
            int edgeCount,
            [In]  BipartiteEdge[] edges,
            [Out] int[] matchingOut            // length = n
        );

        /// <summary>
        /// Identify potential successors from topological constraints.
        /// </summary>
        public static int[,] IdentifyPotentialSuccessors(
            int n,
            int[,] topologicalConstraints)
        {
            // GetLength(0) counts rows and GetLength(1) counts columns, so a 3 by 4 array with n =
            // 3 is rejected before any native call.
            if (topologicalConstraints.GetLength(0) != n || topologicalConstraints.GetLength(1) != n)
            {
                throw new ArgumentOutOfRangeException(nameof(topologicalConstraints), "topologicalConstraints must be an n by n array.");
            }

            var result = new int[n, n];

            NativeIdentifyPotentialSuccessors(n, topologicalConstraints, result);

            return result;
        }

        public static int[]? MinimumWeightHamiltonianPath(int n, IEnumerable<BipartiteEdge> edges)
        {
            // An array argument is used as is; any other sequence is enumerated once into a new
            // array.
            var ri = edges is BipartiteEdge[] arr ? arr : edges.ToArray();
            var result = new int[n];

            bool ok = NativeMinimumWeightHamiltonianPath(n, ri.Length, ri, result);

            if (!ok)
            {
                return null;
            }

            return result;
        }
    }
}
