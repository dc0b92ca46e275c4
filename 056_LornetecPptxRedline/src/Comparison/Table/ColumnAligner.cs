/*
 * Pairs the columns of two tables by the text each column holds.
 */
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Pptx.Redline.Comparison.Table
{
    static class ColumnAligner
    {
        public static IEnumerable<AlignmentPair> Align(IColumnCollection left, IColumnCollection right)
        {
            var leftStrings = left.Select(s => s.ExtractText()).ToArray();
            var rightStrings = right.Select(s => s.ExtractText()).ToArray();
            // No threshold is passed, so TextListAligner keeps every match it finds, not just
            // close ones.
            return TextListAligner.Align(leftStrings, rightStrings);
        }
    }
}
