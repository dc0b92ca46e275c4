using System.Diagnostics.CodeAnalysis;
using System.Text;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

/// <summary>
/// A transform encoding the rule that list number additions/deletions should be beside
/// matching additions/deletions of paragraphs.
///
/// When such a range is found, the text before the first paragraph-and-number pair and the text
/// after it are diffed separately, with the paragraph-and-number pair kept equal in between.
/// </summary>
internal partial class NumberingAlignmentTransform
{
    private readonly char numberingCharacter;
    private readonly string pNcPairString;
    private readonly CharacterOptions characterOptions;

    public NumberingAlignmentTransform(
        ComparisonState state,
        CharacterOptions characterOptions)
    {
        this.characterOptions = characterOptions;
        this.numberingCharacter = state.SpecialCharacterManager
            .GetSpecialCharactersForType<NumberingCodec>()
            .Single();
        // A paragraph break followed immediately by the list number character; this is the unit
        // that is kept equal between the two separately diffed parts.
        this.pNcPairString = $"{'\n'}{this.numberingCharacter}";
    }

    private enum HereStatus
    {
        Match,
        None,
        Both,
    }

    private record struct ResultInfo(Side Side, int Count);

    /// <summary>
    /// Operations not inside a matched range pass through unchanged and in their original order.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065")]
    public IEnumerable<Operation> Align(Operation[] operations)
    {
        OperationsEnumerator e = new OperationsEnumerator(operations);
        while (e.MoveNext())
        {
            // On success the enumerator has already moved to the last operation of the range, so
            // the next MoveNext resumes after it.
            if (TryFindInsertedListNumbers(e, out List<Operation>? range))
            {
                // LeftText and RightText rebuild each side's full text over the range so it can be
                // split at the pair and diffed again.
                string rangeStart = range.Select(op => op.LeftText).StringConcat();
                string rangeEnd = range.Select(op => op.RightText).StringConcat();
                (string leftPrefix, string leftListNumberWord) = SplitOutListNumberWord(rangeStart);
                (string rightPrefix, string rightListNumberWord) = SplitOutListNumberWordLastly(rangeEnd);
                // The left side is split at its first pair and the right side at its last, so the
                // text before each pair is aligned and then the text after.
                foreach (Operation op in AlignedDiff(leftPrefix, rightPrefix))
                {
                    yield return op;
                }

                // The list number diff algorithm doesn't account for newlines... no need for it,
                // since it's a transform on something that doesn't currently accept newlines.
                // We'll delimit with newlines manually.
                yield return new Equal(this.pNcPairString);
                foreach (Operation op in AlignedDiff(leftListNumberWord, rightListNumberWord))
                {
                    yield return op;
                }
            }
            else
            {
                yield return e.Current;
            }
        }
    }

    /// <summary>
    /// Find a range that starts with a list number added or deleted together with a paragraph on
    /// one side and ends with a list number added or deleted on the other side, with no newline
    /// in the operations between them.
    /// </summary>
    /// <returns>
    /// <c>true</c> if we've found such a range, with <paramref name="range"/> bound to the
    /// operations to be rewritten and the enumerator moved to the end of the range.
    /// <c>false</c> otherwise, with <paramref name="range"/> left null.
    /// </returns>
    private bool TryFindInsertedListNumbers(OperationsEnumerator enumerator, [NotNullWhen(true)] out List<Operation>? range)
    {
        range = null;

        if (!TryFindFirstListNumberWithinAnyRange(enumerator, out ResultInfo info1))
        {
            return false;
        }

        OperationsEnumerator peeker = enumerator.Clone();
        // Skips the operations already used by the first match; Count is 2 when the decision
        // needed the following grouped DelIns.
        peeker.MoveNext(info1.Count - 1);

        while (peeker.MoveNext())
        {
            switch (peeker.Current)
            {
                case Equal equal:
                    // A newline in equal text ends the search, since the range may not cross a
                    // paragraph boundary.
                    if (equal.Eq.Contains('\n'))
                    {
                        return false;
                    }

                    break;
                case DelIns delIns:
                    if (NowAllowsListNumberWithinRange(peeker, out ResultInfo info2))
                    {
                        // We have our second or final list number range! Check that the paragraphs and
                        // list numbers aren't on the same side -- that's no good for us.
                        if (info1.Side == info2.Side)
                        {
                            return false;
                        }

                        // Range length counts the start operation, everything up to the peeker,
                        // and the operations used by the second match.
                        int historyLength = enumerator.DistanceTo(peeker) + info2.Count;
                        range = enumerator.PeekNext(historyLength);

                        enumerator.MoveNext(historyLength - 1);

                        return true;
                    }

                    // Checked only after the second-number test, because the closing DelIns itself
                    // can contain a newline.
                    if (delIns.Del.Contains('\n'))
                    {
                        return false;
                    }

                    if (delIns.Ins.Contains('\n'))
                    {
                        return false;
                    }

                    break;
                default:
                    // Operations are expected to be only Equal or DelIns.
                    throw new InvalidCaseException(peeker.Current);
            }
        }

        return false;
    }

