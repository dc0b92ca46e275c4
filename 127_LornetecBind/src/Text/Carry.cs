namespace Lornetec.Bind.Text;

/// <summary>
/// Maps a range in the old document to its counterpart in the new one.
///
/// <para>Block alignment is the coarse step; within an aligned block the mapping is positional,
/// so only real edits change anything. Where alignment lost the passage, the anchor matcher
/// still finds it by its wording and the unaligned text around it.
/// Both sides skip spaces.</para>
/// </summary>
public sealed class Carry
{
    public const float AnchorQuality = 0.8f;
    public const int ShortMoveRun = 32;
    public const int MinContext = 12;

    private readonly int[] oldSorted, newSorted, lengths;
    private readonly bool[] inOld, inNew; // character is inside an aligned block
    private (MarkInventory Inventory, string[] Pages)? oldPagesCache, newPagesCache;

    public Carry(TextAlignment alignment, DocumentText oldText, DocumentText newText)
    {
        Old = JoinedText.Of(oldText, null);
        New = JoinedText.Of(newText, null);

        // BlockContaining binary-searches oldSorted, so the blocks must be sorted by OldStart, and
        // the three arrays share one index per block. Array.Fill throws where a block reaches past
        // the end of its text.
        var blocks = alignment.Blocks.OrderBy(b => b.OldStart).ToArray();
        oldSorted = blocks.Select(b => b.OldStart).ToArray();
        newSorted = blocks.Select(b => b.NewStart).ToArray();
        lengths = blocks.Select(b => b.Length).ToArray();

        inOld = new bool[Old.Length];
        inNew = new bool[New.Length];
        foreach (var block in blocks)
        {
            Array.Fill(inOld, true, block.OldStart, block.Length);
            Array.Fill(inNew, true, block.NewStart, block.Length);
        }
    }

    public JoinedText Old { get; }

    public JoinedText New { get; }

    public IReadOnlyList<string> OldPages(MarkInventory inventory)
        => PagesFor(ref oldPagesCache, Old.Document, inventory);

    public IReadOnlyList<string> NewPages(MarkInventory inventory)
        => PagesFor(ref newPagesCache, New.Document, inventory);

    // Page fingerprints, kept for as long as the same inventory asks for them.
    private static string[] PagesFor(ref (MarkInventory Inventory, string[] Pages)? cache,
        DocumentText document, MarkInventory inventory)
    {
        // The cache compares by reference and holds one slot. Another inventory, even an equal
        // one, recomputes and replaces it.
        if (cache is { } hit && ReferenceEquals(hit.Inventory, inventory))
            return hit.Pages;

        cache = (inventory, PageFingerprint.Of(document, inventory));
        return cache.Value.Pages;
    }

    public CarryResult Place(Anchor.Text anchor)
    {
        var carried = MapRange(anchor.Range);
        // Positional mapping always wins. The anchor search runs only on Lost, and Lost is kept
        // when that search finds nothing too.
        return carried is CarryResult.Lost ? MatchAnchor(anchor) ?? carried : carried;
    }

