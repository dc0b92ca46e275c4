/*
 * Marks an insertion point on a page. It mirrors DeletionMark except for its type, so the two
 * never compare equal through object.Equals or ==.
 */
using System;
using System.Runtime.Serialization;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    [DataContract]
    [Serializable]
    public class InsertionMark : DelInsMark
    {
        public InsertionMark(int pageIndex, float[] point)
            : base(pageIndex, point)
        {
        }
        public static InsertionMark From(int pageIndex, float[] point)
        {
            return new InsertionMark(pageIndex, point);
        }
        
        public override DelInsMark Translate(float x, float y)
        {
            // Builds a fresh mark offset by x and y and keeps the page index as it is.
            return new InsertionMark(PageIndex, new[] {Point[0] + x, Point[1] + y});
        }

        public override string ToString()
        {
            return $"{nameof(InsertionMark)}[{PageIndex}][{Point[0]};{Point[1]}]";
        }
    }
}
