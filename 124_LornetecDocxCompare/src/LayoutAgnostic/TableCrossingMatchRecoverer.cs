/*
 * Pairs left-side table paragraphs that alignment left unmatched with unmatched right-side
 * paragraphs, then rewrites the group list to hold those pairs. Recover indexes both unit lists by
 * object identity, records which positions already sit in two-sided groups, and derives, for each
 * left table key, the right-side index span its matched rows landed in. RecoverMatches scores the
 * leftover pairs by text, keeps those that pass ParagraphSimilarity and fall near their table's
 * span, and SelectCandidates makes them one-to-one with a Hungarian assignment.
 * InsertRecoveredMatches then places the pairs, and every exit passes its groups through
 * TableFragmentAbsorber.Absorb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
    /// <summary>
    /// Recovers table-row matches that paragraph alignment left unmatched on
    /// both sides.
    /// </summary>
    /// <remarks>
    /// This pass resolves foreign table rows with a second pass over only
    /// paragraphs that the normal path did not lock.
    /// </remarks>
    internal static class TableCrossingMatchRecoverer
    {
        /// <summary>
        /// Every unit named in groups must be present by reference in left or right, because the
        /// index lookups throw KeyNotFoundException otherwise.
        /// </summary>
        public static IReadOnlyList<ParagraphGroup> Recover(
            IReadOnlyList<ParagraphUnit> left,
            IReadOnlyList<ParagraphUnit> right,
            IReadOnlyList<ParagraphGroup> groups)
        {
            var leftIndices = BuildIndex(left);
            var rightIndices = BuildIndex(right);
            // A position counts as matched only when its group has units on both sides, so units
            // sitting in one-sided groups stay eligible for recovery.
            var matchedLeft = new HashSet<int>();
            var matchedRight = new HashSet<int>();
            foreach (var group in groups.Where(group => group.Left.Count > 0 && group.Right.Count > 0))
            {
                foreach (var unit in group.Left) matchedLeft.Add(leftIndices[unit]);
                foreach (var unit in group.Right) matchedRight.Add(rightIndices[unit]);
            }

            var rightRanges = BuildRightRanges(groups, leftIndices, rightIndices);
            // Without a two-sided group touching a left table, no table has a receiving span, so
            // no candidate could pass the boundary check.
            if (rightRanges.Count == 0) return TableFragmentAbsorber.Absorb(groups);
            // Only left units inside a table cell are recovered, while any unmatched right
            // paragraph, table or not, may serve as a partner.
            var unmatchedLeft = left
                .Select((unit, index) => (Unit: unit, Index: index))
                .Where(item => !matchedLeft.Contains(item.Index) && item.Unit.TableCell is not null)
                .ToList();
            var unmatchedRight = right
                .Select((unit, index) => (Unit: unit, Index: index))
                .Where(item => !matchedRight.Contains(item.Index))
                .ToList();
            if (unmatchedLeft.Count == 0 || unmatchedRight.Count == 0)
                return TableFragmentAbsorber.Absorb(groups);

            var recovered = RecoverMatches(unmatchedLeft, unmatchedRight, rightRanges);
            if (recovered.Count == 0) return TableFragmentAbsorber.Absorb(groups);

            var observer = LaAlignmentDiagnostics.Observer;
            if (observer is not null)
            {
                foreach (var pair in recovered)
                {
                    // The right unit's cell is preferred and the left unit's is the fallback; when
                    // neither is in a table, the observer gets a placeholder key and row -1.
                    var cell = pair.Value.TableCell ?? pair.Key.TableCell;
                    observer.CrossingMatchRecovered(cell?.TableKey ?? "", cell?.RowIndex ?? -1);
                }
            }

            // Absorption runs after insertion, so recovered pairs are present when table fragments
            // are absorbed.
            return TableFragmentAbsorber.Absorb(InsertRecoveredMatches(groups, recovered));
        }

        /// <summary>
        /// Identity keys give two equal-valued units separate positions; Add throws if the same
        /// instance appears twice in one list.
        /// </summary>
        private static Dictionary<ParagraphUnit, int> BuildIndex(IReadOnlyList<ParagraphUnit> units)
        {
            var indices = new Dictionary<ParagraphUnit, int>(ReferenceEqualityComparer<ParagraphUnit>.Comparer);
            for (var index = 0; index < units.Count; index++) indices.Add(units[index], index);
            return indices;
        }

        private static IReadOnlyDictionary<string, TableRightRange> BuildRightRanges(
            IReadOnlyList<ParagraphGroup> groups,
            IReadOnlyDictionary<ParagraphUnit, int> leftIndices,
            IReadOnlyDictionary<ParagraphUnit, int> rightIndices)
        {
            var ranges = new Dictionary<string, TableRightRange>();
            foreach (var group in groups.Where(group => group.Left.Count > 0 && group.Right.Count > 0))
            {
                // When the right side holds any table cells, only those define the span; a right
                // side with no table cells uses all of its units.
                var rightUnits = group.Right.Any(unit => unit.TableCell is not null)
                    ? group.Right.Where(unit => unit.TableCell is not null).ToList()
                    : group.Right;
                if (rightUnits.Count == 0) continue;
                var minRight = rightUnits.Min(unit => rightIndices[unit]);
                var maxRight = rightUnits.Max(unit => rightIndices[unit]);
                // Left table units are split by table key, so a group spanning two left tables
                // widens both ranges with the same right span.
                foreach (var leftUnits in group.Left.Where(unit => unit.TableCell is not null)
                             .GroupBy(unit => unit.TableCell!.TableKey))
                {
                    var minLeft = leftUnits.Min(unit => leftIndices[unit]);
                    var maxLeft = leftUnits.Max(unit => leftIndices[unit]);
                    // Merging takes outer bounds, e.g. (4,5,10,11) merged with a group at left 7
                    // and right 14 gives (4,7,10,14).
                    if (ranges.TryGetValue(leftUnits.Key, out var current))
                        ranges[leftUnits.Key] = current.WithBounds(minLeft, maxLeft, minRight, maxRight);
                    else ranges.Add(leftUnits.Key, new TableRightRange(minLeft, maxLeft, minRight, maxRight));
                }
            }
            return ranges;
        }

        private static IReadOnlyDictionary<ParagraphUnit, ParagraphUnit> RecoverMatches(
            IReadOnlyList<(ParagraphUnit Unit, int Index)> unmatchedLeft,
            IReadOnlyList<(ParagraphUnit Unit, int Index)> unmatchedRight,
            IReadOnlyDictionary<string, TableRightRange> rightRanges)
        {
            // Edge.Left and Edge.Right index these compacted arrays, not the full lists; the
            // candidate keeps the original tuples so the boundary check can use the global right
            // index.
            var leftText = unmatchedLeft.Select(item => item.Unit.Text).ToArray();
            var rightText = unmatchedRight.Select(item => item.Unit.Text).ToArray();
            var edges = StringDiffMatching.GetBipartiteEdges(leftText, rightText);
            var candidates = edges
                .Where(edge => ParagraphSimilarity.IsRecoverableMatch(edge.Cost, leftText[edge.Left], rightText[edge.Right]))
                .Select(edge => new RecoveryCandidate(edge, unmatchedLeft[edge.Left], unmatchedRight[edge.Right]))
                .Where(candidate => IsOnSameTableBoundary(candidate.Left.Unit, candidate.Right.Index, rightRanges))
                .ToList();
            // The empty result keeps the identity comparer, matching the non-empty case.
            if (candidates.Count == 0) return new Dictionary<ParagraphUnit, ParagraphUnit>(ReferenceEqualityComparer<ParagraphUnit>.Comparer);

            var selected = SelectCandidates(candidates);
            var matches = new Dictionary<ParagraphUnit, ParagraphUnit>(ReferenceEqualityComparer<ParagraphUnit>.Comparer);
            // The assignment gives each left row at most one column, so no left unit is added
            // twice.
            foreach (var candidate in selected) matches.Add(candidate.Left.Unit, candidate.Right.Unit);
            return matches;
        }

        /// <summary>
        /// Chooses a one-to-one set of candidates with a Hungarian assignment.
        /// </summary>
        private static IReadOnlyList<RecoveryCandidate> SelectCandidates(IReadOnlyList<RecoveryCandidate> candidates)
        {
            // Of duplicate edges for one index pair, the one with the highest Cost is kept,
            // because the matrix below favours higher Cost.
            var cheapestByIndices = candidates
                .GroupBy(candidate => (candidate.Edge.Left, candidate.Edge.Right))
                .Select(group => group.OrderByDescending(candidate => candidate.Edge.Cost).First())
                .ToDictionary(candidate => (candidate.Edge.Left, candidate.Edge.Right));
            // Rows and columns compress the edge indices to dense positions, e.g. left indices
            // {2,7} become rows 0 and 1.
            var rows = cheapestByIndices.Keys.Select(key => key.Left).Distinct().OrderBy(index => index).ToList();
            var columns = cheapestByIndices.Keys.Select(key => key.Right).Distinct().OrderBy(index => index).ToList();
            // The matrix is padded to n×n, and recovery is skipped entirely when either side has
            // more than 512 distinct indices.
            var n = System.Math.Max(rows.Count, columns.Count);
            if (n == 0 || n > 512) return Array.Empty<RecoveryCandidate>();

            // Entries become bonus minus Cost, so minimising favours high Cost: costs 3 and 5 give
            // bonus 6, entries 3 and 1, and filler 6.
            var recoveryBonus = candidates.Max(candidate => candidate.Edge.Cost) + 1;
            var padded = new List<BipartiteEdge>();
            for (var row = 0; row < n; row++)
            for (var column = 0; column < n; column++)
            {
                // Padding cells and index pairs without a candidate get the full bonus, which no
                // real candidate with a positive Cost reaches.
                var cost = row < rows.Count && column < columns.Count &&
                    cheapestByIndices.TryGetValue((rows[row], columns[column]), out var candidate)
                    ? recoveryBonus - candidate.Edge.Cost
                    : recoveryBonus;
                padded.Add(new BipartiteEdge(row, column, cost));
            }

            // A null assignment means no perfect matching was found, and recovery then yields
            // nothing.
            var rowAssignment = Hungarian.MinimumWeightPerfectMatching(n, padded);
            if (rowAssignment is null) return Array.Empty<RecoveryCandidate>();

            var selected = new List<RecoveryCandidate>();
            // Only real rows are read; a row assigned to a padding column or to a filler cell has
            // no partner and is skipped.
            for (var row = 0; row < rows.Count; row++)
            {
                var column = rowAssignment[row];
                if (column >= columns.Count ||
                    !cheapestByIndices.TryGetValue((rows[row], columns[column]), out var candidate)) continue;
                selected.Add(candidate);
            }
            return selected;
        }

        private static bool IsOnSameTableBoundary(
            ParagraphUnit leftUnit,
            int rightIndex,
            IReadOnlyDictionary<string, TableRightRange> rightRanges)
        {
            var cell = leftUnit.TableCell;
            if (cell is null || !rightRanges.TryGetValue(cell.TableKey, out var range)) return false;
            // Rows inside the right-side table span remain eligible; matches
            // just outside the span are accepted within a margin that grows
            // with the size of the left-side table.
            var margin = System.Math.Max(8, (range.MaxLeft - range.MinLeft + 1) / 3);
            return rightIndex >= range.MinRight - margin && rightIndex <= range.MaxRight + margin;
        }

        private static IReadOnlyList<ParagraphGroup> InsertRecoveredMatches(
            IReadOnlyList<ParagraphGroup> groups,
            IReadOnlyDictionary<ParagraphUnit, ParagraphUnit> recovered)
        {
            var recoveredRight = new HashSet<ParagraphUnit>(recovered.Values, ReferenceEqualityComparer<ParagraphUnit>.Comparer);
            var result = new List<ParagraphGroup>();
            foreach (var group in groups)
            {
                // Left-only groups are split into one group per unit, keeping order, so a
                // recovered pair sits at its left unit's position and is flagged Recovered.
                if (group.Left.Count > 0 && group.Right.Count == 0)
                {
                    foreach (var leftUnit in group.Left)
                        AddGroup(result, new[] { leftUnit },
                            recovered.TryGetValue(leftUnit, out var recoveredPartner) ? new[] { recoveredPartner } : Array.Empty<ParagraphUnit>(),
                            recoveredPartner is not null);
                    continue;
                }

                if (group.Left.Count == 0 && group.Right.Count > 0)
                {
                    // A recovered right unit leaves its old right-only group; a group emptied this
                    // way is dropped by AddGroup.
                    var unmatchedRight = group.Right.Where(unit => !recoveredRight.Contains(unit)).ToList();
                    AddGroup(result, Array.Empty<ParagraphUnit>(), unmatchedRight);
                    continue;
                }

                // Two-sided groups pass through unchanged, while a group empty on both sides is
                // dropped here.
                AddGroup(result, group.Left, group.Right);
            }
            return result;
        }

        /// <summary>
        /// Appends a new group unless both sides are empty.
        /// </summary>
        private static void AddGroup(
            List<ParagraphGroup> result,
            IReadOnlyList<ParagraphUnit> left,
            IReadOnlyList<ParagraphUnit> right,
            bool recovered = false)
        {
            if (left.Count == 0 && right.Count == 0) return;
            result.Add(new ParagraphGroup(left, right) { Recovered = recovered });
        }

        /// <summary>
        /// Identifies objects by instance identity, not structural equality.
        /// </summary>
        /// <remarks>
        /// Paragraph units can be structurally identical while representing
        /// distinct document locations. Recovery bookkeeping must therefore use
        /// object references rather than record equality.
        /// </remarks>
        private sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
            where T : class
        {
            public static readonly ReferenceEqualityComparer<T> Comparer = new();
            public bool Equals(T? x, T? y) => ReferenceEquals(x, y);
            /// <summary>
            /// RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, keeping hashing
            /// consistent with ReferenceEquals.
            /// </summary>
            public int GetHashCode(T obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// Stores the receiving range of one foreign left-side table.
        /// </summary>
        private sealed record TableRightRange(int MinLeft, int MaxLeft, int MinRight, int MaxRight)
        {
            /// <summary>
            /// Expands the range to cover another accepted match.
            /// </summary>
            public TableRightRange WithBounds(int minLeft, int maxLeft, int minRight, int maxRight)
                => new(
                    System.Math.Min(MinLeft, minLeft),
                    System.Math.Max(MaxLeft, maxLeft),
                    System.Math.Min(MinRight, minRight),
                    System.Math.Max(MaxRight, maxRight));
        }

        /// <summary>
        /// Pairs a scored assignment edge with the original unit indices.
        /// </summary>
        private sealed record RecoveryCandidate(
            BipartiteEdge Edge,
            (ParagraphUnit Unit, int Index) Left,
            (ParagraphUnit Unit, int Index) Right);
    }
}
