/*
 * Finds the span of the right token stream that a selection matches, working on the concatenated
 * token values. Each token contributes one character, so a string offset is also a token index. A
 * single exact substring match is returned at once. Otherwise anchor positions come from an n-gram
 * candidate search, and a window at each anchor is scored by how many characters a diff finds
 * equal. The top score must reach a minimum ratio and beat the runner-up by a margin, and every
 * failure is thrown as HtmlSelectionCompareException with its own error code.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Utilities.NetStandard.Extensions;
using static Lornetec.Collections.Op;

namespace Lornetec.Html.Compare.Selection;

internal static class SelectionRangeFinder
{
    public static SelectionRange FindBestRange(TokenStream rightTokens, TokenStream selectionTokens, Options options)
    {
        int selectionCount = selectionTokens.Tokens.Count;
        string selectionText = selectionTokens.Tokens.Select(t => t.Value).StringConcat();
        string rightText = rightTokens.Tokens.Select(t => t.Value).StringConcat();

        if (TryFindExactMatch(selectionText, rightText, out int exactMatchIndex))
        {
            return new SelectionRange(exactMatchIndex, exactMatchIndex + selectionCount - 1);
        }

        // Without an exact match, the window is the selection length plus some slack. With
        // defaults, 100 tokens give ceil(100 × 0.1) = 10, which is above the floor of 2, so the
        // window is 110. For 10 tokens the slack is max(2, 1) = 2, so the window is 12.
        int baseWindow = GetBaseWindow(selectionCount, options);
        var candidateAnchors = FindCandidateAnchors(selectionText, rightText, baseWindow, options);
        var bestMatch = FindBestMatch(selectionText, rightText, candidateAnchors, baseWindow);

        // The score counts matched characters, so with defaults a 100-token selection needs at
        // least 70 of them found equal in the winning window.
        int minScore = (int)System.Math.Ceiling(selectionCount * options.MinMatchRatio);
        if (bestMatch.Score < minScore)
        {
            throw new HtmlSelectionCompareException(HtmlSelectionCompareErrorCode.BestMatchBelowThreshold,
                "Selection alignment failed: best match score below threshold.");
        }

        int ambiguityMargin = (int)System.Math.Ceiling(selectionCount * options.AmbiguityMarginRatio);
        // SecondBestScore stays -1 when only one anchor was scored, and that skips this check.
        // With defaults and 100 tokens, a best of 85 and a runner-up of 78 differ by 7, which is
        // under the margin of 10, so the match is rejected.
        if (bestMatch.SecondBestScore >= 0 && (bestMatch.Score - bestMatch.SecondBestScore) < ambiguityMargin)
        {
            throw new HtmlSelectionCompareException(HtmlSelectionCompareErrorCode.AmbiguousSelection,
                "Selection alignment failed: ambiguous match.");
        }

        return new SelectionRange(bestMatch.StartTokenIndex, bestMatch.EndTokenIndex);
    }

    /// <summary>
    /// Returns false for an empty selection or when there is no occurrence, so the caller falls
    /// back to the fuzzy search. It throws when a second occurrence exists, and because the second
    /// search starts at firstIndex + 1, overlapping repeats count too, e.g. "aa" in "aaa".
    /// </summary>
    private static bool TryFindExactMatch(string selectionText, string rightText, out int index)
    {
        index = 0;
        if (selectionText.Length == 0)
        {
            return false;
        }

        int firstIndex = rightText.IndexOf(selectionText, System.StringComparison.Ordinal);
        if (firstIndex < 0)
        {
            return false;
        }

        if (rightText.IndexOf(selectionText, firstIndex + 1, System.StringComparison.Ordinal) >= 0)
        {
            throw new HtmlSelectionCompareException(HtmlSelectionCompareErrorCode.MultipleExactMatches,
                "Selection alignment failed: multiple exact matches found.");
        }

        index = firstIndex;
        return true;
    }

    private static int GetBaseWindow(int selectionCount, Options options)
    {
        int windowAdjust = (int)System.Math.Ceiling(selectionCount * options.WindowAdjustmentRatio);
        int window = System.Math.Max(options.MinWindowAdjustment, windowAdjust);
        return selectionCount + window;
    }

    private static IReadOnlyList<int> FindCandidateAnchors(string selectionText, string rightText, int baseWindow,
        Options options)
    {
        // The gram size starts at PrimaryGramSize, capped by both text lengths, and drops by one
        // until the candidate finder reports candidates; the first size that does supplies all the
        // anchors. If either text is empty, the loop never runs and the method throws.
        int maxGram = System.Math.Min(options.PrimaryGramSize,
            System.Math.Min(selectionText.Length, rightText.Length));

        for (int gramSize = maxGram; gramSize >= 1; gramSize--)
        {
            var candidates = SelectionCandidateFinder.FindCandidates(selectionText, rightText, gramSize, baseWindow,
                options);
            if (candidates.HasCandidates)
            {
                return candidates.Candidates.ToList();
            }
        }

        throw new HtmlSelectionCompareException(HtmlSelectionCompareErrorCode.NoViableAnchors,
            "Selection alignment failed: no viable anchors found.");
    }

    /// <summary>
    /// Keeps the top two scores in one pass. A score equal to the current best does not replace it
    /// but becomes the runner-up, so two equally good anchors trip the ambiguity check whenever the
    /// margin is positive. If a window has no equal segment, its span falls back to the anchor plus
    /// the selection length.
    /// </summary>
    private static MatchCandidate FindBestMatch(string selectionText, string rightText,
        IReadOnlyList<int> anchorPositions, int window)
    {
        int bestScore = -1;
        int secondBestScore = -1;
        int bestStart = 0;
        int bestEnd = 0;
        int selectionLength = selectionText.Length;

        foreach (int anchorPosition in anchorPositions)
        {
            var matchScore = ScoreWindow(selectionText, rightText, anchorPosition, window);

            if (matchScore.Score > bestScore)
            {
                secondBestScore = bestScore;
                bestScore = matchScore.Score;
                bestStart = matchScore.RightStartIndex ?? anchorPosition;
                bestEnd = matchScore.RightEndIndex ?? anchorPosition + selectionLength - 1;
            }
            else if (matchScore.Score > secondBestScore)
            {
                secondBestScore = matchScore.Score;
            }
        }

        return new MatchCandidate(bestStart, bestEnd, bestScore, secondBestScore);
    }

    /// <summary>
    /// Diffs the selection against up to window characters of rightText starting at start, clipped
    /// at the end of the text, and sums the lengths of the equal segments as the score. The span
    /// runs from the earliest to the latest equal character, so unmatched gaps inside it are
    /// included.
    /// </summary>
    private static MatchScore ScoreWindow(string selectionText, string rightText, int start, int window)
    {
        if (start < 0 || window <= 0)
        {
            return new MatchScore(0, null, null);
        }

        int take = System.Math.Min(window, rightText.Length - start);
        string right = rightText.Substring(start, take);

        var changes = CDiff.SuffixAutomaton.BasicDiffMinimalCleanup(selectionText, right, null);
        int score = 0;
        int rightStart = int.MaxValue;
        int rightEnd = -1;

        foreach (var entry in changes)
        {
            var op = entry.Value;
            if (op.Op != Eq)
            {
                continue;
            }

            int matchLength = op.Eq.Length;
            int rightIndex = entry.Key.Right;
            score += matchLength;
            rightStart = System.Math.Min(rightStart, rightIndex);
            rightEnd = System.Math.Max(rightEnd, rightIndex + matchLength - 1);
        }

        // No equal segment means a score of 0 and no bounds, so the caller supplies its own.
        if (rightEnd < 0)
        {
            return new MatchScore(score, null, null);
        }

        // Convert the offset into rightText back to a global token index by adding the window start.
        return new MatchScore(score, start + rightStart, start + rightEnd);
    }

    /// <summary>
    /// Init-only tuning values. Default is a single shared instance holding the values below, and
    /// callers can override individual settings with an object initializer.
    /// </summary>
    internal sealed class Options
    {
        public int MinSelectionLength { get; init; } = 5;

        public int MaxCandidates { get; init; } = 5;

        public double WindowAdjustmentRatio { get; init; } = 0.1;

        public int MinWindowAdjustment { get; init; } = 2;

        public int PrimaryGramSize { get; init; } = 9;

        public double MinMatchRatio { get; init; } = 0.7;

        public double AmbiguityMarginRatio { get; init; } = 0.1;

        public static Options Default { get; } = new();
    }

    /// <summary>
    /// The bounds are null when the diff found nothing equal in the window.
    /// </summary>
    private readonly record struct MatchScore(int Score, int? RightStartIndex, int? RightEndIndex);

    private readonly record struct MatchCandidate(int StartTokenIndex, int EndTokenIndex, int Score, int SecondBestScore);
}
