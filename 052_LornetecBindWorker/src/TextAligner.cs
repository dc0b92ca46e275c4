/*
 * Builds a character-level alignment between two document texts joined into single strings. Align
 * diffs them once over the whole texts, or, with splitFurniture, once over body lines and once
 * over furniture lines, mapping those partial results back onto full-text positions. It then drops
 * any block whose two spans differ, adds repair blocks for text still unaligned, and sorts by old
 * position. The repair pass hashes every 64-character window with a rolling hash, keeps windows
 * lying wholly in unaligned runs, and accepts only a window whose hash occurs once in each whole
 * text and whose characters really match.
 */
using Lornetec.Bind.Text;
using Lornetec.CDiff;
using Lornetec.Collections;

namespace Lornetec.Bind.Worker;

/// <summary>Aligns two document texts: a diff with moves, then a repair pass that aligns unaligned runs starting with the same 64-character window, where that window occurs once on each side.</summary>
public static class TextAligner
{
    public const string Version = "cdiff-moves20/joined1/residual64u";
    public const int MovesThreshold = 20;

    private const int ResidualMatchLength = 64;
    private const ulong HashBase = 1000003UL;

    public static TextAlignment Align(DocumentText oldText, DocumentText newText, string oldHash, string newHash, bool splitFurniture = false, CancellationToken ct = default)
    {
        var old = JoinedText.Of(oldText, null);
        var @new = JoinedText.Of(newText, null);
        List<AlignedBlock> blocks;
        if (!splitFurniture) blocks = Compute(old.Text, @new.Text);
        else
        {
            // Body lines and furniture lines are aligned in separate passes, then mapped back onto the full texts.
            var oldFurn = Furniture.Lines(oldText);
            var newFurn = Furniture.Lines(newText);
            blocks = [];
            foreach (bool want in new[] { false, true })
            {
                var o = JoinedText.Of(oldText, (s, l) => oldFurn.Contains((s, l)) == want);
                var n = JoinedText.Of(newText, (s, l) => newFurn.Contains((s, l)) == want);
                blocks.AddRange(Compute(o.Text, n.Text).SelectMany(b =>
                    MapBlock(b, o, n, old, @new)));
            }
        }
        // Keeps only blocks whose old and new spans hold identical characters, so every Equal or
        // Move block returned is exact text.
        blocks.RemoveAll(b => !old.Text.AsSpan(b.OldStart, b.Length).SequenceEqual(@new.Text.AsSpan(b.NewStart, b.Length)));
        ct.ThrowIfCancellationRequested();
        // Repair sees the filtered list, so text under a dropped block counts as unaligned and can
        // be matched again.
        blocks.AddRange(GapRepairBlocks(old.Text, @new.Text, blocks, ct));
        blocks.Sort((a, b) => a.OldStart.CompareTo(b.OldStart));
        return new(oldHash, newHash, Version, blocks);
    }

