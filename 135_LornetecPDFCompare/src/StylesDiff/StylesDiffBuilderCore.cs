using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.Compare.StylesDiff
{
    /// <summary>
    /// Walks two lists of style steps sorted by start position and yields one item for each overlap
    /// where the left and right fonts differ.
    /// </summary>
    public class StylesDiffBuilderCore
    {
        private readonly Dictionary<FontDataLite, StyleRange> rangesLeft;
        private readonly Dictionary<FontDataLite, StyleRange> rangesRight;

        public StylesDiffBuilderCore(Dictionary<FontDataLite, StyleRange> rangesLeft, Dictionary<FontDataLite, StyleRange> rangesRight)
        {
            this.rangesLeft = rangesLeft;
            this.rangesRight = rangesRight;
        }

        public IEnumerable<StylesDiffItem> Build()
        {
            stepsListLeft = GetSortedListOfSteps(rangesLeft);
            stepsListRight = GetSortedListOfSteps(rangesRight);
            // With either side empty there is nothing to pair, so no differences are reported.
            if (stepsListLeft.Any() == false || stepsListRight.Any() == false)
                yield break;

            //current overlap check index in both lists
            index_left = 0;
            index_right = 0;

            // Only the left index bounds the loop, so the right list must run out no earlier than
            // the left one for StepRight to stay in range.
            while (index_left < stepsListLeft.Length) //loop through each sorted step left
            {
                if (StepLeft == StepRight) //everything is aligned at the start. So there is no difference at this point
                {
                    index_left++; //look up next steps
                    index_right++; //look up next steps
                    continue;
                }

                // Positions where both fonts match produce no item, but the indices still advance
                // below.
                if (StepLeft.Font != StepRight.Font)
                {
                    var overlapRange = GetOverlapRange();
                    yield return new StylesDiffItem(overlapRange[0], overlapRange[1],
                        FontSettingsToFontDataLiteConverter.Convert(StepLeft.Font),
                        FontSettingsToFontDataLiteConverter.Convert(StepRight.Font)); //save difference in different style range        
                }

                // Advances whichever side ends at the nearer end, or both when they end together,
                // so the next pass starts at the next common boundary.
                MoveToNextIndexWhereFontIsEnding(); //find next common ending position
            }

            yield break;
        }

        private int index_left; //current index in left style range
        private int index_right; //current index in right style range
        private StyleStep[] stepsListLeft; //all style ranges are flattened for the left side to tuples (Font, Index)
        private StyleStep[] stepsListRight; //all style ranges are flattened for the right side to tuples (Font, Index)

        /// <summary>
        /// Intersection of the two current steps, e.g. left 0..9 and right 5..14 give 5..9; both
        /// ends are inclusive.
        /// </summary>
        private int[] GetOverlapRange()
        {
            var start = Math.Max(StepLeft.From, StepRight.From);
            var end = Math.Min(StepLeft.To, StepRight.To);
            return new int[] { start, end };
        }

        private void MoveToNextIndexWhereFontIsEnding()
        {
            var isLeftEnding = StepLeft.To == GetFurthestEndingPosition(); //end in the left range
            var isRightEnding = StepRight.To == GetFurthestEndingPosition(); //end in the right range

            //move both or just one
            if (isLeftEnding) index_left++;
            if (isRightEnding) index_right++;
        }

        /// <summary>
        /// Each range of a style becomes one step carrying that style's font, so the sorted array
        /// interleaves fonts by position.
        /// </summary>
        StyleStep[] GetSortedListOfSteps(Dictionary<FontDataLite, StyleRange> rangesLeft)
        {
            var stepsList = rangesLeft.Values.SelectMany(x => x.Ranges.Select(pair => new StyleStep(pair, x.Font))).OrderBy(x => x.From);
            return stepsList.ToArray();
        }

        private StyleStep StepLeft => stepsListLeft[index_left]; //current step in the left list
        private StyleStep StepRight => stepsListRight[index_right]; //current step in the right list

        /// <summary>
        /// Despite the name this is the nearer of the two ends, e.g. 9 for ends 9 and 14.
        /// </summary>
        private int GetFurthestEndingPosition()
        {
            return StepLeft.To < StepRight.To ? StepLeft.To : StepRight.To;
        }
    }
}