    /// <summary>
    /// Find the first (and only the first) combined added/deleted list number in the current range.
    /// </summary>
    private bool TryFindFirstListNumberWithinAnyRange(OperationsEnumerator enumerator, out ResultInfo info)
    {
        info = default;
        if (enumerator.Current is not DelIns delIns)
        {
            return false;
        }

        switch (IsFirstListNumberForBoundHere(delIns, out var side))
        {
            case HereStatus.Match:
                info = new(side, 1);
                return true;
            case HereStatus.Both:
                // The newline ended the current DelIns, so the character that decides the match
                // lies in the next grouped DelIns.
                if (enumerator.TryPeekNextDelIns(out OperationsEnumerator.GroupedDelIns? nextDelIns))
                {
                    switch (IsFirstListNumberForBoundHere(nextDelIns.DelIns, out side))
                    {
                        case HereStatus.Match:
                            info = new(side, nextDelIns.Count);
                            return true;
                    }
                }

                break;
        }

        // otherwise, this is either mismatched, or not a list number at all
        return false;
    }

    private HereStatus IsFirstListNumberForBoundHere(DelIns op, out Side side)
    {
        side = default;

        // Inserted text is checked before deleted text, so a DelIns matching on both sides is
        // reported as Right.
        HereStatus ins = IncludesListNumberFirst(op.Ins);
        switch (ins)
        {
            case HereStatus.Match:
                side = Side.Right;
                return HereStatus.Match;
            case HereStatus.Both:
                return HereStatus.Both;
        }

        HereStatus del = IncludesListNumberFirst(op.Del);
        switch (del)
        {
            case HereStatus.Match:
                side = Side.Left;
                return HereStatus.Match;
            case HereStatus.Both:
                return HereStatus.Both;
        }

        return HereStatus.None;
    }

    private bool NowAllowsListNumberWithinRange(OperationsEnumerator enumerator, out ResultInfo info)
    {
        info = default;
        if (enumerator.Current is not DelIns delIns)
        {
            return false;
        }

        switch (IsSecondOrLaterListNumber(delIns, out Side side))
        {
            case HereStatus.Match:
                info = new(side, 1);
                return true;
            case HereStatus.Both:
                if (enumerator.TryPeekNextDelIns(out OperationsEnumerator.GroupedDelIns? nextDelIns))
                {
                    switch (IsSecondOrLaterListNumber(nextDelIns.DelIns, out side))
                    {
                        case HereStatus.Match:
                            info = new(side, nextDelIns.Count);
                            return true;
                    }
                }

                break;
        }

        // otherwise, this is either mismatched, or not a list number at all
        return false;
    }

    private HereStatus IsSecondOrLaterListNumber(DelIns op, out Side side)
    {
        side = default;

        // Here deleted text is checked first, the reverse of the first-number order.
        HereStatus del = IncludesListNumberLast(op.Del);
        switch (del)
        {
            case HereStatus.Match:
                side = Side.Left;
                return HereStatus.Match;
            case HereStatus.Both:
                return HereStatus.Both;
        }

        HereStatus ins = IncludesListNumberLast(op.Ins);
        switch (ins)
        {
            case HereStatus.Match:
                side = Side.Right;
                return HereStatus.Match;
            case HereStatus.Both:
                return HereStatus.Both;
        }

        return HereStatus.None;
    }

    /// <summary>
    /// indexFunc chooses which newline is examined, first or last, which is how the First and Last
    /// variants differ.
    /// </summary>
    private HereStatus IncludesListNumberFirst(StringBuilder text) => IncludesListNumberFirst(text, text.IndexOf);

    private HereStatus IncludesListNumberLast(StringBuilder text) => IncludesListNumberFirst(text, text.LastIndexOf);

    private HereStatus IncludesListNumberFirst(StringBuilder text, Func<char, int> indexFunc)
    {
        int ix = indexFunc.Invoke('\n');
        if (ix == -1)
        {
            // allow the DelIns to go on, no matter where the number is (if there is a number)
            return HereStatus.None;
        }

        // A trailing newline leaves the next character unknown, so the caller must look at the
        // following operation.
        if (ix == (text.Length - 1))
        {
            // the paragraph mark is at the end of the current operation, so we can't tell for sure
            // and we have to wait until the next operation to make the decision
            return HereStatus.Both;
        }

        if (text[ix + 1] != this.numberingCharacter)
        {
            // the letter after the paragraph is not a list number
            return HereStatus.None;
        }

        return HereStatus.Match;
    }

    private (string, string) SplitOutListNumberWord(string text)
    {
        int ix = text.IndexOf(this.pNcPairString, StringComparison.Ordinal);
        // Reached only after a match found a newline followed by the numbering character on this
        // side, so the pair is present.
        Assert.That(ix != -1, "ix != -1");
        return (text[..ix], text[(ix + this.pNcPairString.Length)..]);
    }

    private (string, string) SplitOutListNumberWordLastly(string text)
    {
        int ix = text.LastIndexOf(this.pNcPairString, StringComparison.Ordinal);
        Assert.That(ix != -1, "ix != -1");
        return (text[..ix], text[(ix + this.pNcPairString.Length)..]);
    }

    /// <summary>
    /// Generate a diff between two strings.
    /// </summary>
    private IEnumerable<Operation> AlignedDiff(string left, string right)
    {
        // Empty inputs are handled here so the character diff is only run when both sides have
        // text.
        if (left.IsNullOrEmpty() && right.IsNullOrEmpty())
        {
            yield break;
        }

        if (left.IsNullOrEmpty())
        {
            yield return new DelIns(null, right);
            yield break;
        }

        if (right.IsNullOrEmpty())
        {
            yield return new DelIns(left, null);
            yield break;
        }

        EditScript ES = CDiff.SuffixAutomaton.BasicDiffExtended(
          left,
          right,
          this.characterOptions.Sentinels,
          this.characterOptions.AdditionalWordBoundaries,
          this.characterOptions.LocalCleanupStrategy,
          this.characterOptions.BlockMarkers);

        foreach (Operation op in ES.Values)
        {
            yield return op;
        }
    }
}