    /// <summary>Aligns unaligned runs that begin with the same 64-character window on both sides, where the window occurs exactly once in each text, and extends each match backwards and forwards over equal unaligned characters.</summary>
    private static List<AlignedBlock> GapRepairBlocks(string old, string @new, List<AlignedBlock> aligned, CancellationToken ct)
    {
        var unalignedOld = Unaligned(old.Length, aligned.Select(a => (a.OldStart, a.Length)));
        var unalignedNew = Unaligned(@new.Length, aligned.Select(a => (a.NewStart, a.Length)));
        var newFirst = new Dictionary<ulong, int>();
        foreach (var (pos, hash) in Windows(@new, unalignedNew))
            newFirst[hash] = newFirst.ContainsKey(hash) ? -1 : pos;
        List<(int Pos, ulong Hash)> oldWindows = Windows(old, unalignedOld).Where(w => newFirst.ContainsKey(w.Hash)).ToList();
        if (oldWindows.Count == 0) return new List<AlignedBlock>();
        var hashes = oldWindows.Select(w => w.Hash).ToHashSet();
        // Counts cover the whole texts, aligned parts included, so a window that also appears in
        // aligned text is rejected as ambiguous.
        var oldCount = CountWindows(old, hashes);
        var newCount = CountWindows(@new, hashes);
        var usedOld = new bool[old.Length];
        var usedNew = new bool[@new.Length];
        var repaired = new List<AlignedBlock>();
        // Cancellation is checked only when a window does not directly follow the previous one,
        // that is, at the start of each run of consecutive windows; -2 makes the first window
        // always check.
        int lastOldStart = -2;
        foreach (var (oldPos, hash) in oldWindows)
        {
            if (oldPos != lastOldStart + 1) ct.ThrowIfCancellationRequested();
            lastOldStart = oldPos;
            if (usedOld[oldPos] || oldCount.GetValueOrDefault(hash) != 1 || newCount.GetValueOrDefault(hash) != 1) continue;
            int newPos = newFirst[hash];
            if (newPos < 0 || usedNew[newPos]) continue;
            // The rolling hash wraps, so different text can share a hash; the characters are
            // compared before the match is used.
            if (!old.AsSpan(oldPos, ResidualMatchLength).SequenceEqual(@new.AsSpan(newPos, ResidualMatchLength))) continue;
            // Grows backwards while both preceding characters are unaligned, unclaimed by an
            // earlier repair and equal; fwd then grows forward from the window's end under the
            // same rules.
            int back = 0; while (oldPos - back > 0 && newPos - back > 0 && unalignedOld[oldPos - back - 1] && unalignedNew[newPos - back - 1] && !usedOld[oldPos - back - 1] && !usedNew[newPos - back - 1] && old[oldPos - back - 1] == @new[newPos - back - 1]) back++;
            int fwd = ResidualMatchLength;
            while (oldPos + fwd < old.Length && newPos + fwd < @new.Length && unalignedOld[oldPos + fwd] && unalignedNew[newPos + fwd] && !usedOld[oldPos + fwd] && !usedNew[newPos + fwd] && old[oldPos + fwd] == @new[newPos + fwd]) fwd++;
            Array.Fill(usedOld, true, oldPos - back, back + fwd);
            Array.Fill(usedNew, true, newPos - back, back + fwd);
            // Example: a window at old 200 and new 50 that extends 3 back and to 90 forward gives
            // a Move block at old 197, new 47, length 93, and those 93 positions on each side
            // cannot start or join a later repair.
            repaired.Add(new(oldPos - back, newPos - back, back + fwd, BlockKind.Move));
        }
        return repaired;
    }

    private static bool[] Unaligned(int length, IEnumerable<(int Start, int Length)> aligned)
    {
        var unaligned = new bool[length];
        Array.Fill(unaligned, true);
        foreach (var (start, len) in aligned)
            Array.Fill(unaligned, false, start, len);
        return unaligned;
    }

    /// <summary>The windows that lie wholly inside unaligned runs.</summary>
    private static List<(int Pos, ulong Hash)> Windows(string text, bool[] unaligned)
    {
        // runEnd[i] is the end of the unaligned run containing i, or i itself when i is aligned.
        // Example: with 10 to 79 unaligned and 80 aligned, runEnd[10] is 80, so a window at 16
        // (ending at 80) is kept and one at 17 is not.
        var runEnd = new int[text.Length + 1];
        runEnd[text.Length] = text.Length;
        for (int i = text.Length - 1; i >= 0; i--)
            runEnd[i] = unaligned[i] ? runEnd[i + 1] : i;
        var windows = new List<(int Pos, ulong Hash)>();
        foreach (var (pos, hash) in RollingHashes(text))
            if (runEnd[pos] >= pos + ResidualMatchLength) windows.Add((pos, hash));
        return windows;
    }

    private static Dictionary<ulong, int> CountWindows(string text, HashSet<ulong> hashes)
    {
        var counts = new Dictionary<ulong, int>();
        foreach (var (_, hash) in RollingHashes(text))
            if (hashes.Contains(hash)) counts[hash] = counts.GetValueOrDefault(hash) + 1;
        return counts;
    }

