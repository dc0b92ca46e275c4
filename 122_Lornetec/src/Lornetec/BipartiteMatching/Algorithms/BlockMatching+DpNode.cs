/*
 * A mutable value record for the dynamic programming table in FindOptimalAlignment. Each entry
 * pairs the best alignment cost reached at one edge with a back-link to the previously chosen
 * edge, and a flag saying whether this edge itself is chosen. Equality, hashing and deconstruction
 * compare or expose all three fields together.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Lornetec.BipartiteMatching.Algorithms
{
    public static partial class BlockMatching
    {
        private struct DpNode : IEquatable<DpNode>
        {
            /// <summary>
            /// Running total. For a chosen edge it is the edge's cost plus the cost at its
            /// transparent predecessor; otherwise it is copied from the node before.
            /// </summary>
            private int cost;
            /// <summary>
            /// Index into the same list of the prior chosen edge, or -1, which ends the back-walk
            /// that collects the alignment.
            /// </summary>
            private int previous;
            private bool isBest;

            public DpNode(int Cost, int Previous, bool IsBest)
            {
                cost = Cost;
                previous = Previous;
                isBest = IsBest;
            }

            public int GetCost() => cost;

            public void SetCost(int value) => cost = value;

            public int GetPrevious() => previous;

            public void SetPrevious(int value) => previous = value;

            public bool GetIsBest() => isBest;

            public void SetIsBest(bool value) => isBest = value;

            public override string ToString()
            {
                var builder = new StringBuilder();

                builder.Append("Node");
                builder.Append(" { ");

                // PrintMembers always returns true, so the output looks like "Node { Cost = 5,
                // Previous = -1, IsBest = True }".
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }

                builder.Append('}');

                return builder.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Cost = ");
                builder.Append(GetCost().ToString());
                builder.Append(", Previous = ");
                builder.Append(GetPrevious().ToString());
                builder.Append(", IsBest = ");
                builder.Append(GetIsBest().ToString());
                return true;
            }

            public static bool operator !=(DpNode left, DpNode right)
                => !(left == right);

            public static bool operator ==(DpNode left, DpNode right)
                => left.Equals(right);

            /// <summary>
            /// Combines the three field hashes in order; the products may wrap around without error
            /// in the default unchecked context.
            /// </summary>
            public override int GetHashCode()
                => (EqualityComparer<int>.Default.GetHashCode(cost)
                    * -1521134295 + EqualityComparer<int>.Default.GetHashCode(previous))
                    * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(isBest);

            public override bool Equals(object obj)
                => obj is DpNode && Equals((DpNode)obj);

            public bool Equals(DpNode other)
                => EqualityComparer<int>.Default.Equals(cost, other.cost) && EqualityComparer<int>.Default.Equals(previous, other.previous) && EqualityComparer<bool>.Default.Equals(isBest, other.isBest);

            public void Deconstruct(out int Cost, out int Previous, out bool IsBest)
            {
                Cost = GetCost();
                Previous = GetPrevious();
                IsBest = GetIsBest();
            }
        }
    }
}
