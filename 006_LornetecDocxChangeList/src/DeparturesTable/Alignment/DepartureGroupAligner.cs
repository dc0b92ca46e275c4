using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using log4net;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Alignment;

/// <summary>
///     Aligns per-file <see cref="DepartureGroup"/> lists into <see cref="AlignedDepartureEntryRow"/>s
///     across N files (file 0 is the base).
///     <para>
///         Alignment keys off <see cref="DepartureGroupKey"/> — the base paragraph index plus a per-paragraph
///         occurrence rank — so several clauses inserted right after the same base paragraph are aligned
///         occurrence-by-occurrence instead of colliding on the paragraph index alone. Insertions with no anchor
///         use a sentinel key with the minimum paragraph index and get no anchor row.
///     </para>
///     <para>
///         Row ordering: the key order is merged across every file that supplied one — start from file 0's keys and
///         splice later files' new keys in place via <see cref="ReconcileOrder"/>, so a clause file <c>k</c> inserted
///         mid-stage lands where file <c>k</c> put it rather than being appended at the end. When two files order two
///         clauses differently the reconciliation keeps the union (the first file that supplied each key wins its
///         position) and logs a warning — every clause still appears, but the exact order is best-effort.
///     </para>
/// </summary>
internal static class DepartureGroupAligner
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DepartureGroupAligner));

    /// <summary>
    ///     Aligns <paramref name="groupsByFile"/> (one ordered list of groups per file) into the view model.
    /// </summary>
    public static IReadOnlyList<AlignedDepartureEntryRow> Align(
        IReadOnlyList<IReadOnlyList<DepartureGroup>> groupsByFile, int fileCount)
    {
        // ToDictionary throws on a duplicate key, so each file's groups must carry distinct keys;
        // the factory's per-paragraph occurrence rank guarantees this for anchored groups.
        var byKey = groupsByFile.Select(groups => groups.ToDictionary(g => g.Key)).ToList();
        // Row order comes from the merged key order alone, never from any single file's list, so a
        // key only a later file has still gets a row.
        var keysInOrder = ReconcileOrder(groupsByFile.Select(g => g.Select(x => x.Key).ToList()).ToList());

        var rows = new List<AlignedDepartureEntryRow>();
        foreach (var key in keysInOrder)
        {
            // The anchorless sentinel group has no anchor row, only insertion rows.
            if (key.OriginalParagraphIndex != int.MinValue)
            {
                AddAnchorRow(rows, key, byKey, fileCount);
            }

            AddInsertionRows(rows, key, byKey, fileCount);
        }

        return rows;
    }

    /// <summary>
    ///     Emits the row that carries a clause group's anchor: file <c>i</c> contributes its own anchor clause, files
    ///     that don't carry this clause leave their cell empty. No row is emitted when no file carries the anchor.
    /// </summary>
    private static void AddAnchorRow(
        List<AlignedDepartureEntryRow> rows,
        DepartureGroupKey key,
        IReadOnlyList<Dictionary<DepartureGroupKey, DepartureGroup>> byKey,
        int fileCount)
    {
        var cellByFile = new Dictionary<int, DepartureEntry>();
        // Files are read by index 0 to fileCount - 1, so fileCount must not exceed
        // groupsByFile.Count or byKey[i] throws.
        for (var i = 0; i < fileCount; i++)
        {
            if (byKey[i].TryGetValue(key, out var group) && group is AnchoredDepartureGroup anchored)
            {
                cellByFile[i] = anchored.Anchor;
            }
        }

        // A key only a leading-insertions group holds gives no anchor, so no anchor row appears
        // for it.
        if (cellByFile.Count > 0)
        {
            // The row id joins paragraph index, occurrence and an "a" suffix so that it stays
            // unique across the table; insertion rows use "i" plus their sub-index.
            rows.Add(new AlignedDepartureEntryRow(key.OriginalParagraphIndex, cellByFile, null,
                $"g:{key.OriginalParagraphIndex}:{key.Occurrence}:a"));
        }
    }

    /// <summary>
    ///     Emits sub-rows for the group's insertions beyond its first clause; a base paragraph that gained
    ///     more than one clause still reads as a single row, with the extra clauses merged into the first.
    /// </summary>
    private static void AddInsertionRows(
        List<AlignedDepartureEntryRow> rows,
        DepartureGroupKey key,
        IReadOnlyList<Dictionary<DepartureGroupKey, DepartureGroup>> byKey,
        int fileCount)
    {
        // The insertion row count is the longest insertion list among the files; shorter files
        // leave their later cells empty.
        var maxInsertions = 0;
        for (var i = 0; i < fileCount; i++)
        {
            if (byKey[i].TryGetValue(key, out var group) && group.Insertions.Count > maxInsertions)
            {
                maxInsertions = group.Insertions.Count;
            }
        }

        for (var sub = 0; sub < maxInsertions; sub++)
        {
            var cellByFile = new Dictionary<int, DepartureEntry>();
            for (var i = 0; i < fileCount; i++)
            {
                if (byKey[i].TryGetValue(key, out var group) && sub < group.Insertions.Count)
                {
                    cellByFile[i] = group.Insertions[sub];
                }
            }

            // This only skips when no file reaches this sub-index, which cannot happen below
            // maxInsertions, so it acts as a guard.
            if (cellByFile.Count == 0)
            {
                continue;
            }

            // Only insertion rows list absent files; anchor rows leave that field null.
            var missing = Enumerable.Range(0, fileCount)
                .Where(i => !cellByFile.ContainsKey(i))
                .Select(i => new MissingColumn(i, MissingColumnReason.Absent))
                .ToList();
            rows.Add(new AlignedDepartureEntryRow(null, cellByFile, missing.Count > 0 ? missing : null,
                $"g:{key.OriginalParagraphIndex}:{key.Occurrence}:i{sub}"));
        }
    }

    /// <summary>
    ///     Merges the file keys lists into one list. Files are processed in index order: file 0's keys become the base,
    ///     and each later file contributes the keys it has that we haven't seen, placed in its own relative order just
    ///     before the first earlier key that comes after it in that file. When two files supply the same keys in
    ///     different orders, the first file's position wins and a warning is logged.
    /// </summary>
    private static List<DepartureGroupKey> ReconcileOrder(List<List<DepartureGroupKey>> keysByFile)
    {
        // With no files there are no keys, so Align returns an empty row list.
        if (keysByFile.Count == 0)
        {
            return [];
        }

        var order = keysByFile[0].ToList();
        for (var fileIndex = 1; fileIndex < keysByFile.Count; fileIndex++)
        {
            var fileKeys = keysByFile[fileIndex];
            order = MergeOrder(order, fileKeys);
            WarnIfCrossFileOrderingDisagrees(order, fileKeys, fileIndex);
        }

        return order;
    }

    /// <summary>
    ///     Merges <paramref name="fileKeys"/> into <paramref name="base"/> preserving both orders. Walks the file's keys
    ///     from last to first so that when a key's immediate base-successor is also new, repeated "insert before that
    ///     same successor" calls produce the file's relative order in a single pass (each new key lands just behind the
    ///     previously-inserted key). Keys already in <paramref name="base"/> just become the new "anchor" the next new
    ///     key is inserted behind.
    /// </summary>
    private static List<DepartureGroupKey> MergeOrder(IReadOnlyList<DepartureGroupKey> @base, List<DepartureGroupKey> fileKeys)
    {
        var linked = new LinkedList<DepartureGroupKey>(@base);
        var nodeByKey = new Dictionary<DepartureGroupKey, LinkedListNode<DepartureGroupKey>>(@base.Count);
        for (var node = linked.First; node != null; node = node.Next)
        {
            nodeByKey[node.Value] = node;
        }

        LinkedListNode<DepartureGroupKey>? anchor = null;

        // Walking backwards means anchor always holds the node just after the current key in this
        // file's order. For file keys [A, X, Y, B] with A and B already present, Y goes before B,
        // then X before Y, giving A X Y B.
        for (var i = fileKeys.Count - 1; i >= 0; i--)
        {
            var key = fileKeys[i];
            if (nodeByKey.TryGetValue(key, out var existing))
            {
                anchor = existing;
                continue;
            }

            // When no later key of this file is known yet, the new key goes to the end of the
            // merged list.
            var inserted = anchor == null ? linked.AddLast(key) : linked.AddBefore(anchor, key);
            nodeByKey[key] = inserted;
            anchor = inserted;
        }

        return linked.ToList();
    }

    private static void WarnIfCrossFileOrderingDisagrees(
        IReadOnlyList<DepartureGroupKey> merged,
        List<DepartureGroupKey> fileKeys,
        int fileIndex)
    {
        // The check runs on the merged list, so the warning means this file's shared keys could
        // not all keep its own order.
        if (IsSubsequence(merged, fileKeys))
        {
            return;
        }

        Log.Warn(
            $"Combined departures: file {fileIndex} orders shared clauses differently from earlier files; " +
            "the table keeps a best-effort order (all clauses retained).");
    }

    /// <summary>
    /// This is a greedy scan: it is true when sequence occurs in candidate in order, gaps allowed.
    /// An empty sequence always matches.
    /// </summary>
    private static bool IsSubsequence(IReadOnlyList<DepartureGroupKey> candidate, IReadOnlyList<DepartureGroupKey> sequence)
    {
        var i = 0;
        foreach (var key in candidate)
        {
            if (i < sequence.Count && key == sequence[i])
            {
                i++;
            }
        }

        return i == sequence.Count;
    }
}
