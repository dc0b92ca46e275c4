/*
 * Wraps a Change so cleanup steps can grow or shrink it at either end while recording the total
 * shift applied to each end. From starts with both adjustments at zero, each Expand call returns a
 * new instance with the added amount, and ToChange turns it back into a plain Change without the
 * adjustments.
 */
using System;

namespace Lornetec.CDiff.LocalCleanup
{
    internal class AdjustedChange
    {
        private readonly ChangeType type;
        private readonly int leftPos;
        private readonly int rightPos;
        private readonly int length;
        private readonly int moveId;
        private readonly int leftAdjustment;
        private readonly int rightAdjustment;

        public ChangeType Type { get { return type; } }

        public int LeftPos { get { return leftPos; } }

        public int RightPos { get { return rightPos; } }

        public int Length { get { return length; } }

        public int MoveId { get { return moveId; } }

        public int LeftAdjustment { get { return leftAdjustment; } }

        public int RightAdjustment { get { return rightAdjustment; } }

        private AdjustedChange(
            ChangeType type, 
            int leftPos, 
            int rightPos, 
            int length, 
            int moveId,
            int leftAdjustment = 0,
            int rightAdjustment = 0)
        {
            this.type = type;
            this.leftPos = leftPos;
            this.rightPos = rightPos;
            this.length = length;
            this.moveId = moveId;
            this.leftAdjustment = leftAdjustment;
            this.rightAdjustment = rightAdjustment;
        }

        public static AdjustedChange From(Change change)
        {
            return new AdjustedChange(change.Type, change.LeftPos, change.RightPos, change.Length, change.MoveId);
        }

        public Change ToChange()
        {
            // The adjustment totals are not carried into the Change; only the current positions
            // and length are.
            return new Change(this.Type, this.LeftPos, this.RightPos, this.Length, this.MoveId);
        }

        public AdjustedChange ExpandLeft(int adjustment)
        {
            // Only one side keeps a position: a Cut moves its left start back and sets the right
            // to -1, while any other type does the reverse. Example: Cut at LeftPos 10, Length 4,
            // adjustment 2 gives LeftPos 8, Length 6, LeftAdjustment 2.
            var newLeftPos = Type == ChangeType.Cut ? LeftPos - adjustment : -1;
            var newRightPos = Type == ChangeType.Cut ? -1 : RightPos - adjustment;
            var newLength = Length + adjustment;

            // A negative adjustment can use up the whole change, e.g. Length 3 with -3, and null
            // is returned, so callers must check for it.
            if (newLength <= 0)
            {
                return null;
            }

            return new AdjustedChange(
                Type,
                newLeftPos,
                newRightPos,
                newLength,
                MoveId,
                LeftAdjustment + adjustment,
                RightAdjustment);
        }

        public AdjustedChange ExpandRight(int adjustment)
        {
            // Positions stay as they are because only the end moves.
            var newLength = Length + adjustment;

            if (newLength <= 0)
            {
                return null;
            }

            return new AdjustedChange(
                Type,
                LeftPos,
                RightPos,
                newLength,
                MoveId,
                LeftAdjustment,
                RightAdjustment + adjustment);
        }
    }
}
