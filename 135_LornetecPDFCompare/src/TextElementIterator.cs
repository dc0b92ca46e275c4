/*
 * Walks labeled text elements while tracking how many characters remain in the current paragraph.
 * Paragraph lengths are the summed element lengths of each group SplitOnChange yields on the
 * (Page, Paragraph) pair. One enumerator runs over elements and another over those lengths.
 * NextParagraph hands out up to max characters without crossing a paragraph boundary, splitting an
 * element that straddles the limit and keeping its rest for the next call; null means the lengths
 * are used up.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// Iterates over the labeled text elements associated together with page, paragraph tuples and allows advancing to N characters or to the end of the paragraph, whichever comes first
    /// </summary>
    public class TextElementIterator
    {
        private readonly IEnumerator<LabeledTextElement> _textElementsEnumerator;
        private readonly IEnumerator<int> _paragraphLengthEnumerator;
        
        /// <summary>
        /// Remainder of an element split by ReadAtMost; while set, it is read before the element
        /// enumerator moves on.
        /// </summary>
        private LabeledTextElement _partialElement = null;
        /// <summary>
        /// Starts at 0 so the constructor's FetchNextParagraph passes its assertion, and becomes
        /// null once the length enumerator is exhausted.
        /// </summary>
        private int? _remainingParagraphLength = 0;

        public TextElementIterator(IReadOnlyCollection<LabeledTextElement> elements)
        {
            _textElementsEnumerator = elements.GetEnumerator();
            _paragraphLengthEnumerator = elements
                .SplitOnChange(e => (e.Page, e.Paragraph))
                .Select(e => e.Sum(l => l.TextElement.Length))
                .GetEnumerator();

            FetchNextParagraph();
        }

        private LabeledTextElement CurrentElement => _partialElement ?? _textElementsEnumerator.Current;
        /// <summary>
        /// Reading this property has a side effect: once the count reaches zero, it loads the next
        /// paragraph's length.
        /// </summary>
        public int? RemainingParagraphLength => _remainingParagraphLength <= 0 ? FetchNextParagraph() : _remainingParagraphLength;

        private int? FetchNextParagraph()
        {
            // Both assertions hold only if the previous paragraph was consumed exactly, with no
            // split remainder left over.
            Assert.That(_partialElement == null, "_partialElement is null");
            Assert.That(_remainingParagraphLength == 0, "_remainingParagraphLength == 0");

            _remainingParagraphLength = _paragraphLengthEnumerator.MoveNext() ? _paragraphLengthEnumerator.Current : (int?)null;
            return _remainingParagraphLength;
        }
        
        private LabeledTextElement ReadAtMost(int max)
        {
            // Advances only when no remainder is pending; otherwise the remainder is the current
            // element.
            if (_partialElement == null) _textElementsEnumerator.MoveNext();

            var current = CurrentElement;
            if (current == null) 
                return null;
            
            var l = current.TextElement.Length;
            if (l <= max)
            {
                var returnValue = current;
                _partialElement = null;
                _remainingParagraphLength -= l;
                return returnValue;
            }
            
            // Example: with max 3 and an element of length 8, the first 3 characters are returned,
            // the last 5 become _partialElement, and the paragraph count drops by 3.
            var element = current.LabeledSubElement(0, max);
            _partialElement = current.LabeledSubElement(max);
            _remainingParagraphLength -= max;
            return element;
        }

        public IReadOnlyList<LabeledTextElement> NextParagraph(int max)
        {
            if (RemainingParagraphLength == null) 
                return null;
            
            var result = new List<LabeledTextElement>();
            // Capping by the paragraph remainder keeps reads inside one paragraph, e.g. 10
            // remaining and max 4 reads 4 characters and leaves 6.
            var toRead = System.Math.Min(RemainingParagraphLength.Value, max);
            
            // Each ReadAtMost returns at most toRead characters, so the loop may take several
            // whole elements plus one split piece.
            while (toRead > 0)
            {
                var label = ReadAtMost(toRead);
                toRead -= label.TextElement.Length;
                result.Add(label);
            }

            return result;
        }
    }
}
