namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    /// <summary>What a sweep-line event stands for: an interval opening or closing, or a horizontal obstacle.</summary>
    internal enum SweepLineNodeType
    {
        StartOpen,
        EndOpen,
        HorizontalObstacle
    }

    /// <summary>
    /// One event of the vertical sweep in <see cref="PotentialPairSplitter"/>: the potential pair or
    /// obstacle it belongs to, where it lies, and what it does there.
    /// </summary>
    internal readonly struct SweepLineNode
    {
        public SweepLineNode(int index, double position, SweepLineNodeType type)
        {
            Index = index;
            Position = position;
            Type = type;
        }

        /// <summary>The potential pair's key, or the obstacle's position in the obstacle list.</summary>
        public int Index { get; }

        public double Position { get; }

        public SweepLineNodeType Type { get; }
    }
}