    public CarryResult MapRange(TextRange old)
    {
        var oldNonSpace = Old.NonSpaceIn(old);
        if (oldNonSpace.Count == 0) return new CarryResult.Lost();

        var start = oldNonSpace[0];
        var end = oldNonSpace[^1];
        // A deleted start moves to the end of the preceding block in the new text.
        var newLo = MapOld(start) is var exact && exact >= 0 ? exact : CoveringBlockStart(start);

        var mapped = MapOld(end);
        var newHi = mapped >= 0 ? mapped + 1 : AfterBlock(end);
        // Negative means the start lies before the first block or the end lies after the last.
        if (newLo < 0 || newHi < 0) return new CarryResult.Lost();

        var from = Old.Text[start..(end + 1)];
        if (newHi - newLo == from.Length && New.Text.AsSpan(newLo, from.Length)
                .SequenceEqual(from.AsSpan()))
        {
            // Same text, but without enough aligned frame around it the block aligned onto
            // the wrong place.
            if (!HasContext(start, end, newLo, newHi))
                return new CarryResult.Lost();

            return InPlaceContext(start, end, newLo, newHi)
                ? new CarryResult.Matched(New.RangeOf(newLo, newHi), 1f)
                : new CarryResult.Changed(New.RangeOf(newLo, newHi));
        }

        // Not in place, but close: the run is only kept where it is not much longer than the
        // old passage.
        if (newHi <= newLo || newHi - newLo > 2 * from.Length + ShortMoveRun)
            return new CarryResult.Lost();

        var (lo, hi) = TrimSpaces(New.Text, newLo, newHi);
        if (hi <= lo) return new CarryResult.Lost();
        // TrimSpaces drops only ' ', so a line break anywhere in the run, even at its edge, gives
        // Split.
        if (New.Text.AsSpan(lo, hi - lo).Contains('\n')) return new CarryResult.Split();

        var display = New.RangeOf(lo, hi);
        var to = New.Text[lo..hi];

        // OCR substitutes confusables within a run, so the same passage frequently comes
        // back spelt differently; such a run still counts as a match where its frame is in place.
        var oldPage = Old.PageAt(Old.At(start).Item1);
        var newPage = New.PageAt(New.At(lo).Item1);
        if (oldPage.Origin == TextOrigin.Ocr || newPage.Origin == TextOrigin.Ocr)
        {
            // Equivalent spelling alone is not enough; the frame around the trimmed run must also
            // be in place, or the result falls through to Changed.
            if (OcrConfusion.Equivalent(from, to) && InPlaceContext(start, end, lo, hi))
                return new CarryResult.Matched(display, OcrConfusion.Quality(from, to));
        }

        return new CarryResult.Changed(display);
    }

    /// <summary>Finds an anchor whose start lies outside every aligned block by its wording,
    /// or <c>null</c> where that wording is missing or occurs more than once.</summary>
    public CarryResult.Matched? MatchAnchor(Anchor.Text anchor)
    {
        var indexes = Old.NonSpaceIn(anchor.Range);
        // An anchor that starts inside an aligned block is left to positional mapping.
        if (indexes.Count == 0 || inOld[indexes[0]]) return null;

        // The unaligned run around the anchor's start must be unique in both documents.
        var wording = WordBounded(Old.Text, inOld, indexes[0]);
        // Ambiguous wording returns null rather than picking one of several places.
        if (OccurrenceCount(Old.Text, wording) > 1 || OccurrenceCount(New.Text, wording) > 1)
            return null;

        // Past is inclusive, which is why the slices below end at past + 1.
        var (first, past) = UnalignedRun(inOld, indexes[0]);

        var probe = anchor with
        {
            Before = Old.Text[first..indexes[0]],
            After = Old.Text[(indexes[^1] + 1)..(past + 1)]
        };

        // A candidate must not touch aligned text, and its own unaligned run must read the same,
        // unless both runs are short.
        var place = AnchorMatcher.MatchText(probe, New.Text,
            (start, length) =>
                Array.IndexOf(inNew, true, start, length) < 0 &&
                WordBounded(New.Text, inNew, start) is var found &&
                (found == wording || found.Length <= ShortMoveRun && wording.Length <= ShortMoveRun));
        // The length comes from the collapsed covered text, not from the span the matcher
        // compared.
        return place is null
            ? null
            : new CarryResult.Matched(
                New.RangeOf(place.Value, place.Value + JoinedText.Collapse(probe.Covered).Length),
                AnchorQuality);
    }

    // 0, 1, or 2 for two or more.
    private static int OccurrenceCount(string text, string wording)
    {
        var first = text.IndexOf(wording, StringComparison.Ordinal);
        // The second search starts one past the first hit, so overlapping occurrences also count
        // as two.
        return first < 0 ? 0 : text.IndexOf(wording, first + 1, StringComparison.Ordinal) < 0 ? 1 : 2;
    }

    // The unaligned run around `at`, without surrounding spaces and line breaks.
    private static string WordBounded(string text, bool[] aligned, int at)
    {
        var (start, past) = UnalignedRun(aligned, at);
        return text[start..(past + 1)].Trim(' ', '\n');
    }

    // First and last index of the unaligned run that holds `at`.
    private static (int Start, int Past) UnalignedRun(bool[] aligned, int at)
    {
        var start = at;
        while (start > 0 && !aligned[start - 1]) start--;

        var past = at;
        while (past + 1 < aligned.Length && !aligned[past + 1]) past++;

        return (start, past);
    }

    /// <summary>Whether every non-space character of the old range maps onto the new range in order.</summary>
    public bool Unchanged(TextRange old, TextRange @new)
    {
        var olds = Old.NonSpaceIn(old);
        var news = New.NonSpaceIn(@new);
        return olds.Count == news.Count && olds.Zip(news).All(pair => MapOld(pair.First) == pair.Second);
    }

