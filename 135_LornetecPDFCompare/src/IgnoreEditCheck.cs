/*
 * Decides whether a diff operation between two runs of labeled text elements should be shown as an
 * Edit highlight. ShouldUseEditForHighlight runs a chain of filters in a fixed order. Inserts,
 * changes that are not significant, hyphen-only changes, and swaps between spaces or tabs and
 * paragraph separator text all yield false. Anything that passes every filter yields true. The
 * private helpers read element texts either one by one or joined together, and they share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public static class IgnoreEditCheck
    {
        /// <summary>
        /// Check whether we show an Edit for the highlight.
        /// </summary>
        /// <param name="op"></param>
        /// <param name="ourElements">The left element in our diff we are going to display.</param>
        /// <param name="otherElements">The right element in our diff we are going to display.</param>
        public static bool ShouldUseEditForHighlight(Op op,
            IReadOnlyList<LabeledTextElement> ourElements,
            IReadOnlyList<LabeledTextElement> otherElements)
        {
            // Inserts never get an edit highlight here, whatever their content. An insert is a
            // DelIns with nothing on our (deleted) side.
            if (op == Op.DelIns && ourElements.Count == 0) return false;

            // A change that is not significant never gets an edit. That covers both sides empty,
            // whitespace widths that barely differ, or equal text once ignorable edge elements are
            // trimmed.
            if (!IsSignificantChange(ourElements, otherElements))
                return false;

            // Differences that come down to hyphenation alone are not shown as edits.
            if (!ChangesMoreThanHyphens(ourElements, otherElements)) return false;

            const string whitespaceVariants = " \t";
            string paragraphSeparator = Page.ParagraphSeparator.Text;
            // Once past the filters above, a side with no elements, or with only null or empty
            // texts, always yields an edit. Handling it here also keeps empty strings from
            // reaching the checks below, where an empty string is a substring of anything and
            // would pass both predicates.
            if (AreAllTextsEmpty(ourElements) || AreAllTextsEmpty(otherElements))
                return true;

            // Here string.Contains tests whether each whole text is a substring of the variant
            // string, so a single space, a tab, or a space followed by a tab passes. Spaces or
            // tabs on one side against paragraph separator text on the other is not an edit, in
            // this direction and in the reverse direction checked next.
            if (ContainsOnlyConvertibleChars(ourElements, texts => texts.All(whitespaceVariants.Contains)) &&
                ContainsOnlyConvertibleChars(otherElements, texts => texts.All(paragraphSeparator.Contains)))
                return false;
            if (ContainsOnlyConvertibleChars(ourElements, texts => texts.All(paragraphSeparator.Contains)) &&
                ContainsOnlyConvertibleChars(otherElements, texts => texts.All(whitespaceVariants.Contains)))
                return false;

            return true;
        }

        private static bool ChangesMoreThanHyphens(IReadOnlyList<LabeledTextElement> ourElements,
            IReadOnlyList<LabeledTextElement> otherElements)
        {
            // One side all empty against a single word starting with an ignorable hyphen on the
            // other side counts as a hyphen-only change.
            var ourElementsAreEmpty = AreAllTextsEmpty(ourElements) && IsSingleIgnorableHyphen(otherElements);
            var otherElementsAreEmpty = AreAllTextsEmpty(otherElements) && IsSingleIgnorableHyphen(ourElements);
            if (ourElementsAreEmpty || otherElementsAreEmpty) return false;

            // The change also counts as hyphen-only when CharComparisonChecks.Is accepts both
            // sides against the hyphen variants.
            if (CharComparisonChecks.Is(ourElements, CharComparisonChecks.HyphenVariants)
                && CharComparisonChecks.Is(otherElements, CharComparisonChecks.HyphenVariants))
                return false;

            if (HyphensTrimmingResultsInSame(ourElements, otherElements)) return false;

            return true;
        }

        private static bool AreAllTextsEmpty(IEnumerable<LabeledTextElement> textElements)
            => ContainsOnlyConvertibleChars(textElements, texts => texts.All(string.IsNullOrEmpty));

        /// <summary>
        /// Needs exactly one element whose word form is not null and whose first character is a
        /// hyphen listed in IgnorableHyphens. Only that first character is checked.
        /// </summary>
        private static bool IsSingleIgnorableHyphen(IReadOnlyList<LabeledTextElement> textElements)
        {
            if (textElements.Count != 1) return false;

            var word = textElements[0].TextElement.AsWord;
            return word != null
                   && word.Characters[0].IsHyphen
                   && word.Characters[0].Character.IsAnyOf(CharComparisonChecks.IgnorableHyphens);
        }

        /// <summary>
        /// Check for the case where both sides have a single hyphen at their edge
        /// and the texts are the same once hyphens are trimmed.
        /// </summary>
        private static bool HyphensTrimmingResultsInSame(IReadOnlyList<LabeledTextElement> ourElements,
            IReadOnlyList<LabeledTextElement> theirElements)
        {
            var ourHyphenEdge = FindHyphenAtEdge(ourElements);
            var theirHyphenEdge = FindHyphenAtEdge(theirElements);
            // Both sides need a hyphen at an edge and exactly one hyphen in total. Otherwise this
            // returns false, and the caller treats the change as more than hyphens.
            if (!ourHyphenEdge.Found || !theirHyphenEdge.Found
                || !HasSingleHyphen(ourElements) || !HasSingleHyphen(theirElements))
                return false;

            var textOurs = ourElements.Select(e => e.TextElement.Text).StringConcat();
            var textTheirs = theirElements.Select(e => e.TextElement.Text).StringConcat();
            // Trim removes hyphen variants only from the two ends. Ours "-word" and theirs "word-"
            // both become "word", so the method returns true. An inner hyphen, as in "wo-rd", is
            // kept and the texts differ.
            var trimmedOurs = textOurs.Trim(CharComparisonChecks.HyphenVariants.ToArray());
            var trimmedTheirs = textTheirs.Trim(CharComparisonChecks.HyphenVariants.ToArray());
            return trimmedOurs == trimmedTheirs;
        }

        /// <summary>
        /// Counts hyphen-variant characters across all texts and stops at the second one. Only a
        /// total of exactly one gives true; an empty list, no hyphens, or two or more give false.
        /// </summary>
        private static bool HasSingleHyphen(IEnumerable<LabeledTextElement> textElements)
        {
            var hyphenCount = 0;
            foreach (var textElement in textElements)
            {
                var text = textElement.TextElement.Text;
                for (int index = 0; index < text.Length; index++)
                {
                    if (!CharComparisonChecks.Is(text[index], CharComparisonChecks.HyphenVariants)) continue;

                    hyphenCount++;
                    if (hyphenCount == 2) return false;
                }
            }

            return hyphenCount == 1;
        }

        /// <summary>
        /// Scans inward from the start, skipping null or whitespace-only texts. The first non-blank
        /// element counts if it is a hyphen variant or its first non-space character is one;
        /// otherwise that scan stops. The same test is then run from the end using the last
        /// non-space character. At most one index is ever set, and a result with neither set means
        /// no hyphen edge.
        /// </summary>
        private static HyphenEdge FindHyphenAtEdge(IReadOnlyList<LabeledTextElement> textElements)
        {
            for (int start = 0; start < textElements.Count; start++)
            {
                var text = textElements[start].TextElement.Text;

                if (string.IsNullOrWhiteSpace(text)) continue;

                // TrimStart()[0] cannot go out of range, because blank texts were skipped above.
                if (!CharComparisonChecks.Is(text, CharComparisonChecks.HyphenVariants)
                    && !CharComparisonChecks.Is(text.TrimStart()[0], CharComparisonChecks.HyphenVariants)) break;

                return new HyphenEdge { StartIndex = start };
            }

            for (int end = textElements.Count - 1; end >= 0; end--)
            {
                var text = textElements[end].TextElement.Text;

                if (string.IsNullOrWhiteSpace(text)) continue;

                if (!CharComparisonChecks.Is(text, CharComparisonChecks.HyphenVariants)
                    && !CharComparisonChecks.Is(text.TrimEnd().Last(), CharComparisonChecks.HyphenVariants)) break;

                return new HyphenEdge { EndIndex = end };
            }

            return new HyphenEdge();
        }

        private static bool IsSignificantChange(IReadOnlyList<LabeledTextElement> ourElements,
            IReadOnlyList<LabeledTextElement> otherElements)
        {
            var ourElementsCountZero = !ourElements.Any();
            var otherElementsCountZero = !otherElements.Any();
            // Two empty sides are never a significant change.
            if (ourElementsCountZero && otherElementsCountZero) return false;

            // The empty-side guard matters because All is true on an empty list. Area comparison
            // applies when either non-empty side consists wholly of elements that ask for it.
            var ourNeedsAreaComparison = !ourElementsCountZero
                                         && ourElements.All(e => e.NeedsWhitespaceAreaComparison());
            var otherNeedsAreaComparison = !otherElementsCountZero
                                           && otherElements.All(e => e.NeedsWhitespaceAreaComparison());
            var needsAreaComparison = ourNeedsAreaComparison || otherNeedsAreaComparison;

            if (LabeledTextElementExtensions.AreWhitespaces(ourElements) && LabeledTextElementExtensions.AreWhitespaces(otherElements) && needsAreaComparison)
            {
                // Only the first element's highlight width is compared. The larger of the two
                // relative differences must exceed 0.7. Widths 10 and 4 give 6/10 = 0.6 and 6/4 =
                // 1.5, so the change is significant. Widths 10 and 8 give 0.2 and 0.25, so it is
                // not.
                var ourWidth = ourElements[0].TextElement.HighlightRegion.UnrotatedRectangle.Width;
                var otherWidth = otherElements[0].TextElement.HighlightRegion.UnrotatedRectangle.Width;
                var widthDifference = Math.Abs(ourWidth - otherWidth);
                return new[] { widthDifference / ourWidth, widthDifference / otherWidth }.Max() > 0.7;
            }

            // Otherwise a change is significant only when the texts still differ after ignorable
            // edge elements are trimmed.
            return !HaveSameTextIgnoringEdges(ourElements, otherElements);
        }

        private static bool HaveSameTextIgnoringEdges(IReadOnlyList<LabeledTextElement> ourElements,
            IReadOnlyList<LabeledTextElement> otherElements)
        {
            var ourTrimmed = TrimIgnoredForHighlights(ourElements);
            var otherTrimmed = TrimIgnoredForHighlights(otherElements);
            // Texts are flattened to characters, so element boundaries do not matter: "ab" + "c"
            // equals "a" + "bc".
            var ourChars = ourTrimmed.Select(x => x.TextElement.Text).SelectMany(x => x.ToCharArray());
            var otherChars = otherTrimmed.Select(x => x.TextElement.Text).SelectMany(x => x.ToCharArray());
            return ourChars.SequenceEqual(otherChars);
        }

        /// <summary>
        /// Drops the leading and trailing elements flagged ShouldIgnoreForHighlights and keeps the
        /// middle. With 5 elements, where the first one and the last two are ignored, start is 1,
        /// trailing is 2 and length is 2, so elements 1 and 2 remain.
        /// </summary>
        private static IEnumerable<LabeledTextElement> TrimIgnoredForHighlights(
            IReadOnlyList<LabeledTextElement> textElements)
        {
            var count = textElements.Count;
            var start = 0;
            var end = count - 1;
            var trailingIgnored = 0;

            while (start < count && textElements[start].ShouldIgnoreForHighlights())
                start++;

            while (end >= 0 && textElements[end].ShouldIgnoreForHighlights())
            {
                end--;
                trailingIgnored++;
            }

            // If every element is ignored, both loops count all of them and length goes negative,
            // so Take yields an empty sequence.
            var length = count - start - trailingIgnored;
            return textElements.Skip(start).Take(length);
        }

        /// <summary>
        /// Passes the sequence of element texts to the given predicate and returns its answer; it
        /// tests nothing by itself.
        /// </summary>
        private static bool ContainsOnlyConvertibleChars(IEnumerable<LabeledTextElement> labeledTextElements,
            Func<IEnumerable<string>, bool> areTexts)
            => areTexts(labeledTextElements.Select(x => x.TextElement.Text));

        /// <summary>
        /// Result of FindHyphenAtEdge: the index of the element that holds a hyphen at the start or
        /// at the end of the run.
        /// </summary>
        private sealed class HyphenEdge
        {
            public int? StartIndex { get; set; }

            public int? EndIndex { get; set; }

            public bool Found => StartIndex.HasValue || EndIndex.HasValue;
        }
    }
}
