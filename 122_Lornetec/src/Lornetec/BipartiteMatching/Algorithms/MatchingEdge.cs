using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;

namespace Lornetec.BipartiteMatching.Algorithms
{
    public struct MatchingEdge
    {
        /// <summary>
        /// Index (row) in the cost matrix of the left-hand side of the match (ie
        /// the index of the first item)
        /// </summary>
        public readonly int LeftIndex { get; }

        /// <summary>
        /// Index (column) in the cost matrix of the right-hand side of the match
        /// (ie the index of the second item)
        /// </summary>
        public readonly int RightIndex { get; }

        /// <summary>
        /// Length of the element in the left matrix.
        /// </summary>
        public readonly int LeftTextLen { get; }

        /// <summary>
        /// Length of the element in the right matrix.
        /// </summary>
        public readonly int RightTextLen { get; }

        /// <summary>
        /// Length of the match (ie. common substring), from the compare. 
        /// </summary>
        public readonly int MatchingTextLen { get; }

        public MatchingEdge(int leftIndex, int rightIndex, int leftTextLen, int rightTextLen, int matchingTextLen)
        {
            LeftIndex = leftIndex;
            RightIndex = rightIndex;
            LeftTextLen = leftTextLen;
            RightTextLen = rightTextLen;
            MatchingTextLen = matchingTextLen;
        }

        /// <summary>
        /// The edge's Cost is read as the match length, so only edges whose Cost is the
        /// common-substring length fit here. Left and Right must be valid indices into left and
        /// right, and the text lengths are taken from those strings.
        /// </summary>
        public static MatchingEdge From(
            BipartiteEdge edge,
            IReadOnlyList<string> left,
            IReadOnlyList<string> right)
        {
            var (i, j, matchLen) = edge;
            return new(i, j, left[i].Length, right[j].Length, matchLen);
        }
    }
}
