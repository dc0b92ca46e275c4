/*
 * StyleRange holds one FontSettings together with a list of two-element [start, end] index pairs
 * where that font applies. Open appends a pair whose end is -1, meaning still open, and a later
 * Close fills in the end of the last pair. Open and Close must therefore alternate, starting with
 * Open.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public class StyleRange
    {
        private readonly List<int[]> _ranges;
        public readonly FontSettings Font;

        /// <summary>
        /// Only the list is wrapped as read-only; the arrays inside stay writable.
        /// </summary>
        public IReadOnlyList<int[]> Ranges => _ranges.AsReadOnly();


        public StyleRange(FontSettings font)
        {
            Font = font;
            _ranges = new List<int[]>();
        }
        public StyleRange(FontSettings font, IEnumerable<int[]> ranges)
        {
            Font = font;
            _ranges = ranges.ToList();
        }


        public void Open(int i)
        {
            _ranges.Add(new[] { i, -1 });
        }
        public void Close(int i)
        {
            // Close writes through the read-only view into the last pair's array. Calling it with
            // no pairs indexes at -1 and throws.
            Ranges[Ranges.Count - 1][1] = i;
        }
    }
}
