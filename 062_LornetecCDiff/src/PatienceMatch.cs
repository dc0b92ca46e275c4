/*
 * Holds one matched pair of positions, Left in the left sequence and Right in the right, as
 * PatienceDiff produces them; two matches are equal only when both positions agree.
 */
using System;

namespace Lornetec.CDiff
{
    public readonly struct PatienceMatch : IEquatable<PatienceMatch>
    {
        public int Left { get; }
        public int Right { get; }

        public PatienceMatch(int left, int right)
        {
            Left = left;
            Right = right;
        }

        public bool Equals(PatienceMatch other)
        {
            return Left == other.Left && Right == other.Right;
        }

        public override bool Equals(object obj)
        {
            return obj is PatienceMatch other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap on overflow instead of throwing in a
                // checked build.
                return (Left * 397) ^ Right;
            }
        }

        public static bool operator ==(PatienceMatch left, PatienceMatch right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PatienceMatch left, PatienceMatch right)
        {
            return !left.Equals(right);
        }
    }
}
