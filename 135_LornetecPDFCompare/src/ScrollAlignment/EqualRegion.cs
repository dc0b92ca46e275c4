/*
 * Pairs a page index and bounding rectangle on the left side with a page index and rectangle on
 * the right, all fixed when the instance is built.
 */
using Lornetec.PDF.Common.Primitives;
using System;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    [Serializable]
    public class EqualRegion
    {
        public readonly int LeftPageIndex;
        public readonly Rectangle LeftRawBoundingRectangle;
        public readonly int RightPageIndex;
        public readonly Rectangle RightRawBoundingRectangle;

        /// <summary>
        /// Stores the arguments as given, with no range checks; since the fields are readonly, a
        /// different region needs a new instance.
        /// </summary>
        public EqualRegion(int leftPageIndex, Rectangle leftRawBoundingRectangle, int rightPageIndex,
            Rectangle rightRawBoundingRectangle)
        {
            LeftPageIndex = leftPageIndex;
            LeftRawBoundingRectangle = leftRawBoundingRectangle;
            RightPageIndex = rightPageIndex;
            RightRawBoundingRectangle = rightRawBoundingRectangle;
        }
    }
}
