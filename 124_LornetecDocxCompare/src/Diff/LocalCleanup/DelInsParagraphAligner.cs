using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    internal static class DelInsParagraphAligner
    {
        /// <summary>
        /// Passes through Equal operations and one-sided edits unchanged. A paired edit is split
        /// only when either side holds a paragraph delimiter.
        /// </summary>
        public static IEnumerable<Operation> AlignDelInsToParagraphs(IEnumerable<Operation> edits,
            ComparisonState state)
        {
            var paragraphDelimiters = state.SpecialCharacterManager.GetSpecialCharactersForType<ParagraphCodec>()
                .ToArray();

            foreach (var orig in edits)
            {
                if (orig is Equal
                    || orig.Del.Length == 0
                    || orig.Ins.Length == 0)
                {
                    yield return orig;
                    continue;
                }

                var delValue = orig.Del.ToString();
                var insValue = orig.Ins.ToString();

                // With no delimiter on either side the pair lies within one paragraph; a single
                // delimiter is already a boundary that can join content from two paragraphs.
                if (delValue.Count(ch => ch.IsAnyOf(paragraphDelimiters)) > 0
                    || insValue.Count(ch => ch.IsAnyOf(paragraphDelimiters)) > 0)
                {
                    // Split the del/in pair at the more semantically correct paragraph boundaries, otherwise we may incorrectly match two different paragraphs together during postprocessing
                    foreach (var split in SplitViaModifiedDiffMatch(delValue, insValue, paragraphDelimiters))
                    {
                        yield return split;
                    }
                }
                else
                {
                    yield return orig;
                }
            }
        }

        /// <summary>
        /// Emits left-only, right-only and matched pieces in order, so concatenating all left texts
        /// gives delValue back, and likewise insValue.
        /// </summary>
        private static IEnumerable<Operation> SplitViaModifiedDiffMatch(
            string delValue, string insValue, char[] paragraphDelimiters)
        {
            // Split del and in values at paragraph boundaries by grouping all content until just after the paragraph delimiter to becomes a unit
            // For example: ["\r\nelse"] -> ["\r", "\n", "else"]
            var orgLeftText = delValue.SplitAfter(ch => ch.IsAnyOf(paragraphDelimiters))
                .Select(s => s.StringConcat()).ToArray();
            var orgRightText = insValue.SplitAfter(ch => ch.IsAnyOf(paragraphDelimiters))
                .Select(s => s.StringConcat()).ToArray();

            // The matching is non-crossing, so each pair's LeftIndex and RightIndex lie ahead of
            // both cursors; unmatched units before them are emitted first.
            using var groups = StringDiffMatching.FindMaximalNonCrossingMatching(orgLeftText, orgRightText).GetEnumerator();

            var leftTextIdx = 0;
            var rightTextIdx = 0;
            while (groups.MoveNext())
            {
                var leftOpEnd = groups.Current.LeftIndex;

                for (; leftTextIdx < leftOpEnd; leftTextIdx++)
                {
                    yield return new DelIns(orgLeftText[leftTextIdx], null);
                }

                var rightOpEnd = groups.Current.RightIndex;

                for (; rightTextIdx < rightOpEnd; rightTextIdx++)
                {
                    yield return new DelIns(null, orgRightText[rightTextIdx]);
                }

                // group the matched left and right units together
                yield return new DelIns(orgLeftText[leftOpEnd], orgRightText[rightOpEnd]);
                // Both cursors move past the matched pair so neither unit is emitted twice.
                leftTextIdx++;
                rightTextIdx++;
            }

            // Units after the last match, or every unit when nothing matched, go out as pure
            // deletions and then pure insertions.
            for (; leftTextIdx < orgLeftText.Length; leftTextIdx++)
            {
                yield return new DelIns(orgLeftText[leftTextIdx], null);
            }

            for (; rightTextIdx < orgRightText.Length ; rightTextIdx++)
            {
                yield return new DelIns(null, orgRightText[rightTextIdx]);
            }
        }
    }
}
