/*
 * Rewrites a list of paragraph groups so that groups whose source side is all table cells are
 * paired row by row. A merge pass first runs over the whole list and grows each row carrier with
 * matching row chunks taken from adjacent source-only groups of the same tables. A second pass
 * takes each qualifying group and splits it into source row chunks. It builds target rows from
 * either the target's own table cells or artificial rows cut from its paragraphs. Source and
 * target chunks are indexed in parallel lists: evidence scoring, candidate generation, chain
 * fitting and the rebuild all refer to chunks by these indexes. The rebuild needs the chain to
 * arrive in increasing order on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Realigns paragraph groups whose source side consists of table rows.
///
/// <para>
/// Row fragments that the upstream merge left in neighbouring source-only
/// groups are first folded back into the group that carries them. Groups
/// whose source side is entirely table cells are then split into table
/// chunks on both sides, scored by shared cell text, and paired by a
/// monotonic chain over that evidence. Unpaired chunks are emitted as
/// insert or delete groups.
/// </para>
/// </summary>
internal static class BlockAligner
{
    /// <summary>
    /// Merging runs first so fused row fragments already sit inside their carrier when
    /// reconciliation splits it. Groups that fail the floating-shape test pass through unchanged.
    /// Each reconciled group is replaced in place by its rebuilt pieces, so the overall order is
    /// kept.
    /// </summary>
    public static IReadOnlyList<ParagraphGroup> Align(
        IReadOnlyList<ParagraphGroup> groups)
    {
        var realigned = new List<ParagraphGroup>();
        foreach (var group in MergeFusedRowGroups(groups))
        {
            if (IsFloatingShapeCounterpart(group))
            {
                var paired = ReconcileLayoutAgnostic(group);
                // The input group's Recovered flag is copied only onto rebuilt groups that still
                // have both sides. One-sided insert or delete pieces, including the trailing
                // insert group, keep the value they were built with.
                realigned.AddRange(paired.Select(pairedGroup =>
                    group.Recovered &&
                        pairedGroup.Left.Count > 0 &&
                        pairedGroup.Right.Count > 0
                        ? pairedGroup with { Recovered = true }
                        : pairedGroup));
            }
            else
                realigned.Add(group);
        }
        return realigned;
    }

    /// <summary>
    /// Fold left-only groups that neighbour a row carrier and consist of
    /// cells of the same tables back into that carrier. Only the chunks
    /// whose marker text appears in the carrier's right side are taken;
    /// whatever remains stays in its own left-only group.
    /// </summary>
    private static IReadOnlyList<ParagraphGroup> MergeFusedRowGroups(
        IReadOnlyList<ParagraphGroup> groups)
    {
        // Works on a copy whose entries are replaced or removed in place. When an earlier entry is
        // removed, i is decremented so it keeps pointing at the carrier.
        var result = groups.ToList();

        for (var i = 0; i < result.Count; i++)
        {
            if (!IsRowStructureCarrier(result[i]))
            {
                continue;
            }

            // The carrier's right side is the text every neighbouring chunk is tested against, and
            // recoveredKeys limits which neighbours qualify. Both stay fixed while carrierLeft
            // grows.
            var footerRight = result[i].Right;
            var recoveredKeys = result[i].Left
                .Select(cell => cell.TableCell!.TableKey)
                .ToHashSet();
            var carrierLeft = result[i].Left.ToList();
            var precedingRows = new List<IReadOnlyList<ParagraphUnit>>();

            // Walks backwards over adjacent left-only groups, taking only their trailing chunks
            // because those sit next to the carrier. A neighbour consumed whole is removed and i
            // steps back with it, so result[i - 1] then names the next group further up.
            while (
                i > 0 &&
                IsFusedRowLeftCarrier(result[i - 1], recoveredKeys))
            {
                var (continuation, remainder) = SplitByRight(
                    result[i - 1].Left,
                    footerRight,
                    fromEnd: true);

                // No trailing chunk matches, so this neighbour and everything before it stay as
                // they are.
                if (continuation.Count == 0)
                {
                    break;
                }

                precedingRows.Add(continuation);

                // A partly consumed neighbour keeps its unmatched leading chunks as a new
                // left-only group. That remainder now separates the carrier from anything further
                // up, so the walk stops.
                if (remainder.Count > 0)
                {
                    result[i - 1] = new ParagraphGroup(
                        remainder,
                        Array.Empty<ParagraphUnit>());
                    break;
                }

                // This carrier was entirely continuation; it is folded into
                // the current group.
                result.RemoveAt(--i);
            }

            if (precedingRows.Count > 0)
            {
                var fusedLeft = new List<ParagraphUnit>();
                // precedingRows was filled nearest-first, so it is read backwards to restore
                // document order. Example: neighbours G1 then G2 above the carrier are visited G2
                // first, but must be prepended as G1's rows followed by G2's.
                for (var row = precedingRows.Count - 1; row >= 0; row--)
                {
                    fusedLeft.AddRange(precedingRows[row]);
                }

                carrierLeft.InsertRange(0, fusedLeft);
            }

            // Mirrors the backward walk, taking the leading chunks of following left-only groups.
            // Removals happen after i, so i itself does not move.
            while (i + 1 < result.Count &&
                IsFusedRowLeftCarrier(result[i + 1], recoveredKeys))
            {
                var (continuation, remainder) = SplitByRight(
                    result[i + 1].Left,
                    footerRight,
                    fromEnd: false);

                if (continuation.Count == 0)
                {
                    break;
                }

                carrierLeft.AddRange(continuation);

                if (remainder.Count > 0)
                {
                    result[i + 1] = new ParagraphGroup(
                        remainder,
                        Array.Empty<ParagraphUnit>());
                    break;
                }

                result.RemoveAt(i + 1);
            }

            // A changed count means rows were folded in. The observer receives one key from the
            // set and the number of cells gained. The carrier is then rebuilt with the same right
            // side and Recovered flag.
            if (carrierLeft.Count != result[i].Left.Count)
            {
                LaAlignmentDiagnostics.Observer?.FusedRowsCoalesced(
                    recoveredKeys.First(),
                    carrierLeft.Count - result[i].Left.Count);
                result[i] = new ParagraphGroup(
                    carrierLeft,
                    footerRight)
                {
                    Recovered = result[i].Recovered,
                };
            }
        }

        return result;
    }

    /// <summary>
    /// A group with content on both sides whose left side is entirely
    /// table cells and whose right side holds no table cells.
    /// </summary>
    private static bool IsRowStructureCarrier(ParagraphGroup group) =>
        group.Left.Count > 0 &&
        group.Right.Count > 0 &&
        group.Left.All(left => left.TableCell is not null) &&
        group.Right.All(right => right.TableCell is null);

    /// <summary>
    /// A left-only group whose cells all belong to tables the carrier
    /// already holds.
    /// </summary>
    private static bool IsFusedRowLeftCarrier(
        ParagraphGroup group,
        IReadOnlySet<string> recoveredKeys) =>
        group.Left.Count > 0 &&
        group.Right.Count == 0 &&
        group.Left.All(left =>
            left.TableCell is { } cell &&
            recoveredKeys.Contains(cell.TableKey));

    /// <summary>
    /// Splits a neighbour's cells into row chunks and counts the unbroken run of chunks, from the
    /// end or from the start, whose marker occurs in the carrier's right side; the first failing
    /// chunk ends the run. Example: chunks A, B, C with fromEnd where C and B match but A does not
    /// gives Continuation B then C and Remainder A. Both lists are flattened back into units in
    /// chunk order.
    /// </summary>
    private static (
        IReadOnlyList<ParagraphUnit> Continuation,
        IReadOnlyList<ParagraphUnit> Remainder) SplitByRight(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        bool fromEnd)
    {
        var chunks = SplitIntoTableChunks(left);
        var matchedChunks = 0;

        if (fromEnd)
        {
            for (
                var index = chunks.Count - 1;
                index >= 0 && SharesAnyText(chunks[index], right);
                index--)
            {
                matchedChunks++;
            }
        }
        else
        {
            for (
                var index = 0;
                index < chunks.Count && SharesAnyText(chunks[index], right);
                index++)
            {
                matchedChunks++;
            }
        }

        var continuationChunks = fromEnd
            ? chunks.Skip(chunks.Count - matchedChunks)
            : chunks.Take(matchedChunks);

        var remainderChunks = fromEnd
            ? chunks.Take(chunks.Count - matchedChunks)
            : chunks.Skip(matchedChunks);

        return (
            continuationChunks.SelectMany(chunk => chunk).ToList(),
            remainderChunks.SelectMany(chunk => chunk).ToList());
    }

    /// <summary>
    /// A row's marker is the text of its first cell with non-whitespace content; a row of blank
    /// cells has no marker.
    /// </summary>
    private static string? MarkerText(IReadOnlyList<ParagraphUnit> row) =>
        row.FirstOrDefault(cell => !string.IsNullOrWhiteSpace(cell.Text))?.Text;

    /// <summary>
    /// Uses an ordinal substring test, so case and culture matter. A chunk without a marker never
    /// matches, which ends a SplitByRight run.
    /// </summary>
    private static bool SharesAnyText(
        IReadOnlyList<ParagraphUnit> chunk,
        IReadOnlyList<ParagraphUnit> rightCells)
    {
        var marker = MarkerText(chunk);

        return marker is not null &&
            rightCells.Any(cell => cell.Text.Contains(marker, StringComparison.Ordinal));
    }

    /// <summary>
    /// Looser than IsRowStructureCarrier because the right side may also hold table cells. Every
    /// carrier left after merging qualifies here as well.
    /// </summary>
    private static bool IsFloatingShapeCounterpart(ParagraphGroup group) =>
        group.Left.Count > 0 &&
        group.Right.Count > 0 &&
        group.Left.All(cell => cell.TableCell is not null);

    /// <summary>
    /// Split the source side into table chunks and the target side either
    /// into its own table chunks or, when it holds no table cells, into
    /// artificial rows built from its paragraphs. The chunks are then paired
    /// and rebuilt into groups; target paragraphs outside any table follow
    /// as one trailing insert group.
    /// </summary>
    private static IEnumerable<ParagraphGroup> ReconcileLayoutAgnostic(
        ParagraphGroup group)
    {
        // The left side is non-empty and all table cells, so sourceChunks is non-empty and every
        // chunk holds a unit. The Max below and the [0][0] lookup in CreateArtificialRow depend on
        // this.
        var sourceChunks = SplitIntoTableChunks(group.Left);
        IReadOnlyList<ContentRow> targetRows;
        List<ParagraphUnit> trailing;

        // When the target has table cells, its rows come from those cells with no Original. Its
        // non-table paragraphs are held back for the trailing insert group.
        if (group.Right.Any(unit => unit.TableCell is not null))
        {
            targetRows = SplitIntoTableChunks(
                    group.Right.Where(unit => unit.TableCell is not null).ToList())
                .Select(row => new ContentRow(row, null))
                .ToList();
            trailing = group.Right.Where(unit => unit.TableCell is null).ToList();
        }
        else
        {
            // The largest CellCount of any source cell is passed as the cell count for every
            // artificial row.
            var maxChunkCells = sourceChunks.Max(
                chunk => chunk.Max(unit => unit.TableCell!.CellCount));
            var artificialRows = new List<ContentRow>();
            var rowIndex = 0;

            foreach (var unit in group.Right)
            {
                // One target paragraph can yield several pieces; each piece's row then records the
                // whole paragraph, so the rebuild can restore it. rowIndex keeps counting across
                // paragraphs, giving every artificial row its own index.
                var pieces = ArtificialRow.SplitRows(unit, sourceChunks);
                var fusedOriginal = pieces.Count > 1 ? unit : null;

                foreach (var piece in pieces)
                {
                    artificialRows.Add(CreateArtificialRow(
                        piece,
                        sourceChunks,
                        rowIndex++,
                        maxChunkCells,
                        fusedOriginal));
                }
            }

            targetRows = artificialRows;
            trailing = new List<ParagraphUnit>();
        }

        // Pairing sees only the cells, while targetRows keeps the Original links for the rebuild;
        // both lists use the same indexes.
        var targetChunks = targetRows.Select(row => row.Cells).ToList();
        var pairings = PairTableRows(sourceChunks, targetChunks);

        foreach (var rebuilt in RebuildFromPairings(sourceChunks, targetRows, pairings))
        {
            yield return rebuilt;
        }

        // Only the table-target branch fills trailing; the paragraph branch leaves it empty.
        if (trailing.Count > 0)
        {
            yield return new ParagraphGroup(
                Array.Empty<ParagraphUnit>(),
                trailing);
        }
    }

    /// <summary>
    /// Keys the row to the first source table under an artificial: prefix. Original is the fused
    /// paragraph passed in, or else the piece itself when Split returned more than one cell, so a
    /// spread-out piece can be emitted whole.
    /// </summary>
    private static ContentRow CreateArtificialRow(
        ParagraphUnit unit,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        int rowIndex,
        int cellCount,
        ParagraphUnit? fusedOriginal = null)
    {
        var tableKey = sourceChunks[0][0].TableCell!.TableKey;
        var cells = ArtificialRow.Split(unit, "artificial:" + tableKey, rowIndex, cellCount);

        return new ContentRow(cells, fusedOriginal ?? (cells.Count > 1 ? unit : null));
    }

    private readonly record struct ContentRow(
        IReadOnlyList<ParagraphUnit> Cells,
        ParagraphUnit? Original);

    /// <summary>
    /// Source chunk Row paired with the inclusive target range ChunkStart to ChunkEnd.
    /// </summary>
    private readonly record struct Pairing(
        int Row,
        int ChunkStart,
        int ChunkEnd);

    /// <summary>
    /// Single-target candidates have ChunkStart equal to ChunkEnd.
    /// </summary>
    private readonly record struct Candidate(
        int Row,
        int ChunkStart,
        int ChunkEnd,
        ChainScore Weight);

    /// <summary>
    /// Evidence is summed text evidence; PositionPenalty is the summed distance from the projected
    /// diagonal.
    /// </summary>
    private readonly record struct ChainScore(long Evidence, long PositionPenalty)
        : IComparable<ChainScore>
    {
        public ChainScore Add(ChainScore other) =>
            new(
                Evidence + other.Evidence,
                PositionPenalty + other.PositionPenalty);

        /// <summary>
        /// More evidence always wins, and on equal evidence the smaller penalty ranks higher, hence
        /// the swapped operands. Example: (500, 3) beats (500, 5), and (501, 9) beats both.
        /// </summary>
        public int CompareTo(ChainScore other)
        {
            var evidence = Evidence.CompareTo(other.Evidence);

            return evidence == 0
                ? other.PositionPenalty.CompareTo(PositionPenalty)
                : evidence;
        }
    }

    /// <summary>
    /// Split paragraphs into table rows: consecutive or not, paragraphs
    /// that share one table key and row index form one row.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<ParagraphUnit>> SplitIntoTableChunks(
        IReadOnlyList<ParagraphUnit> units) =>
        units
            .GroupBy(unit => (unit.TableCell!.TableKey, unit.TableCell.RowIndex))
            .Select(group => group.ToList())
            .ToList<IReadOnlyList<ParagraphUnit>>();

    /// <summary>
    /// Score every source and target chunk pair by shared cell text, chain
    /// the candidates monotonically, and keep each planned pairing that
    /// passes the similarity gate.
    /// </summary>
    private static IReadOnlyList<Pairing> PairTableRows(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> targetChunks)
    {
        // A planned pairing that fails the gate leaves its chunks unpaired; the chain is not
        // re-planned around it.
        var evidence = ScorePairingCandidates(sourceChunks, targetChunks);

        var planned = FitPairing(ChainSparse(
            sourceChunks,
            targetChunks,
            evidence));

        var pairings = new List<Pairing>();

        foreach (var pairing in planned)
        {
            var keep = ShouldKeepAligned(pairing, sourceChunks, targetChunks);

            LaAlignmentDiagnostics.Observer?.RowPairingPlanned(
                pairing.Row,
                pairing.ChunkStart,
                pairing.ChunkEnd,
                keep);

            if (keep)
            {
                pairings.Add(pairing);
            }
        }

        return pairings;
    }

    /// <summary>
    /// Pairs with no useful edge are absent from the result rather than stored as zero.
    /// </summary>
    private static IReadOnlyDictionary<(int Source, int Target), long> ScorePairingCandidates(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> targetChunks)
    {
        // Each cell carries its chunk index, so edge endpoints, which index the flat text arrays,
        // can be mapped back to chunks.
        var sourceKeys = sourceChunks
            .SelectMany((chunk, i) => chunk.Select(unit => (unit.Text, i)))
            .ToList();

        var targetKeys = targetChunks
            .SelectMany((chunk, j) => chunk.Select(unit => (unit.Text, j)))
            .ToList();

        var sourceTexts = sourceKeys.Select(cell => cell.Text).ToArray();
        var targetTexts = targetKeys.Select(cell => cell.Text).ToArray();

        // Only edges that ParagraphSimilarity.IsUsefulMatch accepts for their cost and both text
        // lengths count as evidence.
        var narrowEdges = Lornetec.BipartiteMatching.Algorithms
            .StringDiffMatching.GetBipartiteEdges(sourceTexts, targetTexts)
            .Where(edge =>
                ParagraphSimilarity.IsUsefulMatch(
                    edge.Cost,
                    sourceTexts[edge.Left].Length,
                    targetTexts[edge.Right].Length))
            .ToList();

        // Charge one source cell for every distinct target row it reaches,
        // so a cell that matches across several rows does not look as good
        // as a clean pair.
        var narrowRows = narrowEdges
            .GroupBy(edge => edge.Left)
            .ToDictionary(
                group => group.Key,
                group => group.Select(edge => targetKeys[edge.Right].Item2).Distinct().Count());

        var evidence = new Dictionary<(int Source, int Target), long>();

        foreach (var edge in narrowEdges)
        {
            var key = (sourceKeys[edge.Left].Item2, targetKeys[edge.Right].Item2);

            // Each edge adds 256 times its cost, divided by the number of target rows its source
            // cell reaches. Example: cost 10 reaching one row adds 2560; reaching two rows, it
            // adds 1280 to each pair. The factor keeps small shares from vanishing in integer
            // division: cost 1 over 3 rows gives 85, not 0.
            evidence[key] =
                evidence.GetValueOrDefault(key) +
                256L * edge.Cost / narrowRows[edge.Left];
        }

        return evidence;
    }

    /// <summary>
    /// Produces single-pair candidates for positive evidence near the diagonal, plus span
    /// candidates where adjacent target rows share one best source row.
    /// </summary>
    private static List<Candidate> ChainSparse(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> targetChunks,
        IReadOnlyDictionary<(int Source, int Target), long> evidence)
    {
        var sourceCount = sourceChunks.Count;
        var targetCount = targetChunks.Count;
        // Example: 30 target chunks give a margin of 10, while anything under 27 gives 8.
        var margin = System.Math.Max(8, targetCount / 3);
        // Per target chunk, the source chunk with the highest positive evidence (-1 if none) and
        // that evidence.
        var targetToSource = new int[targetCount];
        var bestToTarget = new long[targetCount];

        for (var index = 0; index < targetCount; index++)
        {
            targetToSource[index] = -1;
        }

        foreach (var evidenceEntry in evidence)
        {
            var (source, target) = evidenceEntry.Key;
            var cost = evidenceEntry.Value;

            if (cost <= 0L)
            {
                continue;
            }

            // Replaces only on strictly higher evidence, or on equal evidence with a smaller
            // source index. This makes the outcome independent of dictionary enumeration order.
            if (cost <= bestToTarget[target] &&
                (cost != bestToTarget[target] || source >= targetToSource[target]))
            {
                continue;
            }

            bestToTarget[target] = cost;
            targetToSource[target] = source;
        }

        var candidates = new List<Candidate>();

        foreach (var evidenceEntry in evidence)
        {
            var score = evidenceEntry.Value;

            if (score <= 0L)
            {
                continue;
            }

            var (source, target) = evidenceEntry.Key;

            // Example: with 5 source and 9 target chunks, source 2 projects to 4.0, so only
            // targets within margin of 4 become candidates.
            var projected = ProjectOntoTarget(source, sourceCount, targetCount);

            if (System.Math.Abs(target - projected) <= margin)
            {
                candidates.Add(new Candidate(
                    source,
                    target,
                    target,
                    new ChainScore(score, PositionPenalty(target, target, projected))));
            }
        }

        // Targets with no best source are skipped one at a time; the others are grouped into runs
        // of adjacent targets that share one best source.
        for (var target = 0; target < targetCount;)
        {
            if (targetToSource[target] < 0)
            {
                target++;
                continue;
            }

            var end = target;
            while (end + 1 < targetCount &&
                targetToSource[end + 1] == targetToSource[target])
            {
                end++;
            }

            // A run counts only if it spans at least two targets and each target's row text is
            // mostly matched by the source row text. This lets one source row pair with a row
            // split into several.
            if (end > target &&
                Enumerable.Range(target, end - target + 1)
                    .All(index => SharesCell(sourceChunks[targetToSource[target]], targetChunks[index])))
            {
                // Sums the source row's evidence over every target in the run and judges position
                // by the run's midpoint.
                var chainScore = 0L;

                for (var index = target; index <= end; index++)
                {
                    chainScore += evidence.GetValueOrDefault((targetToSource[target], index));
                }

                var middle = (target + end) / 2.0;
                var projected = ProjectOntoTarget(
                    targetToSource[target],
                    sourceCount,
                    targetCount);

                if (chainScore > 0L && System.Math.Abs(middle - projected) <= margin)
                {
                    candidates.Add(new Candidate(
                        targetToSource[target],
                        target,
                        end,
                        new ChainScore(
                            chainScore,
                            PositionPenalty(target, end, projected))));
                }
            }

            // Jumping past the run avoids starting a shorter run inside one already examined.
            target = end + 1;
        }

        return candidates;
    }

    private static double ProjectOntoTarget(int source, int sourceCount, int targetCount)
    {
        if (sourceCount <= 1)
        {
            return (targetCount - 1) / 2.0;
        }

        // Linear map that lines up the first and last chunks on both sides; a lone source chunk
        // maps to the target middle.
        return (double)source * (targetCount - 1) / (sourceCount - 1);
    }

    /// <summary>
    /// Math.Round rounds halves to even, so distances of 2.5 and 3.5 become 2 and 4.
    /// </summary>
    private static long PositionPenalty(int start, int end, double projected) =>
        (long)System.Math.Round(System.Math.Abs((start + end) / 2.0 - projected));

    private static bool SharesCell(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right) =>
        ParagraphSimilarity.IsMostlyMatched(RowText(left), RowText(right));

    private static IReadOnlyList<Pairing> FitPairing(
        IReadOnlyList<Candidate> candidates)
    {
        if (candidates.Count == 0)
        {
            return Array.Empty<Pairing>();
        }

        // A valid predecessor needs a strictly smaller Row, so sorting by Row places it at an
        // earlier index, and one forward pass fills best in order.
        var ordered = candidates
            .OrderBy(candidate => candidate.Row)
            .ThenBy(candidate => candidate.ChunkStart)
            .ThenBy(candidate => candidate.ChunkEnd)
            .ToList();

        // Each candidate starts as a one-element chain, with previous set to -1.
        var best = ordered.Select(candidate => candidate.Weight).ToArray();
        var previous = Enumerable.Repeat(-1, ordered.Count).ToArray();

        // Chains are monotonic in both row and target position.
        for (var index = 0; index < ordered.Count; index++)
        {
            for (var before = 0; before < index; before++)
            {
                // A predecessor must have a smaller row and end before this candidate's first
                // target, so spans never overlap and both sides strictly increase. The double loop
                // is quadratic in the candidate count.
                if (ordered[before].Row >= ordered[index].Row ||
                    ordered[before].ChunkEnd >= ordered[index].ChunkStart)
                {
                    continue;
                }

                var candidateScore = best[before].Add(ordered[index].Weight);

                if (candidateScore.CompareTo(best[index]) > 0)
                {
                    best[index] = candidateScore;
                    previous[index] = before;
                }
            }
        }

        // Ties on score go to the smallest row and then the smallest start.
        var end = Enumerable
            .Range(0, ordered.Count)
            .OrderByDescending(index => best[index])
            .ThenBy(index => ordered[index].Row)
            .ThenBy(index => ordered[index].ChunkStart)
            .First();

        var chain = new List<Pairing>();

        // Follows previous links until -1, which collects the chain end-first.
        for (var index = end; index >= 0; index = previous[index])
        {
            chain.Add(new Pairing(
                ordered[index].Row,
                ordered[index].ChunkStart,
                ordered[index].ChunkEnd));
        }

        chain.Reverse();

        return chain;
    }

    private static bool ShouldKeepAligned(
        Pairing pairing,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> targetChunks)
    {
        // Span pairings already passed SharesCell for each target, so only single-target pairings
        // face RowsCorrespond.
        if (pairing.ChunkStart != pairing.ChunkEnd)
        {
            return true;
        }

        return ParagraphSimilarity.RowsCorrespond(
            RowText(sourceChunks[pairing.Row]),
            RowText(targetChunks[pairing.ChunkStart]));
    }

    private static string RowText(IReadOnlyList<ParagraphUnit> row) =>
        row.Select(unit => unit.Text).StringJoin(" ");

    /// <summary>
    /// Emit each pairing as one group and pass every unpaired source and
    /// target chunk through on its own. An unpaired piece of a split target
    /// paragraph whose pieces were all left unpaired is emitted once as the
    /// original paragraph.
    /// </summary>
    private static IReadOnlyList<ParagraphGroup> RebuildFromPairings(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> sourceChunks,
        IReadOnlyList<ContentRow> targetChunks,
        IReadOnlyList<Pairing> pairings)
    {
        var groups = new List<ParagraphGroup>();

        var nextSource = 0;
        var nextTarget = 0;

        // Every target index covered by a kept pairing, including each index inside a span.
        var pairedTargets = new HashSet<int>();
        foreach (var pairing in pairings)
        {
            for (var index = pairing.ChunkStart; index <= pairing.ChunkEnd; index++)
            {
                pairedTargets.Add(index);
            }
        }

        // Paragraphs with at least one paired piece, compared by reference so equal texts in
        // different paragraphs stay distinct.
        var paired = new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);
        for (var index = 0; index < targetChunks.Count; index++)
        {
            if (pairedTargets.Contains(index) &&
                targetChunks[index].Original is { } original)
            {
                paired.Add(original);
            }
        }

        var consumedTargets = new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);
        void AddUnmatchedTargetChunk(ContentRow chunk)
        {
            // If no piece of a split paragraph was paired, its first unpaired piece emits the
            // whole paragraph once and later pieces emit nothing. If any piece was paired, each
            // unpaired piece is inserted as its own cells.
            if (chunk.Original is { } t && !paired.Contains(t))
            {
                if (consumedTargets.Add(t))
                {
                    groups.Add(new ParagraphGroup(
                        Array.Empty<ParagraphUnit>(),
                        new[] { t }));
                }

                return;
            }

            groups.Add(new ParagraphGroup(
                Array.Empty<ParagraphUnit>(),
                chunk.Cells));
        }

        // Depends on pairings rising in both Row and target range, as FitPairing builds them and
        // the gate preserves. In each gap, unpaired target rows are emitted before unpaired source
        // rows, so inserts come before deletes.
        foreach (var pairing in pairings)
        {
            while (nextTarget < pairing.ChunkStart)
            {
                AddUnmatchedTargetChunk(targetChunks[nextTarget]);
                nextTarget++;
            }

            while (nextSource < pairing.Row)
            {
                groups.Add(new ParagraphGroup(sourceChunks[nextSource], Array.Empty<ParagraphUnit>()));
                nextSource++;
            }

            // A span's right side holds the cells of all its target rows, in order.
            var content = Enumerable
                .Range(pairing.ChunkStart, pairing.ChunkEnd - pairing.ChunkStart + 1)
                .SelectMany(index => targetChunks[index].Cells)
                .ToList();

            groups.Add(new ParagraphGroup(sourceChunks[pairing.Row], content));

            nextSource = pairing.Row + 1;
            nextTarget = pairing.ChunkEnd + 1;
        }

        // After the last pairing, the remaining targets are emitted first, then the remaining
        // sources.
        while (nextTarget < targetChunks.Count)
        {
            AddUnmatchedTargetChunk(targetChunks[nextTarget]);
            nextTarget++;
        }

        while (nextSource < sourceChunks.Count)
        {
            groups.Add(new ParagraphGroup(sourceChunks[nextSource], Array.Empty<ParagraphUnit>()));
            nextSource++;
        }

        return groups;
    }
}