    private static IEnumerable<(int Pos, ulong Hash)> RollingHashes(string text)
    {
        // Texts shorter than a window yield nothing, leaving Windows and CountWindows empty.
        if (text.Length < ResidualMatchLength) yield break;
        ulong highPower = 1UL;
        ulong hash = 0UL;
        for (int i = 0; i < ResidualMatchLength; i++)
        {
            // Polynomial hash with ulong wraparound; highPower ends as HashBase to the 63rd power,
            // the weight of a window's first character.
            hash = hash * HashBase + text[i];
            if (i > 0) highPower *= HashBase;
        }
        yield return (0, hash);
        for (int pos = 1; pos + ResidualMatchLength <= text.Length; pos++)
        {
            // Removes the outgoing character's weight, shifts by the base and adds the incoming
            // character, giving the hash of the 64 characters starting at pos.
            hash = (hash - text[pos - 1] * highPower) * HashBase + text[pos + ResidualMatchLength - 1];
            yield return (pos, hash);
        }
    }

    private static List<AlignedBlock> Compute(string old, string @new)
    {
        var blocks = new List<AlignedBlock>();
        if (old.Length == 0 || @new.Length == 0) return blocks;
        // A move arrives as separate delete and insert nodes sharing an Id; the deletion's old
        // start and the insertion's new start are kept so they can be paired afterwards.
        var deleted = new Dictionary<int, (int OldStart, Move Move)>();
        var inserted = new Dictionary<int, int>();
        foreach (var node in SuffixAutomaton.DiffWithAdvancedMoves(old, @new, MovesThreshold))
        {
            var key = node.Key;
            switch (node.Value)
            {
                case Equal equal:
                    blocks.Add(new(key.Left, key.Right, equal.Eq.Length, BlockKind.Equal));
                    break;
                case Move move:
                    if (move.Del.Length > 0) deleted[move.Id] = (key.Left, move);
                    if (move.Ins.Length > 0) inserted[move.Id] = key.Right;
                    break;
            }
        }
        // Only moves with both sides and an edit list produce blocks, one per Equal edit, offset
        // from the move's starts. Example: deleted at old 100, inserted at new 40, an Equal edit
        // at (5, 3) of length 10 gives a Move block at old 105, new 43, length 10.
        foreach (var (id, (oldStart, move)) in deleted)
        {
            if (!inserted.TryGetValue(id, out var newStart) || move.Edits is null) continue;
            foreach (var edit in move.Edits)
                if (edit.Value is Equal equal)
                    blocks.Add(new(oldStart + edit.Key.Left, newStart + edit.Key.Right, equal.Eq.Length, BlockKind.Move));
        }
        return blocks;
    }

    /// <summary>Maps a block aligned on the partial texts onto the full texts, split wherever the mapped positions stop being contiguous.</summary>
    private static IEnumerable<AlignedBlock> MapBlock(AlignedBlock block, JoinedText subOld, JoinedText subNew, JoinedText old, JoinedText @new)
    {
        // Walks the block one character at a time, growing the current run while both mapped
        // positions advance by one and yielding it at the first break. Example: partial old
        // offsets mapping to full 10, 11, 15, 16 give runs at 10 and 15, each of length 2. A
        // character mapping to -1 on either side ends the run and is dropped.
        int oldStart = -1, newStart = -1, length = 0;
        for (int i = 0; i < block.Length; i++)
        {
            int o = ToFull(subOld, old, block.OldStart + i);
            int n = ToFull(subNew, @new, block.NewStart + i);
            if (length > 0 && o == oldStart + length && n == newStart + length)
            {
                length++;
                continue;
            }
            if (length > 0) yield return new(oldStart, newStart, length, block.Kind);
            if (o < 0 || n < 0)
            {
                oldStart = -1;
                newStart = -1;
                length = 0;
            }
            else
            {
                oldStart = o;
                newStart = n;
                length = 1;
            }
        }
        if (length > 0) yield return new(oldStart, newStart, length, block.Kind);
    }

    private static int ToFull(JoinedText sub, JoinedText full, int offset)
    {
        var (page, pos) = sub.At(offset);
        // Offsets that the partial text does not place on a page return -1, which MapBlock treats
        // as a gap.
        if (page < 0) return -1;
        return full.ToJoined(page, pos);
    }
}