    /// <summary>Where an old offset lands in the new document, or `-1` where nothing aligns it.</summary>
    public int MapOld(int old)
    {
        var block = BlockContaining(old);
        // With a block at old 10, length 5, new 40: old 12 gives 42, and old 15 lies past the
        // block and gives -1.
        if (block < 0 || old >= oldSorted[block] + lengths[block])
            return -1;

        return newSorted[block] + (old - oldSorted[block]);
    }

    // The block whose old text held `old`, or the one before it where `old` was deleted,
    // or -1 before the first block.
    int BlockContaining(int old)
    {
        var i = Array.BinarySearch(oldSorted, old);
        // ~i is the insertion point, so minus one picks the last block starting before old. With
        // starts {10, 30}, old 20 gives 0 and old 5 gives -1.
        return i >= 0 ? i : ~i - 1;
    }

    // Where the old offset would have been, for a start deleted outright.
    int CoveringBlockStart(int old)
    {
        var block = BlockContaining(old);
        return block < 0 ? -1 : newSorted[block] + lengths[block];
    }

    // From a deleted end to the start of the next block.
    int AfterBlock(int old)
    {
        var block = BlockContaining(old) + 1;
        // Only reached for an end in a gap. It gives -1 where no later block exists.
        return block < oldSorted.Length ? newSorted[block] : -1;
    }

    static (int First, int Past) TrimSpaces(string text, int first, int past)
    {
        while (first < past && text[first] == ' ') first++;
        while (past > first && text[past - 1] == ' ') past--;
        return (first, past);
    }

    // Aligned with its frame on both sides: in place, if the whole thing is.
    bool InPlaceContext(int start, int end, int newLo, int newHi)
        => Side(start - 1, newLo - 1, -1) && Side(end + 1, newHi, 1);

    // Enough aligned characters around the match, counted on both sides together.
    bool HasContext(int start, int end, int newLo, int newHi)
        => Evidence(start - 1, newLo - 1, -1) + Evidence(end + 1, newHi, 1) >= MinContext;

    /// <summary>
    /// Line breaks count as spaces in the frame checks.
    /// </summary>
    bool IsSpaceOrOutside(int newIndex)
        => newIndex < 0 || newIndex >= New.Length || New.Text[newIndex] is '\n' or ' ';

    bool AlignsTo(int oldIndex, int newIndex)
        => oldIndex >= 0 && oldIndex < Old.Length && MapOld(oldIndex) == newIndex;

    bool IsUnalignedText(int newIndex)
        => newIndex >= 0 && newIndex < New.Length && !inNew[newIndex] && New.Text[newIndex] != '\n';

    // Whether the frame character next to a match agrees between the two documents.
    bool Side(int oldIndex, int newIndex, int direction)
    {
        // A text character next to the match must align, and so must the next one further out,
        // unless that one is a space, a break or the edge.
        if (!IsSpaceOrOutside(newIndex))
            return AlignsTo(oldIndex, newIndex) &&
                   (IsSpaceOrOutside(newIndex + direction) || AlignsTo(oldIndex + direction, newIndex + direction));

        // A break on both sides is the same text flowing on; a space followed by unaligned
        // text is a different word joining the match.
        return Old.IsLineBreak(oldIndex) && New.IsLineBreak(newIndex) ||
               newIndex < 0 || newIndex >= New.Length || New.Text[newIndex] != ' ' ||
               !IsUnalignedText(newIndex + direction);
    }

    /// <summary>How many frame characters map onto their position walking away from a match,
    /// capped at `MinContext`.</summary>
    int Evidence(int oldIndex, int newIndex, int direction)
    {
        // Both sides are capped at MinContext, so HasContext passes with, say, 5 aligned
        // characters before and 7 after.
        for (var matched = 0; matched < MinContext; matched++)
        {
            // Near either end of a text, one well-aligned side is enough.
            if (oldIndex < 0 || oldIndex >= Old.Length || newIndex < 0 || newIndex >= New.Length)
                return MinContext;                                // frame ran off the text: counts as full

            // counting stops at the first character that does not map onto its position
            if (MapOld(oldIndex) != newIndex)
                return matched;

            oldIndex += direction;
            newIndex += direction;
        }
        return MinContext;
    }
}
