/*
 * Scores positions in the right text by how many of the selection's unique character n-grams fall
 * inside a sliding window, and returns the best-scoring window starts. FindCandidates builds both
 * gram sequences with NGrams, then feeds the right text's grams and the selection's unique-gram
 * set to RollingIntersectionSizes. It filters the yielded scores against a threshold, orders them
 * highest first and caps them. The outcome is wrapped in a SelectionCandidateResult that tells
 * which way it failed, if it did.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Linq;

namespace Lornetec.Html.Compare.Selection
{
    /// <summary>Finds candidate positions in right text where selection-based diff should be attempted.
    /// Candidates are 0-based starting indices having enough n-grams in the window.</summary>
    internal static class SelectionCandidateFinder
    {
        /// <summary>Finds candidate start indices in right text for selection-based diffing.</summary>
        public static SelectionCandidateResult FindCandidates(string selectionText, string rightText, int gramSize, int windowLength, SelectionRangeFinder.Options options)
        {
            // Either text is too short to yield even one gram.
            if (selectionText.Length < gramSize || rightText.Length < gramSize)
            {
                return SelectionCandidateResult.NoNGrams();
            }

            // Only grams occurring exactly once in the selection are kept, so a repeated gram
            // counts toward no score.
            var selectionGrams = selectionText.NGrams(gramSize).ToCounter(StringComparer.Ordinal).Where(kv => kv.Value == 1).Select(kv => kv.Key).ToHashSet(StringComparer.Ordinal);
            if (selectionGrams.Count == 0)
            {
                return SelectionCandidateResult.NoNGrams();
            }

            // Converts the character window to a gram count, e.g. windowLength 10, gramSize 3
            // gives 8 grams.
            var n = windowLength - gramSize + 1;
            // E.g. 20 unique grams at ratio 0.5 gives 10, so countThreshold is 5 and a window
            // needs 6, as the filter is strictly greater.
            var minMatchGrams = (int)Math.Ceiling(selectionGrams.Count * options.MinMatchRatio);
            var countThreshold = (minMatchGrams + 1) / 2;

            var rightDocumentGrams = rightText.NGrams(gramSize).ToList();
            var scored = rightDocumentGrams
                .RollingIntersectionSizes(selectionGrams, n)
                .Where(kv => kv.Intersection > countThreshold)
                .OrderByDescending(kv => kv.Intersection)
                .Take(options.MaxCandidates)
                .Select(kv => kv.Start)
                .ToList();

            if (scored.Count > 0)
            {
                return SelectionCandidateResult.WithCandidates(scored);
            }

            // Grams existed but no window scored above the threshold.
            return SelectionCandidateResult.NoCandidates();
        }

        private static IEnumerable<string> NGrams(this string text, int gramSize)
        {
            // E.g. length 5, gramSize 3 yields grams at 0, 1 and 2.
            for (var i = 0; i <= text.Length - gramSize; ++i)
            {
                yield return text.Substring(i, gramSize);
            }
        }

        private static IEnumerable<(int Start, int Intersection)> RollingIntersectionSizes(
            this List<string> rightDocumentGrams,
            HashSet<string> selectionGrams,
            int windowLength)
        {
            // A window larger than the gram list shrinks to the whole list, so one start (0) is
            // scored.
            windowLength = Math.Min(windowLength, rightDocumentGrams.Count);

            var intial = rightDocumentGrams
                .Take(windowLength)
                .Where(selectionGrams.Contains)
                .ToCounter(StringComparer.Ordinal);

            yield return (0, intial.Count);

            var last = rightDocumentGrams.Count - windowLength;
            // Each step drops the gram leaving at i-1 and adds the one entering at
            // i+windowLength-1, e.g. 10 grams with window 8 yields starts 0, 1, 2.
            for (var i = 1; i <= last; ++i)
            {
                var toRemove = rightDocumentGrams[i - 1];
                if (selectionGrams.Contains(toRemove))
                {
                    _ = intial.RemoveOne(toRemove);
                }

                var toAdd = rightDocumentGrams[i + windowLength - 1];
                if (selectionGrams.Contains(toAdd))
                {
                    _ = intial.Add(toAdd);
                }

                yield return (i, intial.Count);
            }
        }
    }

    internal readonly record struct SelectionCandidateResult(
        SelectionCandidateFailure Failure,
        IReadOnlyList<int> Candidates)
    {
        /// <summary>
        /// A result counts as usable only without a failure and with a non-empty list.
        /// </summary>
        public bool HasCandidates => Failure == SelectionCandidateFailure.None && Candidates.Count > 0;

        public static SelectionCandidateResult NoNGrams() => new(SelectionCandidateFailure.NoNGrams, Array.Empty<int>());

        public static SelectionCandidateResult NoCandidates() => new(SelectionCandidateFailure.NoCandidates, Array.Empty<int>());

        public static SelectionCandidateResult WithCandidates(IReadOnlyList<int> candidates) => new(SelectionCandidateFailure.None, candidates);
    }
}
