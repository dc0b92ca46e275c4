/*
 * Slides deletions and insertions in an edit script along the equal text around them, so each sits
 * where its borders read most naturally, without changing the text the script produces.
 * ImproveAlignment walks the skip-list nodes. For each eligible DelIns it asks GetMaxPrefixSuffix
 * how far the deleted text, and then the inserted text, can slide and which offset scores best.
 * That search uses MarkOuterCharacters for line-boundary flags and ScoreMovingUnifier for scores.
 * GetInsChange or GetDelChange turns the chosen offset into a small script that replaces the
 * neighbouring nodes in the same diff, which is then returned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CDiff.LocalCleanup;

internal static class DelInsShifter
{
  /// <summary>
  /// PureOnly shifts only DelIns nodes with an empty side; AllDelIns also shifts mixed ones, which
  /// must then beat the score of their unshifted position.
  /// </summary>
  public enum AlignmentStrategy
  {
    PureOnly,
    AllDelIns
  }

  private static readonly char[] PeriodOrExclamationOrQuestionMark = ['.', '!', '?'];

  /// <summary>
  /// blockMarkers may be null, in which case no character counts as a block marker.
  /// </summary>
  public static EditScript ImproveAlignment(EditScript diff, AlignmentStrategy alignmentStrategy = AlignmentStrategy.PureOnly, BlockMarkers blockMarkers = null)
  {
    ISkipListNode<Key, Operation> node = diff.FirstOrDefault();
    while (node != null)
    {
      if (node.Value is DelIns singleDeletion)
      {
        bool isPure = IsPureDelIns(singleDeletion);
        if (alignmentStrategy != AlignmentStrategy.PureOnly || isPure)
        {
          string delChars = singleDeletion.Del.ToString();
          string insChars = singleDeletion.Ins.ToString();
          // When the previous node is equal text, the replacement starts at its key so the rebuilt
          // script can absorb it; otherwise leftCtx is empty and the DelIns node's own key is
          // used.
          Key startKey = node.Prev?.Value.Op == Op.Eq ? node.Prev.Key : node.Key;
          string leftCtx = node.Prev?.Value.Op == Op.Eq ? node.Prev.Value.Eq.ToString() : string.Empty;
          string rightCtx = node.Next?.Value.Op == Op.Eq ? node.Next.Value.Eq.ToString() : string.Empty;

          // A positive result shifts right into rightCtx by that many chars, a negative one shifts
          // left into leftCtx, and zero leaves the edit in place; an empty deletion always yields
          // zero here.
          int maxPrefixSuffix = delChars.Length == 0 ? 0 : GetMaxPrefixSuffix(leftCtx, delChars, rightCtx, isPure, blockMarkers);
          var isDelSymAdjacentToPeriod = insChars.IsWhitespaceOrPunctuation() || maxPrefixSuffix < 0;
          // The deleted side is tried first, and the inserted side is only considered when the
          // deletion is not moved.
          if (maxPrefixSuffix != 0 && isDelSymAdjacentToPeriod)
          {
            EditScript newScript = GetInsChange(singleDeletion, maxPrefixSuffix, startKey, leftCtx, rightCtx);
            // The returned node is stepped forward here and again at the loop end before the next
            // DelIns check.
            node = diff.ReplaceRange(newScript);
            node = node?.Next;
          }
          else
          {
            // Same search for the inserted text, which is then moved while the deletion keeps its
            // place.
            int suffixPrefix = insChars.Length == 0 ? 0 : GetMaxPrefixSuffix(leftCtx, insChars, rightCtx, isPure, blockMarkers);
            var isInsSymAdjacentToPeriod = delChars.IsWhitespaceOrPunctuation() || suffixPrefix > 0;
            if (suffixPrefix != 0 && isInsSymAdjacentToPeriod)
            {
              EditScript newScript = GetDelChange(singleDeletion, suffixPrefix, startKey, leftCtx, rightCtx);
              node = diff.ReplaceRange(newScript);
              node = node?.Next;
            }
          }
        }
      }

      node = node?.Next;
    }
    return diff;
  }

  /// <summary>
  /// True unless both sides are non-empty, so a null DelIns or one with an empty or null side
  /// counts as pure.
  /// </summary>
  private static bool IsPureDelIns(DelIns delIns)
  {
    bool hasBoth = delIns != null
      && delIns.Del is { Length: > 0 }
      && delIns.Ins is { Length: > 0 };
    return !hasBoth;
  }

  /// <summary>
  /// Returns the best signed offset for delChars between the two contexts, or 0 when it cannot
  /// slide or no shifted position scores higher.
  /// </summary>
  private static int GetMaxPrefixSuffix(string leftCtx, string delChars, string rightCtx, bool isPure, BlockMarkers blockMarkers)
  {
    int numCharsAtStart = 0;
    if (rightCtx.Length != 0)
    {
      int common = Math.Min(delChars.Length, rightCtx.Length);
      // Counts how far delChars can slide right; e.g. del "cd" before right "cde" gives 2, since
      // deleting either "cd" of "cdcde" leaves "cde".
      for (; numCharsAtStart < common && delChars[numCharsAtStart] == rightCtx[numCharsAtStart]; numCharsAtStart++) { }

      // Once the whole deletion matches, comparison continues against delChars+rightCtx, so a
      // repeating pattern can slide further than its own length.
      if (numCharsAtStart == common && rightCtx.Length > delChars.Length)
      {
        string shifted = delChars + rightCtx;
        for (; numCharsAtStart < rightCtx.Length && shifted[numCharsAtStart] == rightCtx[numCharsAtStart]; numCharsAtStart++) { }
      }
    }

    int numCharsAtEnd = 0;
    if (leftCtx.Length != 0)
    {
      int common = Math.Min(delChars.Length, leftCtx.Length);
      // Counted as a negative number; e.g. del "ba" after left "xa" gives -1, because deleting
      // "ab" or "ba" from "xaba" both leave "xa".
      for (; -numCharsAtEnd < common && delChars[delChars.Length - 1 + numCharsAtEnd] == leftCtx[leftCtx.Length - 1 + numCharsAtEnd]; numCharsAtEnd--) { }

      if (numCharsAtEnd == -common && leftCtx.Length > delChars.Length)
      {
        string shifted = leftCtx + delChars;
        for (; -numCharsAtEnd < leftCtx.Length && shifted[shifted.Length - 1 + numCharsAtEnd] == leftCtx[leftCtx.Length - 1 + numCharsAtEnd]; numCharsAtEnd--) { }
      }
    }

    //no alignable characters are present
    if (numCharsAtStart == 0 && numCharsAtEnd == 0)
      return 0;
    
    string text = leftCtx + delChars + rightCtx;
    // Boundary flags are needed only from the leftmost candidate start to the rightmost candidate
    // end, so the array is indexed from markerStart.
    int markerStart = leftCtx.Length + numCharsAtEnd;
    bool[] isBlockMarker = MarkOuterCharacters(text, markerStart, leftCtx.Length + delChars.Length + numCharsAtStart, blockMarkers);

    // A pure edit starts from -1, so any position scoring at least 0 can win, the original one
    // included; a mixed edit must strictly beat its unshifted score, and offset 0 is skipped
    // below.
    int maxSoftness = isPure ? -1 : TestPosition(leftCtx.Length);
    var bestNumCharsAtEnd = 0;

    // Candidates run from the rightmost shift to the leftmost, and only a strictly higher score
    // replaces the best, so ties keep the rightmost position.
    for (int currentNumCharsAtEnd = numCharsAtStart; currentNumCharsAtEnd >= numCharsAtEnd; currentNumCharsAtEnd--)
    {
      if (currentNumCharsAtEnd == 0 && !isPure)
        continue;

      int currentSoftness = TestPosition(leftCtx.Length + currentNumCharsAtEnd);
      if (currentSoftness > maxSoftness)
      {
        maxSoftness = currentSoftness;
        bestNumCharsAtEnd = currentNumCharsAtEnd;
      }
    }

    return bestNumCharsAtEnd;

    int TestPosition(int startPos)
    {
      int endPos = startPos + delChars.Length;
      // Scores deleting delChars at startPos, reading the boundary flags at both ends relative to
      // markerStart.
      return ScoreMovingUnifier(text, startPos, endPos, isBlockMarker[startPos - markerStart], isBlockMarker[endPos - markerStart], blockMarkers);
    }
  }

  /// <summary>
  /// Higher is better. Both borders on line boundaries score 100, or 80 when the span starts with a
  /// control char or block-end marker or ends with a block-start marker. One border on a line
  /// boundary scores 50, 10 or 5; a sentence end 21 or 22; whitespace on both sides 20; on one side
  /// 7 or 3; otherwise 2 or 0. Spans splitting a surrogate pair score -1.
  /// </summary>
  private static int ScoreMovingUnifier(string text, int delStart, int delEnd, bool outerCharIsBlockStart, bool outerCharIsBlockEnd, BlockMarkers blockMarkers)
  {
    char? beforeDeletion = delStart <= 0 ? null : text[delStart - 1];
    char firstInDeletion = text[delStart];
    char? afterDeletion = delEnd >= text.Length ? null : text[delEnd];
    char lastInDeletion = text[delEnd - 1];

    if(char.IsLowSurrogate(firstInDeletion) || char.IsHighSurrogate(lastInDeletion))
      return -1;

    // Text edges are treated as a space here, so they count as a non-alphanumeric border.
    bool firstCharsDiffer =
      !char.IsLetterOrDigit(beforeDeletion ?? ' ') || !char.IsLetterOrDigit(firstInDeletion);

    bool lastCharsDiffer =
      !char.IsLetterOrDigit(afterDeletion ?? ' ') || !char.IsLetterOrDigit(lastInDeletion);

    // Here text edges are treated as 'a', so they never count as whitespace.
    bool firstCharsWhitespace = char.IsWhiteSpace(beforeDeletion ?? 'a') || char.IsWhiteSpace(firstInDeletion);
    bool lastCharsWhitespace = char.IsWhiteSpace(afterDeletion ?? 'a') || char.IsWhiteSpace(lastInDeletion);

    bool firstCharsSentenceEnd = IsSentenceEnd(text, delStart - 1) || IsSentenceEnd(text, delStart);
    bool lastCharsSentenceEnd = IsSentenceEnd(text, delEnd - 1) || IsSentenceEnd(text, delEnd);

    bool beforeAndAfterDiffer = firstCharsDiffer && lastCharsDiffer;
    bool beforeAndAfterIsWhiteSpace = firstCharsWhitespace && lastCharsWhitespace;

    if (outerCharIsBlockStart && outerCharIsBlockEnd)
    {
      bool blockFeedChar = blockMarkers != null && (blockMarkers.IsEnd(firstInDeletion) || blockMarkers.IsStart(lastInDeletion));
      return char.IsControl(firstInDeletion) || blockFeedChar ? 80 : 100;
    }

    if (outerCharIsBlockStart || outerCharIsBlockEnd)
    {
      if (beforeAndAfterIsWhiteSpace)
        return 50;

      return beforeAndAfterDiffer ? 10 : 5;
    }

    if (firstCharsSentenceEnd || lastCharsSentenceEnd)
    {
      // 22 beats 21, so a span whose first char is the mark loses to other sentence-end
      // placements.
      return IsSentenceEnd(text, delStart) ? 21 : 22;
    }

    if (beforeAndAfterIsWhiteSpace)
      return 20;

    if (firstCharsWhitespace || lastCharsWhitespace)
      return beforeAndAfterDiffer ? 7 : 3;

    return beforeAndAfterDiffer ? 2 : 0;
  }

  /// <summary>
  /// True for '.', '!' or '?' unless a digit is directly on either side, so "3.5" and "v2." don't
  /// count; out-of-range indexes give false.
  /// </summary>
  private static bool IsSentenceEnd(string text, int i)
  {
    if (i < 0 || i >= text.Length)
      return false;
    return text[i].IsAnyOf(PeriodOrExclamationOrQuestionMark)
      && (i-1 < 0 || !char.IsDigit(text[i-1])) && (i + 1 >= text.Length || !char.IsDigit(text[i + 1]));
  }

  /// <summary>
  /// Flags each boundary position p from startPos to endPos, lying between text[p-1] and text[p],
  /// when the nearest non-marker char before it, or at or after it, is a newline. Block-marker
  /// chars are skipped in both scans, so markers next to a newline do not hide the break.
  /// </summary>
  private static bool[] MarkOuterCharacters(string text, int startPos, int endPos, BlockMarkers blockMarkers)
  {
    var isBlockMarker = new bool[endPos - startPos + 1];

    var p = startPos - 1;
    // Seeds the forward scan with the last non-marker char before startPos; reaching the text
    // start gives false.
    for (; p >=0 && IsBlockMarker(p, blockMarkers, text); p--) { }

    var isBlockEnd = p >= 0 && IsNewline(text[p]);
    for (var c = startPos; c <= endPos; c++)
    {
      if (c > startPos && !IsBlockMarker(c-1, blockMarkers, text))
      {
        isBlockEnd = IsNewline(text[c - 1]);
      }
      isBlockMarker[c - startPos] = isBlockEnd;
    }

    var p2 = endPos;
    // Seeds the backward scan with the first non-marker char at or after endPos; reaching the text
    // end gives false.
    for (; p2 < text.Length && IsBlockMarker(p2, blockMarkers, text); p2++) { }

    bool isBlockStart = p2 < text.Length && IsNewline(text[p2]);
    for (var i = endPos; i >= startPos; i--)
    {
      if (i < endPos && !IsBlockMarker(i, blockMarkers, text))
        isBlockStart = IsNewline(text[i]);
      // ORed so a position counts when the break lies on either side of it.
      isBlockMarker[i - startPos] |= isBlockStart;
    }

    return isBlockMarker;
  }

  private static bool IsNewline(char c)
  {
    return c is '\n' or '\f' or '↲' or '↡';
  }

  private static bool IsBlockMarker(int i, BlockMarkers blockMarkers, string text)
  {
    return blockMarkers?.Contains(text[i]) ?? false;
  }

  /// <summary>
  /// A pure deletion is rebuilt with its context. A mixed edit keeps its insertion in place and
  /// moves only the deletion, right through rightCtx for a positive offset or left through leftCtx
  /// for a negative one.
  /// </summary>
  private static EditScript GetInsChange(DelIns singleDeletion, int offset, Key startKey, string leftCtx, string rightCtx)
  {
    EditScript newScript = singleDeletion.Ins.Length == 0
      ? GetChangePureIns(singleDeletion, offset, startKey, leftCtx, rightCtx)
      : offset >= 0
        ? GetChangeMixedDelIns(singleDeletion, offset, startKey + leftCtx.Length, rightCtx)
        : GetChangeReversedMixed(singleDeletion, offset, startKey, leftCtx);
    return newScript;
  }

  /// <summary>
  /// Emits equal text, the deletion at leftCtx.Length+offset and equal text again; the
  /// concatenation equals the old prev+DelIns+next nodes, so only the split moves.
  /// </summary>
  private static EditScript GetChangePureIns(DelIns singleDeletion, int offset, Key startKey, string leftCtx, string rightCtx)
  {
    var repledChar = $"{leftCtx}{singleDeletion.Del}{rightCtx}";
    var midOffset = leftCtx.Length + offset;
    var midLength = singleDeletion.Del.Length;
    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendEqual(repledChar.Substring(0, midOffset));
    newScript.AppendDelIns(repledChar.Substring(midOffset, midLength), null, singleDeletion.Label);
    newScript.AppendEqual(repledChar.Substring(midOffset + midLength));
    return newScript;
  }

  /// <summary>
  /// E.g. left "xa", Del "ba", offset -1 gives Eq "x", Del "ab", Eq "a", then the insertion
  /// appended without the label, still at its old place; the right context is not touched.
  /// </summary>
  private static EditScript GetChangeReversedMixed(DelIns singleDeletion, int offset, Key startKey, string leftCtx)
  {
    Assert.That(offset < 0, "offset < 0");
    var replaced = $"{leftCtx}{singleDeletion.Del}";
    var newOffset = leftCtx.Length + offset;
    var len = singleDeletion.Del.Length;
    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendEqual(replaced.Substring(0, newOffset));
    newScript.AppendDelIns(replaced.Substring(newOffset, len), null, singleDeletion.Label);
    newScript.AppendEqual(replaced.Substring(newOffset + len));
    newScript.AppendDelIns(null, singleDeletion.Ins.ToString());
    return newScript;
  }

  /// <summary>
  /// E.g. Del "cd", right "cde", offset 2 gives Ins, Eq "cd", Del "cd", Eq "e", so the left side
  /// still reads "cdcde" and the right side Ins+"cde".
  /// </summary>
  private static EditScript GetChangeMixedDelIns(DelIns singleDeletion, int offset, Key startKey, string rightCtx)
  {
    Assert.That(offset > 0, "offset > 0");
    var replaced = $"{singleDeletion.Del}{rightCtx}";
    var len = singleDeletion.Del.Length;
    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendDelIns(null, singleDeletion.Ins.ToString());
    newScript.AppendEqual(replaced.Substring(0, offset));
    newScript.AppendDelIns(replaced.Substring(offset, len), null, singleDeletion.Label);
    newScript.AppendEqual(replaced.Substring(offset + len));
    return newScript;
  }

  /// <summary>
  /// Mirrors GetInsChange for the inserted text: the deletion stays where it was and only the
  /// insertion moves.
  /// </summary>
  private static EditScript GetDelChange(DelIns singleDeletion, int offset, Key startKey, string leftCtx, string rightCtx)
  {
    EditScript newScript = singleDeletion.Del.Length == 0
      ? GetChgePureDel(singleDeletion, offset, startKey, leftCtx, rightCtx)
      : offset >= 0
        ? GetChgeMixedInsDel(singleDeletion, offset, startKey + leftCtx.Length, rightCtx)
        : GetChgeReversedInsMix(singleDeletion, offset, startKey, leftCtx);
    return newScript;
  }

  /// <summary>
  /// Moves a pure insertion within leftCtx+Ins+rightCtx, keeping its label.
  /// </summary>
  private static EditScript GetChgePureDel(DelIns singleDeletion, int offset, Key startKey, string leftCtx, string rightCtx)
  {
    var replaced = $"{leftCtx}{singleDeletion.Ins}{rightCtx}";
    var midOffset = leftCtx.Length + offset;
    var midLength = singleDeletion.Ins.Length;

    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendEqual(replaced.Substring(0, midOffset));
    newScript.AppendDelIns(null, replaced.Substring(midOffset, midLength), singleDeletion.Label);
    newScript.AppendEqual(replaced.Substring(midOffset + midLength));
    return newScript;
  }

  /// <summary>
  /// Inserted text moves left into leftCtx, and the deletion is appended after the rebuilt text at
  /// its old place.
  /// </summary>
  private static EditScript GetChgeReversedInsMix(DelIns singleDeletion, int offset, Key startKey, string leftCtx)
  {
    Assert.That(offset < 0, "offset < 0");
    var replaced = $"{leftCtx}{singleDeletion.Ins}";
    var midChrStart = leftCtx.Length + offset;
    var midLength = singleDeletion.Ins.Length;
    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendEqual(replaced.Substring(0, midChrStart));
    newScript.AppendDelIns(null, replaced.Substring(midChrStart, midLength), singleDeletion.Label);
    newScript.AppendEqual(replaced.Substring(midChrStart + midLength));
    newScript.AppendDelIns(singleDeletion.Del.ToString(), null);
    return newScript;
  }

  /// <summary>
  /// Deletion is emitted first at its old place; the insertion moves right by offset through
  /// rightCtx.
  /// </summary>
  private static EditScript GetChgeMixedInsDel(DelIns singleDeletion, int offset, Key startKey, string rightCtx)
  {
    Assert.That(offset > 0, "offset > 0");
    var replaced = $"{singleDeletion.Ins}{rightCtx}";
    var len = singleDeletion.Ins.Length;
    var newScript = new EditScript(startKey.Left, startKey.Right);
    newScript.AppendDelIns(singleDeletion.Del.ToString(), null);
    newScript.AppendEqual(replaced.Substring(0, offset));
    newScript.AppendDelIns(null, replaced.Substring(offset, len), singleDeletion.Label);
    newScript.AppendEqual(replaced.Substring(offset + len));
    return newScript;
  }
}
