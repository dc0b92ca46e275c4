namespace Lornetec.Utilities.NetStandard
{
    /// <summary>One of the two documents of a comparison: Left is the original, Right the modified.</summary>
    public enum Side
    {
        Left,
        Right,
    }

    public static class SideExtensions
    {
        public static Side OtherSide(this Side side)
        {
            return side == Side.Left ? Side.Right : Side.Left;
        }

        /// <summary>Picks the value belonging to <paramref name="side"/>.</summary>
        public static T Select<T>(this Side side, T left, T right)
        {
            return side == Side.Left ? left : right;
        }
    }
}
