/*
 * Cleans up detected move pairs, each a cut on the left text matched with a paste on the right
 * text. Each pair is first wrapped as an AdjustedChange pair so its edges can be shifted.
 * AlignOrInvalidateMoves then grows or trims each pair toward sentence edges, using context text
 * read from the EditScript. It drops pairs that end up null, shorter than the threshold, or short
 * and far apart. Overlaps are resolved by one sweep over the cut side and then one over the paste
 * side. RemoveOverlappingMoves runs only the two sweeps, and both methods convert the survivors
 * back to Change pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CDiff.LocalCleanup;

internal static class MoveAligner
{
    /// <summary>
    /// The sentence pass is materialized before the cut sweep because ExpandCuts needs a collection
    /// it can sort. The paste sweep and the final conversion stay deferred, so they run each time
    /// the caller enumerates the result.
    /// </summary>
    internal static IEnumerable<(Change, Change)> AlignOrInvalidateMoves(string leftText, string rightText, EditScript diff, ICollection<(Change, Change)> moves, int movesThreshold)
    {
        // Empty input returns at once as an empty array, before any conversion.
        if (!moves.Any()) return Array.Empty<(Change, Change)>();
        var adjusted = moves.Select(move =>
            (
                AdjustedChange.From(move.Item1),
                AdjustedChange.From(move.Item2)
            )).ToList();
        adjusted = ExpandSentences(leftText, rightText, diff, adjusted, movesThreshold).ToList();
        adjusted = ExpandCuts(adjusted, MoveType.Cut).ToList();
        var moved = ExpandCuts(adjusted, MoveType.Paste);
        return moved.Select(move =>
            (
                move.Item1.ToChange(),
                move.Item2.ToChange()
            ));
    }

    /// <summary>
    /// Same two overlap sweeps as AlignOrInvalidateMoves, without sentence alignment or the length
    /// threshold, so pairs are only trimmed or dropped, never grown.
    /// </summary>
    internal static IEnumerable<(Change, Change)> RemoveOverlappingMoves(ICollection<(Change, Change)> moves)
    {
        if (!moves.Any()) return Array.Empty<(Change, Change)>();
        var adjusted = moves.Select(move =>
            (
                AdjustedChange.From(move.Item1),
                AdjustedChange.From(move.Item2)
            )).ToList();
        // The cut-side result is materialized so the paste-side sweep can sort it; the paste sweep
        // runs on pairs whose cuts no longer overlap.
        var withOverlapsRemoved = ExpandCuts(ExpandCuts(adjusted, MoveType.Cut).ToList(), MoveType.Paste);
        return withOverlapsRemoved.Select(move =>
            (
                move.Item1.ToChange(),
                move.Item2.ToChange()
            ));
    }

    /// <summary>
    /// Lazily yields each pair after sentence alignment; pairs rejected by ExpandMaybe or by the
    /// length and distance tests are silently skipped, so the output can be shorter than the input.
    /// </summary>
    private static IEnumerable<(AdjustedChange, AdjustedChange)> ExpandSentences
        (
            string leftText,
            string rightText,
            EditScript diff,
            IEnumerable<(AdjustedChange, AdjustedChange)> moves,
            int movesThreshold
        )
    {
        foreach ((AdjustedChange cut, AdjustedChange paste) in moves)
        {
            // Substring throws if a cut or paste runs past the end of its text, so positions must
            // lie inside leftText and rightText.
            string c1 = leftText.Substring(cut.LeftPos, cut.Length);
            string c2 = rightText.Substring(paste.RightPos, paste.Length); 
            (AdjustedChange expandedCut, AdjustedChange expandedPaste) = ExpandMaybe(diff, cut, c1, paste, c2);
            // A null side means ExpandMaybe rejected the pair. Both expanded sides must also reach
            // movesThreshold characters, checked after expansion.
            if (expandedCut == null || expandedCut.Length < movesThreshold ||
                expandedPaste == null || expandedPaste.Length < movesThreshold)
            {
                continue;
            }
            int cutLeftPos = expandedCut.LeftPos;
            // Maps each end's position to the other side through the diff, so the cut and paste
            // can be compared in the same coordinates.
            int cutRightPos = MoveInserter.GetRightPos(diff, cutLeftPos);
            int pasteRightPos = expandedPaste.RightPos;
            int pasteLeftPos = MoveInserter.GetLeftPos(diff, pasteRightPos);
            int smallerLength = Math.Max(expandedCut.Length, expandedPaste.Length);
            int bigMismatchOriginalPositions = Math.Max(Math.Abs(cutLeftPos - pasteLeftPos), Math.Abs(pasteRightPos - cutRightPos));
            // Drops short moves whose two ends lie far apart. For example, expanded lengths 40 and
            // 30 give 40, under 50; if the cut's left position and the paste's mapped left
            // position differ by 3500, that exceeds 3000 and the pair is skipped.
            if (smallerLength < 50 && bigMismatchOriginalPositions > 3000)
            {
                continue;
            }
            yield return (expandedCut, expandedPaste);
        }
    }

    /// <summary>
    /// Decides the left edge, then the right edge, of a cut/paste pair against the sentence
    /// structure of its text and surrounding context. It returns (null, null) to reject the pair.
    /// </summary>
    private static (AdjustedChange, AdjustedChange) ExpandMaybe
    (
        EditScript diff,
        AdjustedChange cut,
        string cutText,
        AdjustedChange paste,
        string pasteText
    )
    {
        const float relativeContextSizeFactor = 0.4f;
        
        // Context is 0.8 times the piece length, truncated: a 100-character cut reads 80
        // characters on each side, and a 7-character one reads 5.
        int leftContextSize = (int)(2 * cut.Length * relativeContextSizeFactor);
        int rightContextSize = (int)(2 * paste.Length * relativeContextSizeFactor);

        // 150 characters is both the size below which a pair without a complete sentence is
        // rejected and the minimum length a side needs before it may grow to take in a missed
        // sentence.
        const int sentenceBoundary = 150;

        string beforeCut = diff.GetTextBeforePoint(Side.Left, cut.LeftPos, leftContextSize);
        string afterCut = diff.GetTextAfterPoint(Side.Left, cut.LeftPos + cut.Length, leftContextSize);
        string beforePaste = diff.GetTextBeforePoint(Side.Right, paste.RightPos, rightContextSize);
        string afterPaste = diff.GetTextAfterPoint(Side.Right, paste.RightPos + paste.Length, rightContextSize);

        TypographicInfo cutInfo = TypographicInfo.From(cutText, beforeCut, afterCut);
        TypographicInfo pasteInfo = TypographicInfo.From(pasteText, beforePaste, afterPaste);
        // A pair already aligned on both sides is returned unchanged, before any further test.
        if (cutInfo.IsSentenceAligned && pasteInfo.IsSentenceAligned)
        {
            return (cut, paste);
        }

        // For example, lengths 120 and 400 where the cut holds no complete sentence: the minimum
        // count is 0 and 120 < 150, so the pair is rejected.
        if (Math.Min(cutInfo.CompleteSentenceCount, pasteInfo.CompleteSentenceCount) == 0 && Math.Min(cut.Length, paste.Length) < sentenceBoundary)
        {
            // Don't expand small Cut-Paste pairs if either contains no complete sentence.
            return (null, null);
        }

        // Expand text.
        if (cutInfo.FirstSentenceIsComplete && !pasteInfo.FirstSentenceIsComplete)
        {
            // Only the side whose first sentence is partial is adjusted, and only by growing left
            // when FirstSentenceIsMiss finds a positive length; a side of 150 characters or less
            // is left as it is.
            if (paste.Length > sentenceBoundary)
            {
                TypographicInfo beforePasteInfo = TypographicInfo.From(beforePaste, string.Empty, pasteText);
                int leftExpansionSignedLength = FirstSentenceIsMiss(pasteInfo, beforePasteInfo);
                if (leftExpansionSignedLength > 0)
                {
                    paste = paste.ExpandLeft(leftExpansionSignedLength);
                }
            }
        }
        else if (pasteInfo.FirstSentenceIsComplete && !cutInfo.FirstSentenceIsComplete)
        {
            if (cut.Length > sentenceBoundary)
            {
                TypographicInfo beforeCutInfo = TypographicInfo.From(beforeCut, string.Empty, cutText);
                int leftExpansionSignedLength = FirstSentenceIsMiss(cutInfo, beforeCutInfo);
                if (leftExpansionSignedLength > 0)
                {
                    cut = cut.ExpandLeft(leftExpansionSignedLength);
                }
            }
        }
        else if (!(cutInfo.FirstSentenceIsComplete || pasteInfo.FirstSentenceIsComplete))
        {
            // Both first sentences are partial here, so both sides are tested for a leftward miss
            // before either is changed.
            TypographicInfo beforePasteInfo = TypographicInfo.From(beforePaste, string.Empty, pasteText);
            int pasteLeftExpansionSignedLength = FirstSentenceIsMiss(pasteInfo, beforePasteInfo);
            TypographicInfo beforeCutInfo = TypographicInfo.From(beforeCut, string.Empty, cutText);
            int cutLeftExpansionSignedLength = FirstSentenceIsMiss(cutInfo, beforeCutInfo);

            // Both sides grow only if both are misses and both exceed 150 characters. In every
            // other case, the else branch trims the partial first sentence from both sides, even
            // if one side alone was a miss.
            if (cutLeftExpansionSignedLength > 0 && cut.Length > sentenceBoundary && pasteLeftExpansionSignedLength > 0 && paste.Length > sentenceBoundary)
            {
                cut = cut.ExpandLeft(cutLeftExpansionSignedLength);
                paste = paste.ExpandLeft(pasteLeftExpansionSignedLength);
            }
            else
            {
                int cutLeftMarginSignedLength = ExpandLeftToLeftSentenceMargin(cutInfo);
                int pasteLeftMarginSignedLength = ExpandLeftToLeftSentenceMargin(pasteInfo);

                cut = cut.ExpandLeft(cutLeftMarginSignedLength);
                paste = paste.ExpandLeft(pasteLeftMarginSignedLength);
            }
        }

        // Trimming with a negative amount can leave a side null; that rejects the pair before the
        // right edge is examined.
        if (cut == null || paste == null)
        {
            return (null, null);
        }

        // Mirrors the left-edge logic on the last sentence, reading the text after each piece and
        // using ExpandRight.
        if (cutInfo.LastSentenceIsComplete && !pasteInfo.LastSentenceIsComplete)
        {
            if (paste.Length > sentenceBoundary)
            {
                TypographicInfo afterPasteInfo = TypographicInfo.From(afterPaste, pasteText, string.Empty);
                int rightExpansionSignedLength = LastSentenceIsMiss(pasteInfo, afterPasteInfo);
                if (rightExpansionSignedLength > 0)
                {
                    paste = paste.ExpandRight(rightExpansionSignedLength);
                }
            }
        }
        else if (pasteInfo.LastSentenceIsComplete && !cutInfo.LastSentenceIsComplete)
        {
            if (cut.Length > sentenceBoundary)
            {
                TypographicInfo afterCutInfo = TypographicInfo.From(afterCut, cutText, string.Empty);
                int rightExpansionSignedLength = LastSentenceIsMiss(cutInfo, afterCutInfo);
                if (rightExpansionSignedLength > 0)
                {
                    cut = cut.ExpandRight(rightExpansionSignedLength);
                }
            }
        }
        else if (!(cutInfo.LastSentenceIsComplete || pasteInfo.LastSentenceIsComplete))
        {
            TypographicInfo afterCutInfo = TypographicInfo.From(afterCut, cutText, string.Empty);
            int cutRightExpansionSignedLength = LastSentenceIsMiss(cutInfo, afterCutInfo);
            TypographicInfo afterPasteInfo = TypographicInfo.From(afterPaste, pasteText, string.Empty);
            int pasteRightExpansionSignedLength = LastSentenceIsMiss(pasteInfo, afterPasteInfo);
            if (cutRightExpansionSignedLength > 0 && cut.Length > sentenceBoundary && pasteRightExpansionSignedLength > 0 && paste.Length > sentenceBoundary)
            {
                cut = cut.ExpandRight(cutRightExpansionSignedLength);
                paste = paste.ExpandRight(pasteRightExpansionSignedLength);
            }
            else
            {
                int cutRightMarginSignedLength = ExpandRightToRightSentenceMargin(cutInfo);
                int pasteRightMarginSignedLength = ExpandRightToRightSentenceMargin(pasteInfo);

                cut = cut.ExpandRight(cutRightMarginSignedLength);
                paste = paste.ExpandRight(pasteRightMarginSignedLength);
            }
        }
        // The right-edge trims can also leave a side null, which again rejects the pair.
        if (cut == null || paste == null)
        {
            return (null, null);
        }
        return (cut, paste);
    }

    /// <summary>Measure length from start of first <paramref name="info"/> sentence to end of last
    /// sentence of prev <paramref name="prevInfo"/>. The <paramref name="info"/> sentence is
    /// considered a "miss" when it is not a complete sentence but the <paramref name="prevInfo"/>
    /// sentence is, and the <paramref name="prevInfo"/> sentence seems properly integrated into preceding
    /// text.</summary>
    /// <returns>How far to expand <paramref name="info"/> leftward to realize a miss. Returns
    /// -1 if <paramref name="info"/> isn't a miss or piece is too small relative to preceding piece.</returns>
    private static int FirstSentenceIsMiss(TypographicInfo info, TypographicInfo prevInfo)
    {
        // Precondition: callers reach here only when the piece's first sentence is partial.
        Assert.That(!info.FirstSentenceIsComplete, "!info.FirstSentenceIsComplete");
        int beforePasteSentenceCount = prevInfo.Sentences.Count;
        if (beforePasteSentenceCount < 2) // Could be so-called "zero" or 1.
        {
            return -1; // Not a miss because not preceded by a full sentence.
        }
        string beforePasteLastSentence = prevInfo.Sentences[beforePasteSentenceCount - 1];
        string pasteFirstSentence = info.Sentences[0];
        if (pasteFirstSentence.Length <= 2)
        {
            return -1; // We're not going to realize a miss if we don't expand at all.
        }
        // If the preceding sentence is no longer than the partial fragment, the piece grows by
        // that sentence's length. For example, a 40-character preceding sentence and a
        // 60-character fragment return 40.
        if (beforePasteLastSentence.Length <= pasteFirstSentence.Length)
        {
            return beforePasteLastSentence.Length;
        }
        int prevParagraphCount = prevInfo.Paragraphs.Count;
        bool beforePasteSentenceIsFullParagraph = prevParagraphCount > 1 &&
                                                  prevInfo.Paragraphs[prevParagraphCount - 1] == beforePasteLastSentence;
        int pasteFirstParagraphLength = info.Paragraphs[0].Length;
        // A longer preceding sentence is still taken if it forms its own paragraph and is at most
        // 0.4 of the piece's first paragraph. For example, 100 <= 0.4 * 300 = 120 returns 100.
        if (beforePasteSentenceIsFullParagraph && beforePasteLastSentence.Length <= 0.4f * pasteFirstParagraphLength)
        {
            return beforePasteLastSentence.Length;
        }
        return -1; // Not calling it a miss.
    }

    /// <summary>
    /// Mirror of FirstSentenceIsMiss for the right edge: it returns the length of the following
    /// text's first sentence to grow rightward, or -1 when that is not a miss. The precondition
    /// requires the piece's last sentence to be partial.
    /// </summary>
    private static int LastSentenceIsMiss(TypographicInfo info, TypographicInfo nextInfo)
    {
        Assert.That(!info.LastSentenceIsComplete, "!info.LastSentenceIsComplete");
        if (nextInfo.Sentences.Count < 2)
        {
            return -1;
        }
        string pasteLastSentence = info.Sentences[info.Sentences.Count - 1];
        string nextFirstSentence = nextInfo.Sentences[0];
        if (pasteLastSentence.Length <= 2)
        {
            return -1; // We're not going to realize a miss if we don't expand.
        }
        int nextFirstSentenceLength = nextFirstSentence.Length;
        // For example, a 30-character following sentence after a 50-character partial last
        // sentence returns 30.
        if (nextFirstSentence.Length <= pasteLastSentence.Length)
        {
            return nextFirstSentenceLength;
        }
        bool nextSentenceIsFullParagraph = nextInfo.Paragraphs.Count > 1 &&
                                                  nextInfo.Paragraphs[0] == nextFirstSentence;
        int pasteFirstParagraphLength = info.Paragraphs[0].Length;
        if (nextSentenceIsFullParagraph && nextFirstSentence.Length <= 0.4f * pasteFirstParagraphLength)
        {
            return nextFirstSentenceLength;
        }
        return -1; // Not calling it a miss.
    }

    /// <summary>
    /// Returns the negated length of the partial first sentence, so passing it to ExpandLeft trims
    /// that fragment off. For example, a 12-character fragment gives -12.
    /// </summary>
    private static int ExpandLeftToLeftSentenceMargin(TypographicInfo info)
    {
        Assert.That(!info.FirstSentenceIsComplete, "!info.FirstSentenceIsComplete");
        return -info.Sentences[0].Length;
    }

    /// <summary>
    /// Returns the negated length of the partial last sentence, so passing it to ExpandRight trims
    /// that fragment off the end.
    /// </summary>
    private static int ExpandRightToRightSentenceMargin(TypographicInfo info)
    {
        Assert.That(!info.LastSentenceIsComplete, "!info.LastSentenceIsComplete");
        return -info.Sentences[info.Sentences.Count - 1].Length;
    }

    // Returns the moves sorted by asc. cut (or paste) position and desc. length, with overlapping
    // moves on that side trimmed or dropped.
    private static IEnumerable<(AdjustedChange, AdjustedChange)> ExpandCuts(ICollection<(AdjustedChange, AdjustedChange)> moves, MoveType moveType)
    {
        if (!moves.Any())
        {
            yield break;
        }
        bool isCut = moveType == MoveType.Cut;
        // At equal start positions the longer move comes first, so shorter moves at the same start
        // are caught as contained. For example, moves at position 10 of lengths 30 and 20 give an
        // overlap of 30 >= 20, and the second is skipped.
        List<(AdjustedChange, AdjustedChange)> moveList = isCut ?
                        moves.OrderBy(mv => mv.Item1.LeftPos).ThenByDescending(mv => mv.Item1.Length).ToList() :
                        moves.OrderBy(mv => mv.Item2.RightPos).ThenByDescending(mv => mv.Item2.Length).ToList();
        (AdjustedChange cut, AdjustedChange paste) = moveList.First();
        foreach ((AdjustedChange, AdjustedChange) other in moveList.Skip(1))
        {
            AdjustedChange otherCut = other.Item1;
            AdjustedChange otherPaste = other.Item2;

            // The single move in (cut, paste) is the current one. Each later move is measured
            // against where the current move ends. For example, a current move at 10 of length 20
            // and another at 25 give an overlap of 10 + 20 - 25 = 5.
            int overlapLength = isCut ?
                                cut.LeftPos + cut.Length - otherCut.LeftPos :
                                paste.RightPos + paste.Length - otherPaste.RightPos;
            if (overlapLength <= 0)
            {
                // No overlap.
                yield return (cut, paste);
                cut = otherCut;
                paste = otherPaste;
                continue;
            }

            if (overlapLength >= (isCut ? otherCut.Length : otherPaste.Length))
            {
                // "other" lies entirely within the current move. Skip "other".
                continue;
            }

            // A positive value can occur because an earlier trim at the end of this loop moves the
            // current start to the right, past the next move's start. The next move is then
            // trimmed on both sides by the difference, and the overlap shrinks by the same amount.
            int diffLeftPos = isCut ? cut.LeftPos - otherCut.LeftPos : paste.RightPos - otherPaste.RightPos;
            if (diffLeftPos > 0)
            {
                // Current move starts to the right of "other", so shrink "other" to match.
                if (otherCut.Length <= diffLeftPos || otherPaste.Length <= diffLeftPos)
                {
                    continue;
                }
                otherCut = otherCut.ExpandLeft(-diffLeftPos);
                otherPaste = otherPaste.ExpandLeft(-diffLeftPos);
                overlapLength -= diffLeftPos;
            }

            // The overlap is removed from the current move's end when its right adjustment exceeds
            // the other move's left adjustment; otherwise it is removed from the other move's
            // start.
            bool shrinkCurrent = isCut ?
                                 cut.RightAdjustment > otherCut.LeftAdjustment :
                                 paste.RightAdjustment > otherPaste.LeftAdjustment;
            if (shrinkCurrent)
            {
                // Give the overlap to "other"; keep the current move only if something is left of it.
                if (cut.Length > overlapLength && paste.Length > overlapLength)
                {
                    cut = cut.ExpandRight(-overlapLength);
                    paste = paste.ExpandRight(-overlapLength);
                    yield return (cut, paste);
                }
                cut = otherCut;
                paste = otherPaste;
                continue;
            }

            // Give the overlap to the current move; drop "other" if nothing is left of it.
            if (otherCut.Length <= overlapLength || otherPaste.Length <= overlapLength)
            {
                continue;
            }
            yield return (cut, paste);
            // In the 10/20 and 25/15 example, the other move now starts at 30 with length 10 and
            // becomes the current move.
            cut = otherCut.ExpandLeft(-overlapLength);
            paste = otherPaste.ExpandLeft(-overlapLength);
        }
        // The list is non-empty here, so the last current move is always yielded.
        yield return (cut, paste);
    }
}
