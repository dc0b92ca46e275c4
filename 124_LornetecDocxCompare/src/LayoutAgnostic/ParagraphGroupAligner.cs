/*
 * Pairs the paragraph units of two documents into groups of left and right units, kept in document
 * order on both sides. Base grouping works in stages. First, text-similarity edges are filtered
 * and split by the left unit's ParentKey. Each split is broken into connected components and then
 * into contiguous runs, which are cut again wherever a right-side table with no matched content
 * lies between them. A dynamic program then keeps the chain of runs that increases on both sides
 * and has the largest summed Cost. The gaps between kept runs are divided around identical image
 * paragraphs and by table content. The result then passes through three further aligners.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;

internal static class ParagraphGroupAligner
{
    /// <summary>
    /// Each later stage takes the previous stage's output, so the order
    /// TableCrossingMatchRecoverer, BlockAligner, RowAlignmentResolver is fixed by the data flow.
    /// </summary>
    public static IReadOnlyList<ParagraphGroup> Align(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        var baseGroups = BuildBaseGroups(left, right);
        var recovered = TableCrossingMatchRecoverer.Recover(left, right, baseGroups);
        var blockAligned = BlockAligner.Align(recovered);
        return RowAlignmentResolver.Resolve(left, right, blockAligned);
    }

    public static IReadOnlyList<ParagraphGroup> BuildBaseGroups(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        // With one side empty there can be no edges, so both lists go into a single group, one of
        // them empty.
        if (left.Count == 0 || right.Count == 0)
        {
            return [new ParagraphGroup(left, right)];
        }

        var leftTexts = left.Select(p => p.Text).ToArray();
        var rightTexts = right.Select(p => p.Text).ToArray();

        // Edge indices refer to leftTexts and rightTexts, so e.Left and e.Right are also positions
        // in left and right; sorting by left then right makes the later grouping deterministic.
        List<BipartiteEdge> edges = StringDiffMatching.GetBipartiteEdges(leftTexts, rightTexts)
            .Where(e => ParagraphSimilarity.IsUsefulMatch(
                e.Cost,
                leftTexts[e.Left].Length,
                rightTexts[e.Right].Length))
            .OrderBy(e => e.Left)
            .ThenBy(e => e.Right)
            .ToList();
        if (edges.Count == 0)
        {
            return [new ParagraphGroup(left, right)];
        }

        // Right-side tables holding at least one matched paragraph; a right table missing from
        // this set counts as a barrier when runs are split and when gaps are grouped.
        HashSet<string> correspondingContentTables = edges
            .Where(edge => right[edge.Right].TableCell != null)
            .Select(edge => right[edge.Right].TableCell!.TableKey)
            .ToHashSet();

        IReadOnlyList<BestStructuralRun> selectedEdges = SelectCrossingFreeEdges(
            BuildBestCandidateRuns(edges, left, right, correspondingContentTables));
        var groups = new List<ParagraphGroup>();
        int leftStart = 0;
        int rightStart = 0;

        // Kept runs increase strictly on both sides, so the gap before each run is
        // left[leftStart..LeftStart) with right[rightStart..RightStart). Example: runs L2-3/R1 and
        // L5/R4-6 give gap L0-1/R0, the first run, gap L4/R2-3, the second run, then the tail.
        foreach (var run in selectedEdges)
        {
            AppendUnmatchedGroup(
                groups,
                left.Skip(leftStart).Take(run.LeftStart - leftStart).ToList(),
                right.Skip(rightStart).Take(run.RightStart - rightStart).ToList(),
                correspondingContentTables);
            AppendGroup(
                groups,
                run.LeftIndices.Select(i => left[i]).ToList(),
                run.RightIndices.Select(i => right[i]).ToList());
            // A run covers its whole inclusive range, including unmatched units inside it, so the
            // next gap starts after its last index.
            leftStart = run.LeftEnd + 1;
            rightStart = run.RightEnd + 1;
        }

        AppendUnmatchedGroup(
            groups,
            left.Skip(leftStart).ToList(),
            right.Skip(rightStart).ToList(),
            correspondingContentTables);
        return groups;
    }

    private static void AppendUnmatchedGroup(
        List<ParagraphGroup> groups,
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables)
    {
        // Each anchor becomes its own one-to-one group, and the stretches between anchors are
        // grouped by AppendResidualGroups.
        IReadOnlyList<(int Left, int Right)> anchors = FindSharedImageAnchors(left, right);
        int leftStart = 0;
        int rightStart = 0;

        foreach ((int leftIndex, int rightIndex) in anchors)
        {
            AppendResidualGroups(
                groups,
                TakeRange(left, leftStart, leftIndex),
                TakeRange(right, rightStart, rightIndex),
                correspondingContentTables);
            AppendGroup(
                groups,
                [left[leftIndex]],
                [right[rightIndex]]);
            leftStart = leftIndex + 1;
            rightStart = rightIndex + 1;
        }

        AppendResidualGroups(
            groups,
            TakeRange(left, leftStart, left.Count),
            TakeRange(right, rightStart, right.Count),
            correspondingContentTables);
    }

    // When a source and the resulting document both carry the same image paragraph, the two bodies refer to
    // the same anchor even if one has far more intervening content. Without this local relation, residual
    // unmatched groups can fall out as removed/inserted document bodies around the image unit.
    private static IReadOnlyList<(int Left, int Right)> FindSharedImageAnchors(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        var anchors = new List<(int Left, int Right)>();
        // Anchors must also increase on the right, so each search starts after the previous
        // anchor's right index; a left image with no match leaves the start unchanged, and each
        // left image greedily takes the first equal right image.
        int searchStart = 0;
        for (int leftIndex = 0; leftIndex < left.Count; leftIndex++)
        {
            ParagraphUnit leftUnit = left[leftIndex];
            // Only image-only paragraphs outside tables with non-empty text can anchor, and the
            // comparison is exact text equality.
            if (!leftUnit.IsImageOnly || leftUnit.TableCell != null || leftUnit.Text.Length == 0)
            {
                continue;
            }

            for (int rightIndex = searchStart; rightIndex < right.Count; rightIndex++)
            {
                ParagraphUnit rightUnit = right[rightIndex];
                if (rightUnit.IsImageOnly && rightUnit.TableCell == null && rightUnit.Text == leftUnit.Text)
                {
                    anchors.Add((leftIndex, rightIndex));
                    searchStart = rightIndex + 1;
                    break;
                }
            }
        }

        return anchors;
    }

    private static void AppendResidualGroups(
        List<ParagraphGroup> groups,
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables)
    {
        // A left stretch made entirely of table content, facing a right stretch that contains a
        // table with no matched content, is emitted as a left-only group followed by a right-only
        // group.
        if (left.Count > 0 && right.Count > 0 &&
            left.All(unit => unit.TableCell != null) &&
            right.Any(unit => unit.TableCell is { } cell &&
                              !correspondingContentTables.Contains(cell.TableKey)))
        {
            AppendGroup(groups, left, []);
            AppendGroup(groups, [], right);
            return;
        }

        // Each image-only left unit goes alone into a left-only group, placed ahead of one group
        // holding the other left units and the whole right stretch; with the right side empty, the
        // fallback below keeps everything in one group.
        if (left.Any(unit => unit.IsImageOnly) && right.Count > 0)
        {
            foreach (ParagraphUnit unit in left.Where(unit => unit.IsImageOnly))
            {
                AppendGroup(groups, [unit], []);
            }

            AppendGroup(groups, left.Where(unit => !unit.IsImageOnly).ToList(), right);
            return;
        }

        AppendGroup(groups, left, right);
    }

    private static IReadOnlyList<ParagraphUnit> TakeRange(
        IReadOnlyList<ParagraphUnit> units,
        int start,
        int end)
    {
        // Half-open range [start, end); a start at or past end yields an empty list.
        return start < end
            ? units.Skip(start).Take(end - start).ToList()
            : [];
    }

    private static IReadOnlyList<BestStructuralRun> BuildBestCandidateRuns(
        IReadOnlyList<BipartiteEdge> edges,
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables)
    {
        // Grouping by ParentKey keeps left units of different parents out of the same run. The
        // sort matters: a valid predecessor ends before a candidate starts on the left, so it
        // always sorts earlier, which is what SelectCrossingFreeEdges relies on.
        return edges.GroupBy(edge => left[edge.Left].ParentKey)
            .SelectMany(group => EnumerateCandidateRuns(
                group.ToList(),
                left,
                right,
                correspondingContentTables,
                group.Key))
            .OrderBy(candidate => candidate.LeftStart)
            .ThenBy(candidate => candidate.RightStart)
            .ThenBy(candidate => candidate.LeftEnd)
            .ThenBy(candidate => candidate.RightEnd)
            .ToList();
    }

    private static IEnumerable<BestStructuralRun> EnumerateCandidateRuns(
        IReadOnlyList<BipartiteEdge> edges,
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables,
        string parentKey)
    {
        // Right indices are shifted by left.Count so left and right indices become distinct
        // vertices; with 10 left units, right index 3 becomes vertex 13.
        int rightOffset = left.Count;
        Dictionary<int, int> vertexIds = [];
        // All vertices get ids before the DisjointSet is sized, so the later EnsureVertex calls
        // only look ids up.
        foreach (BipartiteEdge edge in edges)
        {
            _ = EnsureVertex(edge.Left);
            _ = EnsureVertex(rightOffset + edge.Right);
        }

        DisjointSet sets = new(vertexIds.Count);
        foreach (BipartiteEdge edge in edges)
        {
            sets.Union(EnsureVertex(edge.Left), EnsureVertex(rightOffset + edge.Right));
        }

        // Each group is one connected component: edges linked through a shared left or right
        // paragraph.
        foreach (var group in edges.GroupBy(edge => sets.Find(EnsureVertex(edge.Left))))
        {
            var groupEdges = group.ToList();
            // Component left indices are cut wherever a unit of another parent lies between them,
            // and each piece keeps only the edges from its own left indices.
            foreach (var component in EnumerateRunComponents(
                         groupEdges.Select(edge => edge.Left),
                         left,
                         parentKey))
            {
                var componentLefts = new HashSet<int>(component);
                var componentEdges = groupEdges
                    .Where(edge => componentLefts.Contains(edge.Left))
                    .ToList();

                foreach (var run in EnumerateCrossingFreeRuns(
                             componentEdges,
                             right,
                             correspondingContentTables))
                {
                    // The run spans from its lowest to its highest left and right indices, so it
                    // also takes in unmatched units inside those bounds; its weight is the sum of
                    // its edges' Cost.
                    yield return new BestStructuralRun(
                        InclusiveRange(run.Min(edge => edge.Left), run.Max(edge => edge.Left)),
                        InclusiveRange(run.Min(edge => edge.Right), run.Max(edge => edge.Right)),
                        run.Sum(edge => edge.Cost));
                }
            }
        }

        // Hands out compact ids 0, 1, 2 in first-seen order so they can index the DisjointSet
        // array.
        int EnsureVertex(int vertex)
        {
            if (!vertexIds.TryGetValue(vertex, out int vertexId))
            {
                vertexId = vertexIds.Count;
                vertexIds[vertex] = vertexId;
            }

            return vertexId;
        }
    }

    private static IEnumerable<IReadOnlyList<BipartiteEdge>> EnumerateCrossingFreeRuns(
        IReadOnlyList<BipartiteEdge> edges,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables)
    {
        // Edges are walked in right-index order, and a new run starts when an unmatched right
        // table sits strictly between consecutive right indices; equal or adjacent right indices
        // never split.
        var orderedEdges = edges
            .OrderBy(edge => edge.Right)
            .ToList();
        var current = new List<BipartiteEdge>();

        foreach (BipartiteEdge edge in orderedEdges)
        {
            if (current.Count > 0 &&
                HasConflictingTableBetween(current[^1].Right, edge.Right, right, correspondingContentTables))
            {
                yield return current;
                current = [];
            }

            current.Add(edge);
        }

        if (current.Count > 0)
        {
            yield return current;
        }
    }

    private static bool HasConflictingTableBetween(
        int firstIndex,
        int lastIndex,
        IReadOnlyList<ParagraphUnit> right,
        IReadOnlySet<string> correspondingContentTables)
    {
        for (int index = firstIndex + 1; index < lastIndex; index++)
        {
            if (right[index].TableCell is { } cell &&
                !correspondingContentTables.Contains(cell.TableKey))
            {
                return true;
            }
        }

        return false;
    }

    private static IEnumerable<IReadOnlyList<int>> EnumerateRunComponents(
        IEnumerable<int> matchedLeft,
        IReadOnlyList<ParagraphUnit> left,
        string parentKey)
    {
        var current = new List<int>();
        foreach (var item in matchedLeft.Distinct().OrderBy(index => index))
        {
            // Checks every left unit from after the previous matched index up to this one.
            // Example: matched lefts 3, 4, 7, where unit 5 has another ParentKey, give the pieces
            // [3, 4] and [7].
            if (current.Count > 0 &&
                !InclusiveRange(current[^1] + 1, item)
                    .All(index => left[index].ParentKey == parentKey))
            {
                yield return current;
                current = [];
            }

            current.Add(item);
        }

        if (current.Count > 0)
        {
            yield return current;
        }
    }

    private static IEnumerable<int> InclusiveRange(int start, int end)
    {
        // Yields start through end; end = start - 1 yields nothing.
        return Enumerable.Range(start, end - start + 1);
    }

    private static IReadOnlyList<BestStructuralRun> SelectCrossingFreeEdges(
        IReadOnlyList<BestStructuralRun> candidates)
    {
        if (candidates.Count == 0)
        {
            return [];
        }

        // weights[i] becomes the best total of a chain ending at candidate i, and previous[i] its
        // predecessor, or -1 if it has none.
        int[] weights = candidates.Select(candidate => candidate.Weight).ToArray();
        int[] previous = Enumerable.Repeat(-1, candidates.Count).ToArray();
        for (int current = 0; current < candidates.Count; current++)
        {
            for (int earlier = 0; earlier < current; earlier++)
            {
                // A candidate may follow another only if it starts after that one ends on both
                // sides. Example: given A (L0-1, R0-1, 5), C (L1-2, R3-4, 6), B (L2-3, R2, 4), C
                // cannot follow A because both use left 1, while B follows A for a total of 9,
                // which beats C alone.
                if (candidates[earlier].LeftEnd >= candidates[current].LeftStart ||
                    candidates[earlier].RightEnd >= candidates[current].RightStart)
                {
                    continue;
                }

                int scoreWithCandidate = weights[earlier] + candidates[current].Weight;
                // The strict comparison keeps the earliest predecessor when totals are equal.
                if (scoreWithCandidate > weights[current])
                {
                    weights[current] = scoreWithCandidate;
                    previous[current] = earlier;
                }
            }
        }

        // Ties on the total go to the chain ending at the smaller LeftStart, then the smaller
        // RightStart.
        int best = Enumerable.Range(0, candidates.Count)
            .OrderByDescending(i => weights[i])
            .ThenBy(i => candidates[i].LeftStart)
            .ThenBy(i => candidates[i].RightStart)
            .First();

        var selected = new List<BestStructuralRun>();
        int cursor = best;
        // The previous links give the chain from last to first, so it is reversed afterwards.
        while (cursor >= 0)
        {
            selected.Add(candidates[cursor]);
            cursor = previous[cursor];
        }

        selected.Reverse();
        return selected;
    }

    private static void AppendGroup(
        List<ParagraphGroup> groups,
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        // Groups empty on both sides are dropped, so callers can pass empty gaps.
        if (left.Count == 0 && right.Count == 0)
        {
            return;
        }

        groups.Add(new ParagraphGroup(left, right));
    }

    /// <summary>
    /// Holds sorted, distinct indices; the Start and End values read the first and last entries, so
    /// both lists must be non-empty, which holds because each run comes from at least one edge.
    /// </summary>
    private sealed class BestStructuralRun
    {
        public BestStructuralRun(
            IEnumerable<int> leftIndices,
            IEnumerable<int> rightIndices,
            int weight)
        {
            LeftIndices = leftIndices.Distinct().OrderBy(i => i).ToList();
            RightIndices = rightIndices.Distinct().OrderBy(i => i).ToList();
            Weight = weight;
        }

        public IReadOnlyList<int> LeftIndices { get; }
        public IReadOnlyList<int> RightIndices { get; }
        public int Weight { get; }

        public int LeftStart => LeftIndices[0];
        public int LeftEnd => LeftIndices[^1];
        public int RightStart => RightIndices[0];
        public int RightEnd => RightIndices[^1];
    }

    /// <summary>
    /// Union-find over ids 0..count-1; Find compresses paths, and Union hangs the second root under
    /// the first without ranking.
    /// </summary>
    private sealed class DisjointSet
    {
        private readonly int[] parents;

        public DisjointSet(int count)
        {
            parents = Enumerable.Range(0, count).ToArray();
        }

        public int Find(int item)
        {
            if (parents[item] == item)
            {
                return item;
            }

            // Points each visited node straight at the root, so later lookups take one step.
            parents[item] = Find(parents[item]);
            return parents[item];
        }

        public void Union(int first, int second)
        {
            int firstRoot = Find(first);
            int secondRoot = Find(second);
            if (firstRoot != secondRoot)
            {
                parents[secondRoot] = firstRoot;
            }
        }
    }
}
