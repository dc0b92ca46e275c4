namespace Lornetec.CDiff
{
    /// <summary>
    /// Describes one change between the two sides. Every field is set once in the constructor and
    /// never changed afterwards.
    /// </summary>
    internal readonly struct Change
    {
        public readonly ChangeType Type;
        public readonly int LeftPos;
        public readonly int RightPos;
        public readonly int Length;
        public readonly int MoveId;

        public Change(ChangeType type, int leftPos, int rightPos, int length,
                             int moveId)
        {
            this.Type = type;
            this.LeftPos = leftPos;
            this.RightPos = rightPos;
            this.Length = length;
            this.MoveId = moveId;
        }

        /// <summary>
        /// A change that belongs to no move, such as the Match anchors handed to the native move finder.
        /// </summary>
        public Change(ChangeType type, int leftPos, int rightPos, int length)
            : this(type, leftPos, rightPos, length, 0)
        {
        }
    }
}
