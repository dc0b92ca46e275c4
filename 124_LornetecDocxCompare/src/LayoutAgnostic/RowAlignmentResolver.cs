/*
 * Moves table-row paragraphs between paragraph groups, where each group pairs structure paragraphs
 * (Left) with content paragraphs (Right), so that row text lands in the group whose structure row
 * it best matches. Resolve links tables into regions with a union-find over two-sided groups, then
 * collects per region the first order position of each row, the pair-candidate groups and the
 * table paragraphs of one-sided groups. PlanRegion turns each region into row edges, keeps an
 * order-preserving subset, and records in one shared GraftPlan which paragraphs leave their groups
 * and where they go. ApplyPlan then rebuilds the list in input order, emitting new content-only
 * groups before or after an anchor group. The input list is returned unchanged when nothing moves
 * or when the paragraph total would change.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic
{
using System;
using System.Linq;
using System.Collections.Generic;
using Lornetec.Docx.Compare;
using Lornetec.Utilities.NetStandard.Extensions;

    // RowAlignmentResolver.cs
    // Re-homes table-row text between paragraph groups.
    //
    // A pair candidate is a group whose Left and Right paragraphs all sit in
    // (non-artificial, in-line) table rows, with every Left paragraph in one
    // row. Each content row such a group touches becomes a weighted edge to
    // its structure row. Edges whose texts mostly correspond are pinned; of
    // the rest, the heaviest chain that keeps row order and fits the pins is
    // kept. Content on dropped edges, together with the deleted and inserted
    // rows of the same tables, is moved to the group hosting the matching
    // structure row, or placed as a separate group beside its neighbours.
    internal static class RowAlignmentResolver
    {

        /// <summary>
        /// Returns the input list itself when no group is a pair candidate, when no region moves
        /// anything, or when the rebuilt list holds a different number of paragraphs; otherwise a
        /// new list whose indices no longer match the input.
        /// </summary>
        public static IReadOnlyList<ParagraphGroup> Resolve(
            IReadOnlyList<ParagraphUnit> structure,
            IReadOnlyList<ParagraphUnit> content,
            IReadOnlyList<ParagraphGroup> groups)
        {
            // Fast path: nothing to graft.
            var candidates = new bool[groups.Count];
            var anyCandidate = false;
            // Candidate flags are stored by group index because CollectRegionData reads them again
            // by index.
            for (var i = 0; i < groups.Count; i++)
            {
                candidates[i] = IsPairCandidate(groups[i]);
                anyCandidate |= candidates[i];
            }
            if (!anyCandidate) return groups;

            // Each paragraph maps to its first index in the structure or content sequence; every
            // later sort of Left and Right members uses these maps.
            var structureOrder = OrderBy(structure);
            var contentOrder = OrderBy(content);
            // Regions are built from the whole group list first, since a table's region depends on
            // every two-sided group that touches it.
            var regions = new TableRegions(groups);
            var regionData = CollectRegionData(groups, candidates, regions, structureOrder, contentOrder);

            var plan = new GraftPlan();
            // Regions without a candidate group produce no edges and are skipped. All regions
            // write into the one plan, whose group indices refer to the input list.
            foreach (var d in regionData.Values.Where(d => d.CandidateGroups.Count > 0))
            {
                PlanRegion(groups, d, contentOrder, plan);
            }

            // Any is true only when some paragraph left its group, so regions that kept every edge
            // and moved nothing leave the input untouched.
            if (!plan.Any) return groups;

            var adapted = ApplyPlan(groups, plan, structureOrder, contentOrder);

            // Faithfulness guard: grafting may re-home members but must not drop
            // or duplicate any paragraph.
            return groups.Sum(g => g.Left.Count + g.Right.Count)
                   != adapted.Sum(g => g.Left.Count + g.Right.Count)
                ? groups
                : adapted;
        }

        /// <summary>A group whose Left and Right paragraphs are all table
        /// paragraphs and whose Left paragraphs all lie in one row.</summary>
        private static bool IsPairCandidate(ParagraphGroup g)
        {
            // Recovered and one-sided groups are never candidates; one-sided ones are gathered
            // later as deleted or inserted rows.
            if (g.Recovered || g.Left.Count == 0 || g.Right.Count == 0) return false;

            if (!g.Left.All(IsTableUnit) || !g.Right.All(IsTableUnit))
                return false;

            // Left is non-empty and each member passed IsTableUnit, so Left[0].TableCell is set
            // when RowOf reads it.
            var leftRow = RowOf(g.Left[0]);
            return g.Left.All(p => RowOf(p) == leftRow);
        }

        /// <summary>In a real (non-artificial) table and not out of line.</summary>
        private static bool IsTableUnit(ParagraphUnit p)
        {
            var cell = p.TableCell;
            return cell is not null
                   && !cell.TableKey.StartsWith("artificial:", StringComparison.Ordinal)
                   && !p.IsOutOfLine;
        }

        /// <summary>
        /// Needs TableCell to be set; every caller passes paragraphs that passed IsTableUnit or
        /// belong to a candidate group.
        /// </summary>
        private static RowKey RowOf(ParagraphUnit p) => new(p.TableCell!.TableKey, p.TableCell.RowIndex);

        /// <summary>
        /// Keyed by reference, so paragraphs with equal contents stay distinct; if one paragraph
        /// appears twice, TryAdd keeps its first index.
        /// </summary>
        private static Dictionary<ParagraphUnit, int> OrderBy(IReadOnlyList<ParagraphUnit> units)
        {
            var index = new Dictionary<ParagraphUnit, int>(ReferenceEqualityComparer.Instance);
            for (var i = 0; i < units.Count; i++)
                index.TryAdd(units[i], i);
            return index;
        }

        /// <summary>
        /// Walks each non-recovered group once and files its table paragraphs under the root node
        /// of their table's region. Paragraphs whose table never shared a two-sided group get
        /// region -1 and are ignored.
        /// </summary>
        private static Dictionary<int, RegionData> CollectRegionData(
            IReadOnlyList<ParagraphGroup> groups,
            bool[] candidates,
            TableRegions regions,
            Dictionary<ParagraphUnit, int> structureOrder,
            Dictionary<ParagraphUnit, int> contentOrder)
        {
            var data = new Dictionary<int, RegionData>();

            for (var g = 0; g < groups.Count; g++)
            {
                var group = groups[g];
                if (group.Recovered) continue;

                // A group with no Right is a deletion and one with no Left an insertion; their
                // table paragraphs are also listed in DeletedRows or InsertedRows.
                var structureOnly = group.Right.Count == 0;
                var contentOnly = group.Left.Count == 0;

                foreach (var structure in group.Left)
                {
                    if (!IsTableUnit(structure)) continue;
                    var region = regions.RegionOf(true, structure.TableCell!.TableKey);
                    if (region < 0) continue;
                    var row = RowOf(structure);
                    // A row's value becomes the smallest order position of any of its paragraphs;
                    // paragraphs not in the order map count as int.MaxValue and never lower it.
                    KeepFirst(DataOf(region).StructureRows, row,
                        structureOrder.TryGetValue(structure, out var position) ? position : int.MaxValue);
                    if (structureOnly)
                        DataOf(region).DeletedRows.Add((g, structure, row));
                }

                foreach (var c in group.Right)
                {
                    if (!IsTableUnit(c)) continue;
                    var region = regions.RegionOf(false, c.TableCell!.TableKey);
                    if (region < 0) continue;
                    var row = RowOf(c);
                    KeepFirst(DataOf(region).ContentRows, row,
                        contentOrder.TryGetValue(c, out var position) ? position : int.MaxValue);
                    if (contentOnly)
                        DataOf(region).InsertedRows.Add((g, c, row));
                }

                // A candidate's Left table was joined with its Right tables in TableRegions, so
                // its region here is never -1.
                if (candidates[g])
                    DataOf(regions.RegionOf(true, groups[g].Left[0].TableCell!.TableKey)).CandidateGroups.Add(g);
            }

            return data;

            // Creates a region's record on first use, so only regions that received a paragraph or
            // candidate appear in the result.
            RegionData DataOf(int region)
            {
                if (!data.TryGetValue(region, out var regionData))
                    data.Add(region, regionData = new RegionData());
                return regionData;
            }

            // Example: positions 7 then 3 for one row leave 3; a later 5 keeps 3.
            static void KeepFirst(Dictionary<RowKey, int> rows, RowKey row, int position)
                => rows[row] = rows.TryGetValue(row, out var existing) ? System.Math.Min(existing, position) : position;
        }

        /// <summary>
        /// Handles one region: one edge per candidate group and content row it touches, pinned
        /// edges plus the heaviest order-keeping chain of the rest kept, then plan entries for
        /// dropped, inserted and deleted rows. The local functions share the lookups built here and
        /// the absorbed, residueCounts and reconciled state, so the order of the loops below
        /// matters.
        /// </summary>
        private static void PlanRegion(
            IReadOnlyList<ParagraphGroup> groups,
            RegionData data,
            Dictionary<ParagraphUnit, int> contentOrder,
            GraftPlan plan)
        {
            // Ranks turn first positions into dense 0-based indices per side, so SOrd and COrd
            // compare rows across all tables of the region.
            var structureRank = Rank(data.StructureRows);
            var contentRank = Rank(data.ContentRows);

            // Nothing deleted or inserted and every candidate already in row order.
            if (data.DeletedRows.Count == 0 && data.InsertedRows.Count == 0
                && AlreadyMonotone(data.CandidateGroups, groups, structureRank, contentRank))
                return;

            var edges = new List<Edge>();
            foreach (var candidate in data.CandidateGroups)
            {
                var group = groups[candidate];
                var structureRow = RowOf(group.Left[0]);
                var structureText = JoinText(group.Left);
                // Right paragraphs are split by content row, so a group touching three content
                // rows yields three edges on one structure row.
                foreach (var fragment in group.Right.GroupBy(RowOf))
                {
                    var units = fragment.ToList();
                    var positions = units.Select(PositionOf).ToList();
                    var contentText = JoinText(units);
                    var matching = ParagraphSimilarity.MatchingChars(structureText, contentText);
                    // Weight is the matching character count but at least 1, so a textless edge
                    // still counts. An edge is a pin when matching covers at least half the longer
                    // text: with 10 structure and 8 content characters, 5 matching pins it (10 >=
                    // 10) but 4 does not (8 < 10).
                    edges.Add(new Edge(
                        candidate,
                        structureRow,
                        fragment.Key,
                        System.Math.Max(1, matching),
                        structureRank[structureRow],
                        contentRank[fragment.Key],
                        positions.Min(),
                        positions.Max(),
                        matching > 0 && matching * 2 >= System.Math.Max(structureText.Length, contentText.Length)));
                }
            }

            // Pins are kept unconditionally and are not checked against each other; only unpinned
            // edges must fit every pin before the chain search.
            var pins = edges.Where(e => e.Corresponds).ToList();
            var kept = HeaviestChain(edges
                    .Where(e => !e.Corresponds && pins.All(pin => Compatible(pin, e)))
                    .ToList())
                .Concat(pins)
                .ToList();
            var keptEdges = new HashSet<Edge>(kept, ReferenceEqualityComparer.Instance);

            // For each content row, the heaviest kept edge decides its structure row; on equal
            // weight the first kept edge wins, chain edges coming before pins.
            var bestByContentRow = new Dictionary<RowKey, Edge>();
            foreach (var keptEdge in kept)
            {
                if (!bestByContentRow.TryGetValue(keptEdge.ContentRow, out var best) || keptEdge.Weight > best.Weight)
                    bestByContentRow[keptEdge.ContentRow] = keptEdge;
            }

            var keptStructureRows = kept.Select(e => e.StructureRow).ToHashSet();
            var deletedByRow = data.DeletedRows.ToLookup(r => r.Row, r => r.Unit);
            var insertedByRow = data.InsertedRows.ToLookup(r => r.Row, r => r.Unit);
            // Inserted paragraphs indexed by the structure row their content row is matched to;
            // content rows with no kept edge are left out.
            var insertedByStructureRow = data.InsertedRows
                .Where(r => bestByContentRow.ContainsKey(r.Row))
                .ToLookup(r => bestByContentRow[r.Row].StructureRow, r => r.Unit);
            // Sorted by content rank for PlaceResidue, which looks for the last kept edge before a
            // residue row.
            var keptByContentOrder = kept.OrderBy(e => e.COrd).ToList();
            var groupsByStructureRow = data.CandidateGroups
                .GroupBy(i => RowOf(groups[i].Left[0]))
                .ToDictionary(x => x.Key, x => x.ToList());
            // A structure row's host is the lowest-index candidate group holding a kept edge on
            // it.
            var hostByStructureRow = kept
                .GroupBy(e => e.StructureRow)
                .ToDictionary(x => x.Key, x => x.Min(e => e.GroupIndex));

            // Candidate groups already folded into their host, so Host moves each only once.
            var absorbed = new HashSet<int>();
            var residueCounts = new Dictionary<RowKey, int>();
            // Lets BothSidesEdited ignore content that is already leaving its group.
            var droppedUnits = new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);
            var dropped = new List<(Edge Edge, IReadOnlyList<ParagraphUnit> Units)>();

            // Each unkept edge gives up its content-row paragraphs; they are removed from the
            // group here and re-added below to a host or as residue.
            foreach (var droppedEdge in edges.Where(e => !keptEdges.Contains(e)))
            {
                // The observer is optional and is told of each dropped edge before its paragraphs
                // move.
                LaAlignmentDiagnostics.Observer?.RowEdgeInvalidated(
                    droppedEdge.StructureRow.TableKey,
                    droppedEdge.StructureRow.RowIndex,
                    droppedEdge.ContentRow.RowIndex);

                // Only the dropped edge's content row leaves the group; its other rows stay unless
                // their own edges drop.
                var moved = groups[droppedEdge.GroupIndex].Right
                    .Where(p => RowOf(p) == droppedEdge.ContentRow)
                    .ToList();
                foreach (var unit in moved)
                {
                    plan.LeftOvers.Add(unit);
                    droppedUnits.Add(unit);
                }
                dropped.Add((droppedEdge, moved));
            }

            var reconciled = new Dictionary<RowKey, bool>();

            // A content table counts as matched when one of its rows kept an edge or a recovered
            // two-sided group already pairs one of its paragraphs; residue of unmatched tables is
            // placed by sibling rows instead.
            var matchedTables = bestByContentRow.Keys.Select(r => r.TableKey).ToHashSet();
            foreach (var recovered in groups.Where(x => x.Recovered && x.Left.Count > 0 && x.Right.Count > 0))
            {
                foreach (var unit in recovered.Right.Where(IsTableUnit))
                    matchedTables.Add(unit.TableCell!.TableKey);
            }

            // Per content table, the distinct (row index, group) pairs of inserted paragraphs in
            // ascending row order, from which PlaceResidue picks neighbour groups.
            var residueByTable = data.InsertedRows
                .GroupBy(r => r.Row.TableKey)
                .ToDictionary(
                    table => table.Key,
                    table => table
                        .Select(r => (r.Row.RowIndex, r.Group))
                        .Distinct()
                        .OrderBy(entry => entry.RowIndex)
                        .ToList());

            // A dropped fragment whose content row is still matched by another edge joins that
            // match's host; fragments of unmatched rows wait for the orphan pass.
            foreach (var (droppedEdge, units) in dropped)
            {
                if (bestByContentRow.TryGetValue(droppedEdge.ContentRow, out var best))
                {
                    // Host folds the row's other candidate groups into the host the first time it
                    // runs for that row.
                    plan.AddRightRange(Host(best.StructureRow), units);
                    Tally(droppedEdge.ContentRow, units.Count);
                }
            }

            var absorbedRows = new HashSet<RowKey>();
            // Inserted rows join a host only when the matched structure row is edited on both
            // sides; otherwise they stay as their own groups.
            foreach (var (_, unit, row) in data.InsertedRows)
            {
                if (bestByContentRow.TryGetValue(row, out var best) && BothSidesEdited(best.StructureRow))
                {
                    plan.LeftOvers.Add(unit);
                    plan.AddRight(Host(best.StructureRow), unit);
                    absorbedRows.Add(row);
                    Tally(row, 1);
                }
            }

            // Deleted rows move only when their structure row kept an edge, which also ensures
            // Host and BothSidesEdited find that row in their dictionaries.
            foreach (var (_, unit, row) in data.DeletedRows)
            {
                if (keptStructureRows.Contains(row) && BothSidesEdited(row))
                {
                    plan.LeftOvers.Add(unit);
                    plan.AddLeft(Host(row), unit);
                    Tally(row, 1);
                }
            }

            var droppedByContentRow = dropped
                .Where(d => !bestByContentRow.ContainsKey(d.Edge.ContentRow))
                .GroupBy(d => d.Edge.ContentRow)
                .ToDictionary(x => x.Key, x => x.SelectMany(d => d.Units).ToList());

            // A row is an orphan when its dropped content found no kept edge, or when its
            // unabsorbed inserted paragraphs came from more than one group; either way its pieces
            // are gathered into one new group.
            var orphanRows = new HashSet<RowKey>(droppedByContentRow.Keys);
            foreach (var split in data.InsertedRows
                         .Where(r => !absorbedRows.Contains(r.Row))
                         .GroupBy(r => r.Row)
                         .Where(x => x.Select(r => r.Group).Distinct().Count() > 1))
            {
                orphanRows.Add(split.Key);
            }

            foreach (var orphan in orphanRows)
            {
                var inserted = absorbedRows.Contains(orphan)
                    ? new List<ParagraphUnit>()
                    : insertedByRow[orphan].ToList();
                foreach (var unit in inserted)
                    plan.LeftOvers.Add(unit);

                // Dropped fragments come first, then inserted paragraphs; EmitPending sorts them
                // by content order anyway.
                var fragments = (droppedByContentRow.TryGetValue(orphan, out var droppedRow)
                        ? droppedRow
                        : Enumerable.Empty<ParagraphUnit>())
                    .Concat(inserted)
                    .ToList();
                if (fragments.Count != 0)
                {
                    // All fragments are already in LeftOvers, so they leave their groups and
                    // reappear only in the new group PlaceResidue queues.
                    PlaceResidue(plan, keptByContentOrder, contentRank, matchedTables, residueByTable, orphan, fragments);
                    // The reunion is reported only when the fragments came from more than one
                    // group.
                    if (CountSourceGroups(dropped, data, orphan) > 1)
                        LaAlignmentDiagnostics.Observer?.RowFragmentsReunited(orphan.TableKey, orphan.RowIndex, fragments.Count);
                }
            }

            // Counts collected by Tally are reported once per row, after all moves of the region.
            var observer = LaAlignmentDiagnostics.Observer;
            if (observer != null)
            {
                foreach (var (row, cells) in residueCounts)
                    observer.RowResidueGathered(row.TableKey, row.RowIndex, cells);
            }

            // Content paragraphs not in the order map sort last via int.MaxValue.
            int PositionOf(ParagraphUnit unit)
                => contentOrder.TryGetValue(unit, out var position) ? position : int.MaxValue;

            // The group that hosts a structure row; the row's other candidate
            // groups are folded into it.
            int Host(RowKey structureRow)
            {
                var host = hostByStructureRow[structureRow];
                // Each other candidate group of the row moves into the host once; paragraphs
                // already in LeftOvers make Add return false and are skipped, so none is added
                // twice.
                foreach (var member in groupsByStructureRow[structureRow])
                {
                    if (member == host || !absorbed.Add(member)) continue;
                    foreach (var unit in groups[member].Left)
                    {
                        if (plan.LeftOvers.Add(unit)) plan.AddLeft(host, unit);
                    }
                    foreach (var unit in groups[member].Right)
                    {
                        if (plan.LeftOvers.Add(unit)) plan.AddRight(host, unit);
                    }
                }
                return host;
            }

            // Adds to a row's moved-paragraph count, creating the entry on first use.
            void Tally(RowKey row, int cells)
                => residueCounts[row] = residueCounts.TryGetValue(row, out var count) ? count + cells : cells;

            // Both sides of the row carry unmatched text of comparable size.
            bool BothSidesEdited(RowKey structureRow)
            {
                // Cached per structure row on first call, so later plan changes do not alter the
                // answer.
                if (reconciled.TryGetValue(structureRow, out var known)) return known;

                var members = groupsByStructureRow[structureRow];
                // Left text is the row's candidate Left paragraphs plus its deleted ones; right
                // text is the candidates' Right paragraphs not dropped plus inserted paragraphs
                // matched to this row.
                var left = members
                    .SelectMany(member => groups[member].Left)
                    .Concat(deletedByRow[structureRow])
                    .ToList();
                var right = members
                    .SelectMany(member => groups[member].Right.Where(unit => !droppedUnits.Contains(unit)))
                    .Concat(insertedByStructureRow[structureRow])
                    .ToList();
                var leftText = JoinText(left);
                var rightText = JoinText(right);
                var matching = ParagraphSimilarity.MatchingChars(leftText, rightText);
                var leftExtra = leftText.Length - matching;
                var rightExtra = rightText.Length - matching;
                // True only when both sides have unmatched text and neither extra exceeds four
                // times the other: 30 left, 25 right, 20 matching give extras 10 and 5, which
                // pass; extras 10 and 2 fail since 10 > 8.
                return reconciled[structureRow] = leftExtra > 0 && rightExtra > 0
                                                  && leftExtra <= 4 * rightExtra
                                                  && rightExtra <= 4 * leftExtra;
            }
        }

        /// <summary>Places a row's residue: next to the sibling rows of its
        /// table when the table has no matched row, otherwise after the last
        /// kept edge whose content row precedes it.</summary>
        private static void PlaceResidue(
            GraftPlan plan,
            IReadOnlyList<Edge> keptByContentOrder,
            Dictionary<RowKey, int> contentRank,
            IReadOnlySet<string> matchedTables,
            IReadOnlyDictionary<string, List<(int RowIndex, int Group)>> residueByTable,
            RowKey row,
            IReadOnlyList<ParagraphUnit> fragments)
        {
            // Siblings are sorted by row index, so FirstOrDefault finds the nearest later inserted
            // row and LastOrDefault the nearest earlier one; the row's own entries fail both
            // strict comparisons. The queue order here is the row index.
            if (!matchedTables.Contains(row.TableKey)
                && residueByTable.TryGetValue(row.TableKey, out var siblings))
            {
                var next = siblings
                    .Where(s => s.RowIndex > row.RowIndex)
                    .Select(s => (int?)s.Group)
                    .FirstOrDefault();
                if (next is { } nextGroup)
                {
                    plan.InsertBefore(nextGroup, row.RowIndex, fragments);
                    return;
                }

                var previous = siblings
                    .Where(s => s.RowIndex < row.RowIndex)
                    .Select(s => (int?)s.Group)
                    .LastOrDefault();
                if (previous is { } previousGroup)
                {
                    plan.InsertAfter(previousGroup, row.RowIndex, fragments);
                    return;
                }
            }

            // Otherwise placement follows content rank: with kept edges at COrd 1, 4 and 7 and a
            // residue row of rank 5, the fragments go after the group of the COrd-4 edge.
            var rank = contentRank[row];
            var before = keptByContentOrder.LastOrDefault(e => e.COrd < rank);
            if (before is not null)
            {
                plan.InsertAfter(before.GroupIndex, rank, fragments);
                return;
            }

            // With no kept edge in the region nothing is queued, so the fragments are in no group
            // and the count check in Resolve returns the input list.
            if (keptByContentOrder.Count > 0)
                plan.InsertBefore(keptByContentOrder[0].GroupIndex, rank, fragments);
        }

        /// <summary>
        /// Distinct groups that supplied paragraphs to a row, through its dropped edges or its
        /// inserted paragraphs.
        /// </summary>
        private static int CountSourceGroups(
            IReadOnlyList<(Edge Edge, IReadOnlyList<ParagraphUnit> Units)> dropped,
            RegionData data,
            RowKey row)
        {
            return dropped
                .Where(d => d.Edge.ContentRow == row)
                .Select(d => d.Edge.GroupIndex)
                .Concat(data.InsertedRows.Where(r => r.Row == row).Select(r => r.Group))
                .Distinct()
                .Count();
        }

        /// <summary>
        /// True when each candidate touches exactly one content row and, sorted by structure rank,
        /// both ranks rise strictly: (0,0),(1,2),(2,1) fails at the last pair, as do two candidates
        /// sharing a structure or content row.
        /// </summary>
        private static bool AlreadyMonotone(
            IReadOnlyList<int> candidateGroups,
            IReadOnlyList<ParagraphGroup> groups,
            IReadOnlyDictionary<RowKey, int> structureRank,
            IReadOnlyDictionary<RowKey, int> contentRank)
        {
            var pairs = new List<(int Structure, int Content)>(candidateGroups.Count);
            foreach (var g in candidateGroups)
            {
                var rows = groups[g].Right.Select(RowOf).Distinct().ToList();
                if (rows.Count != 1) return false;
                pairs.Add((structureRank[RowOf(groups[g].Left[0])], contentRank[rows[0]]));
            }

            pairs.Sort((a, b) => a.Structure != b.Structure
                ? a.Structure.CompareTo(b.Structure)
                : a.Content.CompareTo(b.Content));

            for (var i = 1; i < pairs.Count; i++)
            {
                if (pairs[i].Structure <= pairs[i - 1].Structure || pairs[i].Content <= pairs[i - 1].Content)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ties in first position, such as rows whose paragraphs all have int.MaxValue, are broken
        /// by table key and row index so ranks are deterministic.
        /// </summary>
        private static Dictionary<RowKey, int> Rank(Dictionary<RowKey, int> rows)
        {
            var ranks = new Dictionary<RowKey, int>();
            foreach (var entry in rows
                         .OrderBy(e => e.Value)
                         .ThenBy(e => e.Key.TableKey, StringComparer.Ordinal)
                         .ThenBy(e => e.Key.RowIndex))
            {
                ranks.Add(entry.Key, ranks.Count);
            }
            return ranks;
        }

        /// <summary>The heaviest chain of edges in which each edge can follow
        /// the one before it; ties go to the longer chain.</summary>
        private static IReadOnlyList<Edge> HeaviestChain(IReadOnlyList<Edge> edges)
        {
            if (edges.Count == 0) return Array.Empty<Edge>();

            var sorted = edges
                .OrderBy(e => e.SOrd)
                .ThenBy(e => e.COrd)
                .ThenBy(e => e.MinContentPos)
                .ToList();
            var weight = new long[sorted.Count];
            var length = new int[sorted.Count];
            var previous = new int[sorted.Count];

            for (var h = 0; h < sorted.Count; h++)
            {
                weight[h] = sorted[h].Weight;
                length[h] = 1;
                previous[h] = -1;
                for (var i = 0; i < h; i++)
                {
                    if (!CanFollow(sorted[i], sorted[h])) continue;
                    var w = weight[i] + sorted[h].Weight;
                    var l = length[i] + 1;
                    // A predecessor replaces the current one when it gives more weight, or equal
                    // weight over more edges.
                    if (w > weight[h] || w == weight[h] && l > length[h])
                    {
                        weight[h] = w;
                        length[h] = l;
                        previous[h] = i;
                    }
                }
            }

            var best = 0;
            for (var m = 1; m < sorted.Count; m++)
            {
                // Example: a chain of weights 3 and 2 ends at 5, as does a single edge of weight
                // 5; the two-edge chain wins on length.
                if (weight[m] > weight[best] || weight[m] == weight[best] && length[m] > length[best])
                    best = m;
            }

            var chain = new List<Edge>();
            // Backtracks from the best end until previous is -1, then reverses into sorted order.
            for (var n = best; n >= 0; n = previous[n])
                chain.Add(sorted[n]);
            chain.Reverse();
            return chain;
        }

        /// <summary>
        /// Orders the two edges the way HeaviestChain sorts them, then asks whether the later can
        /// follow the earlier.
        /// </summary>
        private static bool Compatible(Edge a, Edge b)
        {
            var ordered = a.SOrd != b.SOrd
                ? a.SOrd < b.SOrd
                : a.COrd != b.COrd
                    ? a.COrd < b.COrd
                    : a.MinContentPos <= b.MinContentPos;
            return ordered ? CanFollow(a, b) : CanFollow(b, a);
        }

        private static bool CanFollow(Edge a, Edge b)
        {
            // b may follow a when it is later on both sides, on the same row pair, on a's
            // structure row at a later content row, or on a's content row at the next structure
            // rank with all of a's paragraphs before b's: a at SOrd 2, positions 10-12 and b at
            // SOrd 3 starting at 13 passes; b starting at 11 fails.
            if (b.SOrd > a.SOrd && b.COrd > a.COrd) return true;
            if (b.SOrd == a.SOrd && b.COrd == a.COrd) return true;
            if (b.SOrd == a.SOrd && b.COrd > a.COrd) return true;
            return b.COrd == a.COrd && b.SOrd == a.SOrd + 1 && a.MaxContentPos < b.MinContentPos;
        }

        /// <summary>
        /// Rebuilds in input order: for each input index, groups queued by InsertBefore, then the
        /// group itself, then groups queued by InsertAfter.
        /// </summary>
        private static IReadOnlyList<ParagraphGroup> ApplyPlan(
            IReadOnlyList<ParagraphGroup> groups,
            GraftPlan plan,
            Dictionary<ParagraphUnit, int> structureOrder,
            Dictionary<ParagraphUnit, int> contentOrder)
        {
            var result = new List<ParagraphGroup>(groups.Count);
            for (var g = 0; g < groups.Count; g++)
            {
                EmitPending(result, plan.SharedPending, g, contentOrder);

                var group = groups[g];
                // An untouched group is reused as is; a touched one is rebuilt without its
                // LeftOvers but with its additions, Left sorted by structure order and Right by
                // content order.
                var touched = plan.MoveGroup.ContainsKey(g)
                              || plan.PairContext.ContainsKey(g)
                              || group.Left.Any(plan.LeftOvers.Contains)
                              || group.Right.Any(plan.LeftOvers.Contains);
                if (!touched)
                {
                    result.Add(group);
                }
                else
                {
                    var left = SortByOrder(
                        group.Left.Where(unit => !plan.LeftOvers.Contains(unit))
                            .Concat(plan.MoveGroup.GetValueOrDefault(g) ?? Enumerable.Empty<ParagraphUnit>()),
                        structureOrder);
                    var right = SortByOrder(
                        group.Right.Where(unit => !plan.LeftOvers.Contains(unit))
                            .Concat(plan.PairContext.GetValueOrDefault(g) ?? Enumerable.Empty<ParagraphUnit>()),
                        contentOrder);
                    // A group emptied by the plan is omitted rather than kept as an empty group;
                    // the rebuilt one keeps the input group's Recovered flag.
                    if (left.Count > 0 || right.Count > 0)
                        result.Add(new ParagraphGroup(left, right) { Recovered = group.Recovered });
                }

                EmitPending(result, plan.StructurePending, g, contentOrder);
            }
            return result;
        }

        private static void EmitPending(
            List<ParagraphGroup> result,
            Dictionary<int, List<(int Order, IReadOnlyList<ParagraphUnit> Units)>> pending,
            int groupIndex,
            Dictionary<ParagraphUnit, int> order)
        {
            if (!pending.TryGetValue(groupIndex, out var batches)) return;
            // Batches for one anchor come out in ascending Order value, each as a content-only
            // group; OrderBy is stable, so equal values keep queue order.
            foreach (var batch in batches.OrderBy(b => b.Order))
                result.Add(new ParagraphGroup(Array.Empty<ParagraphUnit>(), SortByOrder(batch.Units, order)));
        }

        /// <summary>
        /// Paragraphs not in the map go last; the stable sort keeps their relative order.
        /// </summary>
        private static IReadOnlyList<ParagraphUnit> SortByOrder(
            IEnumerable<ParagraphUnit> units,
            Dictionary<ParagraphUnit, int> order)
            => units.OrderBy(unit => order.TryGetValue(unit, out var position) ? position : int.MaxValue).ToList();

        /// <summary>
        /// The joining spaces count toward the text lengths compared in PlanRegion and
        /// BothSidesEdited.
        /// </summary>
        private static string JoinText(IReadOnlyList<ParagraphUnit> units)
            => units.Select(unit => unit.Text).StringJoin(" ");

        /// <summary>
        /// Value equality lets rows reached through different paragraphs hash and compare as one
        /// key.
        /// </summary>
        private readonly record struct RowKey(string TableKey, int RowIndex);

        /// <summary>A candidate group's structure row paired with one of the
        /// content rows its Right side touches.</summary>
        private sealed record Edge(
            int GroupIndex,
            RowKey StructureRow,
            RowKey ContentRow,
            long Weight,
            int SOrd,
            int COrd,
            int MinContentPos,
            int MaxContentPos,
            bool Corresponds);

        /// <summary>Per table region: the first order position of each
        /// structure and content row, the pair-candidate groups, and the table
        /// paragraphs of structure-only and content-only groups.</summary>
        private sealed class RegionData
        {
            /// <summary>
            /// Row to smallest order position of its structure paragraphs; the basis of SOrd.
            /// </summary>
            public Dictionary<RowKey, int> StructureRows { get; } = new();

            /// <summary>
            /// Row to smallest order position of its content paragraphs; the basis of COrd.
            /// </summary>
            public Dictionary<RowKey, int> ContentRows { get; } = new();

            /// <summary>
            /// Input-list indices of the region's pair-candidate groups.
            /// </summary>
            public List<int> CandidateGroups { get; } = new();

            /// <summary>
            /// Table paragraphs of structure-only groups, with their group index and row.
            /// </summary>
            public List<(int Group, ParagraphUnit Unit, RowKey Row)> DeletedRows { get; } = new();

            /// <summary>
            /// Table paragraphs of content-only groups, with their group index and row.
            /// </summary>
            public List<(int Group, ParagraphUnit Unit, RowKey Row)> InsertedRows { get; } = new();
        }

        /// <summary>The graft plan: the paragraphs taken out of their groups,
        /// the paragraphs each group gains, and the new content-only groups to
        /// insert before or after a group.</summary>
        private sealed class GraftPlan
        {
            /// <summary>Paragraphs removed from their original group.</summary>
            public HashSet<ParagraphUnit> LeftOvers { get; } = new(ReferenceEqualityComparer.Instance);

            /// <summary>
            /// Structure paragraphs each group index gains, filled by AddLeft.
            /// </summary>
            public Dictionary<int, List<ParagraphUnit>> MoveGroup { get; } = new();

            /// <summary>
            /// Content paragraphs each group index gains, filled by AddRight and AddRightRange.
            /// </summary>
            public Dictionary<int, List<ParagraphUnit>> PairContext { get; } = new();

            /// <summary>
            /// New content-only groups emitted before the keyed group, filled by InsertBefore.
            /// </summary>
            public Dictionary<int, List<(int Order, IReadOnlyList<ParagraphUnit> Units)>> SharedPending { get; } = new();

            /// <summary>
            /// New content-only groups emitted after the keyed group, filled by InsertAfter.
            /// </summary>
            public Dictionary<int, List<(int Order, IReadOnlyList<ParagraphUnit> Units)>> StructurePending { get; } = new();

            /// <summary>
            /// Only removals are tested; every addition PlanRegion makes goes with a paragraph
            /// already put in LeftOvers.
            /// </summary>
            public bool Any => LeftOvers.Count > 0;

            public void AddLeft(int groupIndex, ParagraphUnit unit)
                => Add(MoveGroup, groupIndex, new[] { unit });

            public void AddRight(int groupIndex, ParagraphUnit unit)
                => Add(PairContext, groupIndex, new[] { unit });

            public void AddRightRange(int groupIndex, IReadOnlyList<ParagraphUnit> units)
                => Add(PairContext, groupIndex, units);

            public void InsertAfter(int groupIndex, int order, IReadOnlyList<ParagraphUnit> units)
                => Insert(StructurePending, groupIndex, order, units);

            public void InsertBefore(int groupIndex, int order, IReadOnlyList<ParagraphUnit> units)
                => Insert(SharedPending, groupIndex, order, units);

            private static void Add(Dictionary<int, List<ParagraphUnit>> additions,
                int groupIndex, IReadOnlyList<ParagraphUnit> units)
            {
                if (!additions.TryGetValue(groupIndex, out var bucket))
                    additions.Add(groupIndex, bucket = new());
                bucket.AddRange(units);
            }

            private static void Insert(
                Dictionary<int, List<(int Order, IReadOnlyList<ParagraphUnit> Units)>> pending,
                int groupIndex, int order, IReadOnlyList<ParagraphUnit> units)
            {
                // Batches are appended, not merged; EmitPending orders them.
                if (!pending.TryGetValue(groupIndex, out var bucket))
                    pending.Add(groupIndex, bucket = new());
                bucket.Add((order, units));
            }
        }

        /// <summary>Union-find over table keys: the structure and content
        /// tables that share a group with table paragraphs on both sides
        /// form one region.</summary>
        private sealed class TableRegions
        {
            /// <summary>A side's key is its TableKey prefixed with its side:
            /// structure and content tables are disjoint sets over one
            /// keyspace.</summary>
            private readonly Dictionary<string, int> nodes = new();

            /// <summary>
            /// parents[n] is node n's parent; a node whose parent is itself is a root.
            /// </summary>
            private readonly List<int> parents = new();

            /// <summary>
            /// Only groups with both sides non-empty link tables; all table paragraphs of such a
            /// group, on either side, end in one set.
            /// </summary>
            public TableRegions(IReadOnlyList<ParagraphGroup> groups)
            {
                foreach (var group in groups)
                {
                    if (group.Left.Count == 0 || group.Right.Count == 0) continue;
                    // anchor starts at -1, so the first table node becomes the anchor and later
                    // ones merge into it.
                    var anchor = -1;
                    foreach (var structure in group.Left.Where(IsTableUnit))
                        anchor = Union(anchor, NodeOf(true, structure.TableCell!.TableKey));
                    foreach (var content in group.Right.Where(IsTableUnit))
                        anchor = Union(anchor, NodeOf(false, content.TableCell!.TableKey));
                }
            }

            /// <summary>
            /// Returns the root node index as region id, or -1 for a table never seen in a
            /// two-sided group.
            /// </summary>
            public int RegionOf(bool structureSide, string tableKey)
            {
                if (!nodes.TryGetValue(Key(structureSide, tableKey), out var n)) return -1;
                return Find(n);
            }

            private static string Key(bool structureSide, string tableKey)
                => (structureSide ? "S:" : "C:") + tableKey;

            private int NodeOf(bool structureSide, string tableKey)
            {
                var key = Key(structureSide, tableKey);
                if (nodes.TryGetValue(key, out var existing)) return existing;
                var n = parents.Count;
                parents.Add(n);
                nodes.Add(key, n);
                return n;
            }

            private int Union(int a, int b)
            {
                if (a < 0) return b;
                Merge(a, b);
                return a;
            }

            private int Find(int a)
            {
                // Recursive find with path compression: each node on the path is re-pointed at the
                // root.
                if (parents[a] == a) return a;
                parents[a] = Find(parents[a]);
                return parents[a];
            }

            private void Merge(int a, int b)
            {
                var ra = Find(a);
                var rb = Find(b);
                // Attaches b's root under a's root, with no rank or size balancing.
                if (ra != rb) parents[rb] = ra;
            }
        }
    }
}
