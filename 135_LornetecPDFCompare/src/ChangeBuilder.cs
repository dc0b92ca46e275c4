using Lornetec.Collections;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// Builds one change record per edit-script piece and turns any record with a malformed region
    /// into an ignored change, so one bad piece never reaches the viewer.
    /// </summary>
    public class ChangeBuilder
    {
        readonly StylesInfoBuilder _stylesInfoBuilder;
        readonly ComparisonContext _comparisonContext;

        public ChangeBuilder(StylesInfoBuilder stylesInfoBuilder, ComparisonContext comparisonContext)
        {
            _stylesInfoBuilder = stylesInfoBuilder;
            _comparisonContext = comparisonContext;
        }

        /// <summary>
        /// Take the left and right element lists and combine into single labeled 'match' change.
        /// </summary>
        /// <remarks>
        /// Typically, these lists would have been part of the EDIT components of the edit-script.
        /// </remarks>
        public Change BuildMatch(
            string matchText,
            IReadOnlyList<LabeledTextElement> leftElements,
            IReadOnlyList<LabeledTextElement> rightElements)
        {
            // Both sides are required here: an empty left or right list fails in
            // CreateRegionInformation, which reads the first element.
            var leftRegionInfo = CreateRegionInformation(leftElements);
            var rightRegionInfo = CreateRegionInformation(rightElements);
            // Style details are built only when the comparison config asks for them; otherwise the
            // change carries null styles.
            var stylesInfo = ComputeStyles(() => _stylesInfoBuilder.BuildForMatch(leftElements, rightElements));
            var detectedChange = new Change(
                Change.ChangeKind.Match, matchText, matchText,
                leftRegionInfo, rightRegionInfo, stylesInfo);
            // A match is kept as a record even when malformed, with both texts intact, so
            // surrounding-text logic still sees it.
            return ChangeSanityChecks.HasMalformedRegion(detectedChange) ? detectedChange.AsIgnored() : detectedChange;
        }

        /// <summary>
        /// Take the elements that form the left side of a 'cut' operation and combine into a simple change.
        /// </summary>
        /// <remarks>
        /// Typically, these left elements would have been part of a cut and paste operation. i.e. If they are 'moved' from one location to another.
        /// Move info can be derived from the moveId.
        /// </remarks>
        public Change BuildCut(
            string cutText,
            IReadOnlyList<LabeledTextElement> textElements,
            int moveId,
            int moveSubId)
        {
            var regionInfo = CreateRegionInformation(textElements);
            // With move id 3 and sub id 1 the stored move info is "3-1"; the cut and its paste
            // share this string and are paired by it.
            var moveInfo = $"{moveId}-{moveSubId}";

            var detectedChange = new Change(
                Change.ChangeKind.Delete, cutText, rightText: null, leftRegion: regionInfo, rightRegion: null, moveId: moveInfo);
            return ChangeSanityChecks.HasMalformedRegion(detectedChange) ? detectedChange.AsIgnored() : detectedChange;
        }

        /// <summary>
        /// Take the elements that form the right side of a 'cut' operation and combine into a simple change.
        /// </summary>
        /// <remarks>
        /// Typically, these right elements would have been part of a cut and paste operation. i.e. If they are 'moved' from one location to another.
        /// Move info can be derived from the moveId.
        /// </remarks>
        public Change BuildPaste(
            string pasteText,
            IReadOnlyList<LabeledTextElement> textElements,
            int moveId,
            int moveSubId)
        {
            var regionInfo = CreateRegionInformation(textElements);
            var moveInfo = $"{moveId}-{moveSubId}";

            var detectedChange = new Change(
                Change.ChangeKind.Insert, leftText: null, pasteText, leftRegion: null, rightRegion: regionInfo, moveId: moveInfo);
            return ChangeSanityChecks.HasMalformedRegion(detectedChange) ? detectedChange.AsIgnored() : detectedChange;
        }

        /// <summary>
        /// Take the della (or split) elements and combine into a change labeled as a 'delete'.
        /// </summary>
        /// <remarks>
        /// Typically these elements would have been part of the DELETE section of the edit-script.
        /// </remarks>
        public Change BuildDelete(
            string deletedText, IEnumerable<LabeledTextElement> textElements, DelInsLabel label)
        {
            var textElementsList = textElements.ToList();
            // Edits that should not be highlighted return early as ignored changes, before any
            // region is built, so no outline work is done for them.
            if (!IgnoreEditCheck.ShouldUseEditForHighlight(Op.DelIns, textElementsList.ToList(), []))
            {
                // The deleted text is kept on the left side so adjacent warnings can still use it.
                return BuildIgnoredChange(deletedText, null);
            }
            var regionInfo = CreateRegionInformation(textElementsList);
            var stylesInfo = ComputeStyles(() => _stylesInfoBuilder.BuildForDelete(textElementsList));
            // Only the delete labels map to a repeating-character kind; every other label gives
            // None.
            var repeatingChars = label switch
            {
                DelInsLabel.RepeatingDots => RepeatingChars.Dots,
                DelInsLabel.RepeatingDashes => RepeatingChars.Dashes,
                DelInsLabel.RepeatingUnderscores => RepeatingChars.Underscores,
                _ => RepeatingChars.None,
            };
            var viewerProperties = new ViewerProperties(repeatingChars);
            
            var detectedChange = new Change(
                Change.ChangeKind.Delete, deletedText, null, leftRegion: regionInfo, rightRegion: null, stylesInfo, viewerProperties: viewerProperties);
            return ChangeSanityChecks.HasMalformedRegion(detectedChange) ? detectedChange.AsIgnored() : detectedChange;
        }

        /// <summary>
        /// Take the delta (or split) elements and combine into a change labeled as an 'insert'.
        /// </summary>
        /// <remarks>
        /// Typically these elements would have been part of the INSERT section of the edit-script.
        /// </remarks>
        public Change BuildInsert(
            string insertedText, IEnumerable<LabeledTextElement> textElements, DelInsLabel label)
        {
            var textElementsList = textElements.ToList();
            // The insert path passes the same operation value as the delete path to the highlight
            // check.
            if (!IgnoreEditCheck.ShouldUseEditForHighlight(Op.DelIns, textElementsList.ToList(), []))
            {
                return BuildIgnoredChange(null, insertedText);
            }
            var regionInfo = CreateRegionInformation(textElementsList);
            var stylesInfo = ComputeStyles(() => _stylesInfoBuilder.BuildForInsert(textElementsList));
            // The label mapping is the same as for deletes, so a label with no matching case gives
            // None.
            var repeatingChars = label switch
            {
                DelInsLabel.RepeatingDots => RepeatingChars.Dots,
                DelInsLabel.RepeatingDashes => RepeatingChars.Dashes,
                DelInsLabel.RepeatingUnderscores => RepeatingChars.Underscores,
                _ => RepeatingChars.None,
            };
            var viewerProperties = new ViewerProperties(repeatingChars);

            var detectedChange = new Change(
                Change.ChangeKind.Insert, null, insertedText, leftRegion: null, rightRegion: regionInfo, stylesInfo, viewerProperties: viewerProperties);
            return ChangeSanityChecks.HasMalformedRegion(detectedChange) ? detectedChange.AsIgnored() : detectedChange;
        }
        
        /// <summary>
        /// Takes the left and right text elements to form an ignored change which will not
        /// be displayed but will be used in the text compare for adjacent warnings and surrounding text.
        /// </summary>
        public static Change BuildIgnoredChange(string? leftText, string? rightText)
        {
            // An ignored change has no regions on either side, so the viewer has nothing to draw
            // for it.
            return new Change(Change.ChangeKind.IgnoredChange, leftText, rightText, null, null);
        }

        StylesInfo? ComputeStyles(Func<StylesInfo> generateFunc)
        {
            return _comparisonContext.AlgoConfig.IncludeStyleChanges ? generateFunc() : null;
        }
        
        /// <summary>
        /// Create and compile the information required to describe the specified set of text elements (which all come from the same physical page).
        /// </summary>
        /// <remarks>
        /// The main work here is extracting and collating the outline(s) for these text elements.
        /// </remarks>
        private static RegionInformation CreateRegionInformation(IReadOnlyList<LabeledTextElement> textElements)
        {
            // Use the page index from the first element - all elements should have the same page index.
            int pageIndex = textElements[0].Page.PageIndex;
            // The paragraph index is null when the first element has no paragraph.
            int? paragraphIndex = textElements[0].Paragraph?.Index;
            var rectangles = GetRectangles(textElements);
            var rectangleInformation = rectangles.Select(RectangleInformation.From).ToArray();

            // Outlines come from the union of all rectangles, so overlapping or touching
            // rectangles merge into one highlight path.
            var outlines = RectanglesToRegionOutlines(rectangles);
            return new RegionInformation(pageIndex, paragraphIndex, outlines, rectangleInformation);
        }

        /// <summary>
        /// Create full TextElement.rectangle list, ready for conversion to outline.
        /// </summary>
        private static List<Rectangle> GetRectangles(IReadOnlyList<LabeledTextElement> textElements)
        {
            var allRectangles = new List<Rectangle>();
            // Sub-edits are turned into rectangles one at a time and in order, so the rectangle
            // list follows reading order.
            var highlightSplits = SplitTextElementsToHighlightSubEdits(textElements);
            highlightSplits.ForEach(subEdit =>
                allRectangles.AddRange(ElementsToRectanglesConverter.Convert(subEdit).ToList()));
            
            
            return allRectangles;
        }
        
        // Returns ordered list of lists, to be used in turn to create a list of rectangles
        // These lists are split into smaller sections that should be included for creating highlights
        private static IEnumerable<List<LabeledTextElement>> SplitTextElementsToHighlightSubEdits(IReadOnlyList<LabeledTextElement> textElements)
        {
            // When every element is a split element, none of them can be dropped, so the whole
            // list becomes one highlight group instead of yielding nothing.
            var shouldAddNewline = textElements.All(e => e.ShouldUseToSplitHighlight());
            if (shouldAddNewline)
            {
                yield return textElements.ToList();
                yield break;
            }

            // Split elements act only as separators and are left out of the groups. Elements
            // marked to be ignored for highlights are then removed from each group.
            foreach (var splitByIgnoreChars in textElements.SplitOn(e => e.ShouldUseToSplitHighlight()))
            {
                var filteredTextElements = splitByIgnoreChars
                    .Where(e => !e.ShouldIgnoreForHighlights())
                    .ToList()
                    .AsReadOnly();
                
                // Groups left empty after filtering are skipped, so the converter never gets an
                // empty list.
                if (filteredTextElements.Count == 0)
                {
                    continue;
                }
                
                yield return filteredTextElements.ToList();
            }
        }

        // The figure of 'ONE HUNDRED' is a product of trial and error.
        // It seems to be enough to preserve round features for characters like 'o' whilst also
        // not wasting too much processing power. For large paragraphs over multiple lines
        // (with each line being a single 'row'), increasing this figure's value makes little to no differnce
        public static PathInformation[] RectanglesToRegionOutlines(ICollection<Rectangle> rectangles)
        {
            return RectangleToOutlineConverter
                .FindOutlineFromUnionOfRectangle(rectangles, /*tessellationLength*/ 100f)
                .Select(PathInformation.FromPoints)
                .ToArray();
        }
    }
}
