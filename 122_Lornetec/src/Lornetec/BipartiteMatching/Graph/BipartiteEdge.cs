using System;
using System.Collections.Generic;

namespace Lornetec.BipartiteMatching.Graph
{
    /// <summary>
    /// Native solvers receive this struct by value. Its layout of three ints in declaration order
    /// (Left, Right, Cost) must not change, and no fields may be added or reordered.
    /// </summary>
    public readonly struct BipartiteEdge : IEquatable<BipartiteEdge>
    {
        /// <summary>
        /// Create a bipartite edge in the specified direction with the given integer cost.
        /// </summary>
        /// <param name="Left">Left hand side node</param>
        /// <param name="Right">Right hand side node</param>
        /// <param name="Cost">Arbitrary cost of edge</param>
        public BipartiteEdge(int Left, int Right, int Cost)
        {
            this.Left = Left;
            this.Right = Right;
            this.Cost = Cost;
        }

        /// <summary>
        /// Left hand side node.
        /// </summary>
        public int Left { get; init; }

        /// <summary>
        /// Right hand side node.
        /// </summary>
        public int Right { get; init; }

        /// <summary>
        /// Cost of matching me.
        /// </summary>
        public int Cost { get; init; }

        public override string ToString()
        {
            return $"BipartiteEdge(left: {Left}, right: {Right}, cost: {Cost})";
        }

        public static bool operator !=(BipartiteEdge left, BipartiteEdge right)
            => !(left == right);

        public static bool operator ==(BipartiteEdge left, BipartiteEdge right)
            => left.Equals(right);

        /// <summary>
        /// This uses the same three fields as Equals, so equal edges always hash equally.
        /// </summary>
        public override int GetHashCode()
            => (EqualityComparer<int>.Default.GetHashCode(Left)
                * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Right))
                * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Cost);

        public override bool Equals(object obj)
            => obj is BipartiteEdge && Equals((BipartiteEdge)obj);

        public bool Equals(BipartiteEdge other)
            => EqualityComparer<int>.Default.Equals(Left, other.Left) && EqualityComparer<int>.Default.Equals(Right, other.Right) && EqualityComparer<int>.Default.Equals(Cost, other.Cost);

        /// <summary>
        /// MatchingEdge.From deconstructs Cost as the matched text length.
        /// </summary>
        public void Deconstruct(out int Left, out int Right, out int Cost)
        {
            Left = this.Left;
            Right = this.Right;
            Cost = this.Cost;
        }
    }
}
