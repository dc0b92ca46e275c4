/*
 * Turns style difference items into StyleChangeOutput records. For each item, both sides' labeled
 * text elements are cut down to the item's character range, and the pieces are turned into
 * rectangles, an outline and a paragraph index for a RegionInformation. The fonts are swapped for
 * their indices from the per-side dictionaries. The change is marked "style-replace-ignore" when
 * the left characters in the range are all whitespace.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public class StylesDiffToChangeOutputConverter
    {
        /// <summary>
        /// Select is deferred, so Map runs only when the result is enumerated, and the inputs are
        /// read at that time.
        /// </summary>
        public IEnumerable<StyleChangeOutput> Build(
            IEnumerable<StylesDiffItem> input, IEnumerable<LabeledTextElement> teLeft, IEnumerable<LabeledTextElement> teRight,
            Dictionary<FontDataLite, int> stylesToIndicesLeft, Dictionary<FontDataLite, int> stylesToIndicesRight,
            int pageIndexLeft, int pageIndexRight, IReadOnlyList<StylesTextCharacter> charsLeft
        )
        {
            return input.Select(x => Map(x, teLeft, teRight, stylesToIndicesLeft, stylesToIndicesRight, pageIndexLeft, pageIndexRight, charsLeft));
        }

        private static StyleChangeOutput Map(
            StylesDiffItem x, IEnumerable<LabeledTextElement> teLeft, IEnumerable<LabeledTextElement> teRight,
            Dictionary<FontDataLite, int> stylesToIndicesLeft, Dictionary<FontDataLite, int> stylesToIndicesRight,
            int pageIndexLeft, int pageIndexRight, IReadOnlyList<StylesTextCharacter> charsLeft)
        {
            // The same From/To positions are applied to the left and right elements, so both sides
            // must count characters on the same scale.
            var regionLeft = GetRegionInformationFromRange(x.From, x.To, teLeft, pageIndexLeft);
            var regionRight = GetRegionInformationFromRange(x.From, x.To, teRight, pageIndexRight);
            // The whitespace check looks only at the left characters, never at the right ones.
            var changeType = IsChangeAlreadyIgnored(charsLeft, x.From, x.To) ?
                "style-replace-ignore" :
                "style-replace";

            // The dictionary indexers throw KeyNotFoundException if an item's font is missing from
            // its side's map.
            return new StyleChangeOutput(regionLeft, regionRight, x.From, x.To, stylesToIndicesLeft[x.FontLeft],
                stylesToIndicesRight[x.FontRight], changeType);
        }

        private static bool IsChangeAlreadyIgnored(IReadOnlyList<StylesTextCharacter> chars, int from, int to)
        {
            // The range is inclusive. For example, from 3 and to 5 checks characters 3, 4 and 5,
            // so to must be less than chars.Count. If from is greater than to, the loop does
            // nothing and the method returns true.
            for (int i = from; i <= to; i++)
            {
                if (chars[i].IsWhitespace() == false)
                    return false;
            }
            return true;
        }

        private static RegionInformation GetRegionInformationFromRange(int from, int to,
            IEnumerable<LabeledTextElement> teLeft, int pageIndex)
        {
            var teLeftFiltered = FilterTextByRange(from, to, teLeft);
            // The rectangles come only from the filtered elements, so an empty filter result gives
            // empty rectangle and outline arrays.
            var rectsLeft = ElementsToRectanglesConverter.Convert(teLeftFiltered);
            var outlineLeft = RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(rectsLeft, 100)
                .Select(PathInformation.FromPoints).ToArray();

            // The paragraph comes from the first element of the filtered list, not of the
            // whole page one.
            int? paragraphIndex = teLeftFiltered.FirstOrDefault()?.Paragraph?.Index;

            var regionLeft = new RegionInformation(
                pageIndex,
                paragraphIndex,
                outlineLeft,
                rectsLeft.Select(RectangleInformation.From).ToArray(),
                null);
            return regionLeft;
        }

        /// <summary>
        /// Filters text by start/end position on a page.
        /// It cuts an element if it's on the start/end line.
        /// </summary>
        private static List<LabeledTextElement> FilterTextByRange(int from, int to,
            IEnumerable<LabeledTextElement> list)
        {
            var positionInText = 0;
            var reducedList = new List<LabeledTextElement>();
            foreach (var element in list) //loop through each element in labeled text
            {
                var len = element.TextElement.Length;
                var start = positionInText;
                var end = positionInText + len - 1;
                // Example: element lengths 4, 3, 5 with from 5 and to 9. The first element covers
                // 0..3 and is skipped. The second covers 4..6 and is cut at offset 1 with length
                // 2. The third covers 7..11 and is cut at offset 0 with length 3.
                if (start >= from && end <= to) //element is between start/end
                {
                    // Whole elements are kept only if they have a HighlightRegion, while cut
                    // sub-elements further down are added without that check.
                    AddToListIfHighlighted(reducedList, element);
                }
                else if (!(end < from || to < start)) //some overlap
                {
                    var newStart = start > @from ? start : @from;
                    var newEnd = end < to ? end : to;

                    var offset = newStart - positionInText;
                    // Inclusive bounds give newEnd - newStart + 1 characters.
                    var newLen = newEnd - positionInText - offset + 1;
                    var subElement = element.LabeledSubElement(offset, newLen);
                    reducedList.Add(subElement);
                }

                // The position advances by the full length even for skipped or cut elements, so
                // later positions stay aligned with the whole text.
                positionInText += len;
            }

            return reducedList;
        }

        private static void AddToListIfHighlighted(List<LabeledTextElement> list, LabeledTextElement element)
        {
            if (element.TextElement.HighlightRegion != null)
                list.Add(element);
        }
    }
}
