/*
 * Marks a deletion point on a page; its validation comes from the DelInsMark constructor.
 */
using System;
using System.Runtime.Serialization;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    [DataContract]
    [Serializable]
    public class DeletionMark : DelInsMark
    {
        public DeletionMark(int pageIndex, float[] point)
            : base(pageIndex, point)
        {
        }

        public static DeletionMark From(int pageIndex, float[] point)
        {
            return new DeletionMark(pageIndex, point);
        }

        public override DelInsMark Translate(float x, float y)
        {
            // Returns a new mark on the same page and leaves this one unchanged: (10, 20)
            // translated by (5, -2) becomes (15, 18).
            return new DeletionMark(PageIndex, new[] {Point[0] + x, Point[1] + y});
        }

        public override string ToString()
        {
            return $"{nameof(DeletionMark)}[{PageIndex}][{Point[0]};{Point[1]}]";
        }
    }
}
