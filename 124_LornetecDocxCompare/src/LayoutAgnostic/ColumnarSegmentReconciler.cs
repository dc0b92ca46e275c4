/*
 * Re-pairs the paragraphs of short multi-column stretches of the structure side when the incoming
 * paragraph groups pair them poorly, and returns the groups unchanged otherwise. Reconcile splits
 * the structure body into runs of consecutive multi-column paragraphs, and Plan handles each small
 * enough run independently against the same base groups. Plan widens a window of groups around the
 * run and fills in the run's columns. It then builds two candidate regroupings, one from Locals
 * and Anchored and one from Locals and Block, and keeps the cheaper one only if it strands fewer
 * paragraphs than the window did. Resplice then writes the accepted windows back into the group
 * list.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Replaces a garbled alignment of a multi-column flowed run with an order-preserving forward
    /// pairing over left-to-right columns.
    /// <para>
    /// A side whose similarity alignment is garbled across the column boundary strands its
    /// cells in misleading groups. This pass reconciles those groups against the side's
    /// multi-column body and keeps the replacement only when it leaves fewer paragraphs unpaired.
    /// </para>
    /// </summary>
    internal static class ColumnarSegmentReconciler {
        /// <summary>
        /// Reconciles <paramref name="baseGroups" /> against the body segments of the structure
        /// side.
        /// </summary>
        public static IReadOnlyList<ParagraphGroup> Reconcile(
            IReadOnlyList<ParagraphUnit> structureBody,
            IReadOnlyList<ParagraphUnit> content,
            IReadOnlyList<ParagraphGroup> baseGroups
        ) {
            // No multi-column run means there is nothing to reconcile, so the input list itself is
            // returned.
            IReadOnlyList<IReadOnlyList<ParagraphUnit>> segments =
                BodySegments(structureBody);

            if (segments.Count == 0) {
                return baseGroups;
            }

            // Paragraphs are keyed by reference, so two paragraphs with equal text keep separate
            // positions. Every side paragraph that later reaches Locals, Anchored or Block is
            // looked up here directly, so it must belong to structureBody.
            Dictionary<ParagraphUnit, int> bodyPosition =
                new Dictionary<ParagraphUnit, int>(ReferenceEqualityComparer.Instance);

            for (int index = 0; index < structureBody.Count; index++) {
                bodyPosition[structureBody[index]] = index;
            }

            List<Replacement> replacements = new List<Replacement>();

            // Each run is planned against the original base groups, not against earlier
            // replacements, so two plans can claim overlapping windows. Resplice settles those
            // overlaps.
            foreach (IReadOnlyList<ParagraphUnit> segment in segments) {
                if (!QualifiesAsRun(segment)) {
                    continue;
                }

                Replacement? replacement =
                    Plan(segment, baseGroups, bodyPosition);

                if (replacement != null) {
                    replacements.Add(replacement.Value);

                    // Notifies the diagnostics observer, when one is set, with the run's paragraph
                    // count.
                    LaAlignmentDiagnostics.Observer?
                        .ColumnarSegmentReplaced(groupCount: segment.Count);
                }
            }

            if (replacements.Count == 0) {
                return baseGroups;
            }

            // Only reached with at least one replacement. Fewer-unpaired is already checked per
            // window inside Plan.
            return Resplice(baseGroups, replacements);
        }

        /// <summary>
        /// Maximal runs of consecutive multi-column body paragraphs outside table cells.
        /// </summary>
        private static IReadOnlyList<IReadOnlyList<ParagraphUnit>> BodySegments(
            IReadOnlyList<ParagraphUnit> structureBody
        ) {
            // Walks the body once and cuts it wherever the multi-column flow breaks.
            List<IReadOnlyList<ParagraphUnit>> segments =
                new List<IReadOnlyList<ParagraphUnit>>();

            List<ParagraphUnit> current = new List<ParagraphUnit>();
            int lastColumn = -1;

            foreach (ParagraphUnit unit in structureBody) {
                // A null paragraph, a single-column paragraph or a table cell ends the current run
                // and is never part of any run.
                if (unit == null
                    || !unit.SectionIsMultiColumn
                    || unit.TableCell != null) {
                    Flush();

                    continue;
                }

                // A drop in column index starts a new run, while an equal or higher index
                // continues it. For example, column indices 0, 0, 1, 1, 0 give the runs [0, 0, 1,
                // 1] and [0].
                if (current.Count > 0 && unit.ColumnIndex < lastColumn) {
                    Flush();
                }

                current.Add(unit);
                lastColumn = unit.ColumnIndex;
            }

            Flush();

            return segments;

            // Flush hands over the current list and starts a fresh one, so a run already stored is
            // never appended to again. Resetting lastColumn lets the next run start at any column.
            void Flush() {
                if (current.Count > 0) {
                    segments.Add(current);
                }

                current = new List<ParagraphUnit>();
                lastColumn = -1;
            }
        }

        /// <summary>
        /// Two or more populated columns and few cells.
        /// </summary>
        private static bool QualifiesAsRun(IReadOnlyList<ParagraphUnit> segment) {
            // A run needs at least two distinct columns, at most 12 paragraphs and at most 400
            // characters of text in total. For example, three paragraphs all in column 0 are
            // rejected whatever their length.
            return segment.Select(b => b.ColumnIndex).Distinct().Count() >= 2
                && segment.Count <= 12
                && segment.Sum(b => b.Text.Length) <= 400;
        }

        /// <summary>
        /// The replacement for a qualifying run, or <c>null</c> when nothing should change.
        /// </summary>
        private static Replacement? Plan(
            IReadOnlyList<ParagraphUnit> segment,
            IReadOnlyList<ParagraphGroup> baseGroups,
            IReadOnlyDictionary<ParagraphUnit, int> bodyPosition
        ) {
            HashSet<ParagraphUnit> segmentSet =
                new HashSet<ParagraphUnit>(segment, ReferenceEqualityComparer.Instance);

            // These are the groups whose side paragraphs include a run paragraph. The window
            // covers everything from the first to the last of them, including any groups in
            // between.
            List<int> segmentIndices =
                Enumerable.Range(0, baseGroups.Count)
                    .Where(index => baseGroups[index].Left.Any(segmentSet.Contains))
                    .ToList();

            if (segmentIndices.Count == 0) {
                return null;
            }

            int first = segmentIndices[0];
            int last = segmentIndices[segmentIndices.Count - 1];

            // Widens the window over adjacent body-only groups whose text resembles the run, so
            // that body paragraphs stranded next to it can be re-paired.
            first = ExtendWindow(baseGroups, first, -1, segment);
            last = ExtendWindow(baseGroups, last, 1, segment);

            // Collects the body paragraphs of every group in the window, in group order. Locals
            // later removes the ones it pairs from this list.
            List<ParagraphUnit> bodyAll =
                baseGroups
                    .Skip(first)
                    .Take(last - first + 1)
                    .SelectMany(group => group.Right)
                    .ToList();

            // Built before carriers are added, so body paragraphs are routed only by the run's own
            // columns.
            IReadOnlyDictionary<ParagraphUnit, int> matchColumn =
                MatchColumns(segment, bodyAll);

            Dictionary<int, List<ParagraphUnit>> liveColumns =
                segment
                    .GroupBy(unit => unit.ColumnIndex)
                    .ToDictionary(g => g.Key, g => g.ToList());

            // ColumnCarriers adds carrier paragraphs to liveColumns and segmentSet in place, so
            // both calls see and extend the same collections.
            first = ColumnCarriers(
                baseGroups,
                first,
                -1,
                bodyAll,
                matchColumn,
                liveColumns,
                segmentSet);

            last = ColumnCarriers(
                baseGroups,
                last,
                1,
                bodyAll,
                matchColumn,
                liveColumns,
                segmentSet);

            List<ParagraphGroup> currentMisleading =
                baseGroups.Skip(first).Take(last - first + 1).ToList();

            // If the window holds a side paragraph that is neither in the run nor an absorbed
            // carrier, replacing the window would drop it, so the run is left alone.
            if (currentMisleading.Any(
                    group => group.Left.Any(unit => !segmentSet.Contains(unit)))) {
                return null;
            }

            // Locals removes paired cells from liveColumns and paired paragraphs from bodyAll.
            // Both candidates below therefore work only on what is left unpaired.
            IReadOnlyList<ParagraphGroup> local =
                Locals(liveColumns, bodyAll, bodyPosition);

            List<ParagraphUnit> allSideBody =
                liveColumns.Values.SelectMany(cells => cells).ToList();

            // Side columns are re-matched against the remaining body only, because paired
            // paragraphs are already gone from both collections.
            IReadOnlyList<ParagraphGroup> anchored =
                Anchored(
                    liveColumns,
                    MatchColumns(allSideBody, bodyAll),
                    bodyAll,
                    bodyPosition,
                    local);

            IReadOnlyList<ParagraphGroup> block =
                Block(currentMisleading, local, bodyPosition);

            // On equal cost the block candidate wins.
            IReadOnlyList<ParagraphGroup> chosen =
                TotalCost(block) <= TotalCost(anchored) ? block : anchored;

            // The replacement must strand strictly fewer paragraphs than the window it replaces. A
            // tie keeps the original groups.
            if (TotalCost(chosen) >= TotalCost(currentMisleading)) {
                return null;
            }

            return new Replacement(first, last, chosen);
        }

        /// <summary>
        /// Each body paragraph's best matching side column.
        /// </summary>
        private static IReadOnlyDictionary<ParagraphUnit, int> MatchColumns(
            IReadOnlyList<ParagraphUnit> side,
            IReadOnlyList<ParagraphUnit> body
        ) {
            // A body paragraph with no useful match against any side paragraph gets no entry in
            // the mapping.
            Dictionary<ParagraphUnit, int> mapping =
                new Dictionary<ParagraphUnit, int>(ReferenceEqualityComparer.Instance);

            foreach (ParagraphUnit target in body) {
                int best = 0;

                foreach (ParagraphUnit unit in side) {
                    int matching =
                        ParagraphSimilarity.MatchingChars(target.Text, unit.Text);

                    // The strict comparison keeps the earliest side paragraph on ties. For
                    // example, if a column 0 paragraph matches 10 characters and a column 1
                    // paragraph matches 14, the body paragraph maps to column 1.
                    if (matching > best
                        && ParagraphSimilarity.IsUsefulMatch(
                            matching,
                            target.Text.Length,
                            unit.Text.Length)) {
                        best = matching;
                        mapping[target] = unit.ColumnIndex;
                    }
                }
            }

            return mapping;
        }

        /// <summary>
        /// Extends the window over neighbouring body-only groups holding a paragraph that usefully
        /// matches the segment.
        /// </summary>
        private static int ExtendWindow(
            IReadOnlyList<ParagraphGroup> groups,
            int windowGroupIndex,
            int direction,
            IReadOnlyList<ParagraphUnit> content
        ) {
            // Returns the farthest index reached, or the starting index when the first neighbour
            // does not qualify.
            int boundary = windowGroupIndex;
            int neighbour = windowGroupIndex + direction;

            while (neighbour >= 0 && neighbour < groups.Count) {
                ParagraphGroup group = groups[neighbour];

                // Only groups with no side paragraphs and at least one body paragraph can be
                // absorbed. The walk stops at the first group that fails this or at the end of the
                // list.
                if (group == null
                    || group.Left == null
                    || group.Left.Count != 0
                    || group.Right == null
                    || group.Right.Count == 0) {
                    break;
                }

                // One body paragraph that usefully resembles any run paragraph is enough to absorb
                // the whole group.
                if (!group.Right.Any(impression => content.Any(unit =>
                        ParagraphSimilarity.IsUsefulMatch(
                            ParagraphSimilarity.MatchingChars(impression.Text, unit.Text),
                            impression.Text.Length,
                            unit.Text.Length)))) {
                    break;
                }

                boundary = neighbour;
                neighbour += direction;
            }

            return boundary;
        }

        /// <summary>
        /// Extends over neighbouring side-only groups of single-column paragraphs that each match
        /// a body column, folding them into that column's cells.
        /// </summary>
        private static int ColumnCarriers(
            IReadOnlyList<ParagraphGroup> groups,
            int boundary,
            int direction,
            IReadOnlyList<ParagraphUnit> bodyAll,
            IReadOnlyDictionary<ParagraphUnit, int> matchColumn,
            Dictionary<int, List<ParagraphUnit>> liveColumns,
            HashSet<ParagraphUnit> segmentSet
        ) {
            int neighbour = boundary + direction;

            // The cap is checked before each group, so absorbing a multi-paragraph group can push
            // segmentSet past 12.
            while (neighbour >= 0
                   && neighbour < groups.Count
                   && segmentSet.Count < 12) {
                ParagraphGroup group = groups[neighbour];

                // Only groups with side paragraphs and no body paragraphs can be carriers.
                if (group == null
                    || group.Right == null
                    || group.Right.Count != 0
                    || group.Left == null
                    || group.Left.Count == 0) {
                    break;
                }

                if (!group.Left.All(unit => unit != null
                                            && !unit.SectionIsMultiColumn
                                            && unit.TableCell == null)) {
                    break;
                }

                // A group is absorbed whole or not at all. A single paragraph without a column
                // stops the walk.
                if (!group.Left.All(unit => CarrierColumn(unit, bodyAll, matchColumn)
                                            != null)) {
                    break;
                }

                foreach (ParagraphUnit carrier in group.Left) {
                    // This is non-null here because the All check above has just succeeded for
                    // every paragraph in the group.
                    int column =
                        CarrierColumn(carrier, bodyAll, matchColumn)!.Value;

                    // A carrier can open a column the run never had, if its matched body paragraph
                    // was routed there.
                    if (!liveColumns.TryGetValue(column, out List<ParagraphUnit>? cells)) {
                        cells = liveColumns[column] = new List<ParagraphUnit>();
                    }

                    cells.Add(carrier);
                    segmentSet.Add(carrier);
                }

                boundary = neighbour;
                neighbour += direction;
            }

            return boundary;
        }

        /// <summary>
        /// The body column a trailing carrier matches, or <c>null</c>.
        /// </summary>
        private static int? CarrierColumn(
            ParagraphUnit carrier,
            IReadOnlyList<ParagraphUnit> bodyAll,
            IReadOnlyDictionary<ParagraphUnit, int> matchColumn
        ) {
            // Only body paragraphs that MatchColumns assigned a column can decide the result. A
            // stronger match against an unassigned body paragraph is skipped and does not raise
            // best. For example, a 20-character match on an unassigned paragraph and a
            // 12-character match on a column 1 paragraph give column 1.
            int best = 0;
            int? column = null;

            foreach (ParagraphUnit target in bodyAll) {
                int matching =
                    ParagraphSimilarity.MatchingChars(carrier.Text, target.Text);

                if (matching > best
                    && ParagraphSimilarity.IsUsefulMatch(
                        matching,
                        carrier.Text.Length,
                        target.Text.Length)
                    && matchColumn.TryGetValue(target, out int targetColumn)) {
                    best = matching;
                    column = targetColumn;
                }
            }

            return column;
        }

        /// <summary>
        /// Pairs each body paragraph with a leading run of the live columns' first unclaimed
        /// cells, then removes the paired cells and body paragraphs from their collections.
        /// </summary>
        private static IReadOnlyList<ParagraphGroup> Locals(
            Dictionary<int, List<ParagraphUnit>> liveColumns,
            List<ParagraphUnit> bodyAll,
            IReadOnlyDictionary<ParagraphUnit, int> bodyPosition
        ) {
            HashSet<ParagraphUnit> claimed =
                new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);

            HashSet<ParagraphUnit> pairedBody =
                new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);

            List<ParagraphGroup> groups = new List<ParagraphGroup>();

            // Body paragraphs are visited in window order, and each one can claim only the current
            // front cells of the columns.
            foreach (ParagraphUnit body in bodyAll) {
                // For each column in ascending order, this takes its unclaimed cell with the
                // lowest body position. Exhausted columns give null and drop out. A front cell
                // with empty text also drops out, and since it is never claimed, its column is
                // left out of every later heads list.
                List<ParagraphUnit> heads =
                    liveColumns.Keys
                        .OrderBy(column => column)
                        .Select(column => liveColumns[column]
                            .Where(unit => !claimed.Contains(unit))
                            .OrderBy(unit => bodyPosition[unit])
                            .FirstOrDefault())
                        .Where(unit => !string.IsNullOrEmpty(unit?.Text))
                        .Select(unit => unit!)
                        .ToList();

                IReadOnlyList<ParagraphUnit>? run =
                    RowFusion.LeadingRun(heads, body.Text, 2);

                // A null run leaves this body paragraph unpaired, and it stays in bodyAll for the
                // anchored and block candidates.
                if (run != null) {
                    groups.Add(new ParagraphGroup(run, new[] { body }));

                    foreach (ParagraphUnit cell in run) {
                        claimed.Add(cell);
                    }

                    pairedBody.Add(body);
                }
            }

            // These removals change the caller's dictionary and list, which Plan relies on for the
            // leftover cells and body paragraphs.
            foreach (int column in liveColumns.Keys.ToList()) {
                liveColumns[column] =
                    liveColumns[column].Where(unit => !claimed.Contains(unit)).ToList();
            }

            bodyAll.RemoveAll(unit => pairedBody.Contains(unit));

            return groups;
        }

        /// <summary>
        /// The anchored alternative: the local groups plus each populated live column aligned
        /// against the body paragraphs routed to it.
        /// </summary>
        private static IReadOnlyList<ParagraphGroup> Anchored(
            IReadOnlyDictionary<int, List<ParagraphUnit>> liveColumns,
            IReadOnlyDictionary<ParagraphUnit, int> sideMatchColumn,
            IReadOnlyList<ParagraphUnit> bodyAll,
            IReadOnlyDictionary<ParagraphUnit, int> bodyPosition,
            IReadOnlyList<ParagraphGroup> local
        ) {
            // Each entry's position is the lowest body position of its side cells, and the
            // sequence keeps the insertion order among entries with equal positions.
            List<(int Position, int Sequence, ParagraphGroup Group)> entries =
                new List<(int, int, ParagraphGroup)>();

            int sequence = 0;

            foreach (ParagraphGroup group in local) {
                entries.Add((
                    group.Left.Min(unit => bodyPosition[unit]),
                    sequence++,
                    group));
            }

            // Columns emptied by Locals are skipped, so every column kept here has at least one
            // cell.
            List<int> columns =
                liveColumns.Where(entry => entry.Value.Count > 0)
                    .Select(entry => entry.Key)
                    .OrderBy(key => key)
                    .ToList();

            if (columns.Count > 0) {
                Dictionary<int, List<ParagraphUnit>> target =
                    columns.ToDictionary(
                        key => key,
                        _ => new List<ParagraphUnit>());

                // Routing walks the body in order. A paragraph matched to a kept column switches
                // the active column, and any other paragraph follows the last active one, starting
                // from the lowest column. For example, if p1 matches column 1, p2 matches nothing
                // and p3 matches column 0, then p1 and p2 go to column 1 and p3 goes to column 0.
                int active = columns[0];

                foreach (ParagraphUnit unit in bodyAll) {
                    if (sideMatchColumn.TryGetValue(unit, out int column)
                        && target.ContainsKey(column)) {
                        active = column;
                    }

                    target[active].Add(unit);
                }

                foreach (int key in columns) {
                    List<ParagraphUnit> cells =
                        liveColumns[key]
                            .OrderBy(cell => bodyPosition[cell])
                            .ToList();

                    // cells[0] exists because only non-empty columns were kept.
                    int activePosition = bodyPosition[cells[0]];

                    foreach (ParagraphGroup block in
                             ParagraphGroupAligner.BuildBaseGroups(cells, target[key])) {
                        // A block with no side cells has no position of its own. It takes the
                        // position of the previous block in the same column, or of the column's
                        // first cell, so it stays next to its neighbours.
                        int position =
                            block.Left.Count > 0
                                ? block.Left.Min(cell => bodyPosition[cell])
                                : activePosition;

                        activePosition = position;

                        entries.Add((position, sequence++, block));
                    }
                }
            } else if (bodyAll.Count > 0) {
                // With no side cells left, the remaining body becomes one body-only group. It is
                // placed at the largest existing position and, through its higher sequence, after
                // the entries already there.
                int position =
                    entries.Count > 0
                        ? entries.Max(entry => entry.Position)
                        : 0;

                entries.Add((
                    position,
                    sequence++,
                    new ParagraphGroup(Array.Empty<ParagraphUnit>(), bodyAll.ToList())));
            }

            return entries
                .OrderBy(entry => entry.Position)
                .ThenBy(entry => entry.Sequence)
                .Select(entry => entry.Group)
                .ToList();
        }

        /// <summary>
        /// Builds the block candidate: the window's own groups with every paragraph claimed by
        /// Locals removed, merged with the Locals groups in body-position order. With no Locals
        /// groups it returns the window unchanged, which cannot beat the window's own cost in Plan.
        /// </summary>
        private static IReadOnlyList<ParagraphGroup> Block(
            IReadOnlyList<ParagraphGroup> currentMisleading,
            IReadOnlyList<ParagraphGroup> blockLocal,
            IReadOnlyDictionary<ParagraphUnit, int> bodyPosition
        ) {
            if (blockLocal.Count == 0) {
                return currentMisleading;
            }

            // This set holds the paragraphs of both sides, so it strips side cells and body
            // paragraphs from the window groups alike.
            HashSet<ParagraphUnit> localBody =
                new HashSet<ParagraphUnit>(
                    blockLocal.SelectMany(group => group.Left.Concat(group.Right)),
                    ReferenceEqualityComparer.Instance);

            List<(int Position, int Sequence, ParagraphGroup Group)> entries =
                new List<(int, int, ParagraphGroup)>();

            int sequence = 0;

            int carry = 0;

            foreach (ParagraphGroup group in currentMisleading) {
                List<ParagraphUnit> leads =
                    group.Left.Where(unit => !localBody.Contains(unit)).ToList();

                List<ParagraphUnit> tail =
                    group.Right.Where(unit => !localBody.Contains(unit)).ToList();

                // A group whose paragraphs were all claimed by Locals disappears completely.
                if (leads.Count == 0 && tail.Count == 0) {
                    continue;
                }

                // A group left with only body paragraphs inherits the position of the previous
                // kept group, or 0 when it comes first.
                int position = leads.Count > 0
                    ? leads.Min(unit => bodyPosition[unit])
                    : carry;

                carry = position;

                entries.Add((
                    position,
                    sequence++,
                    new ParagraphGroup(leads, tail)));
            }

            // The Locals groups are added after the window groups, so at an equal position a
            // leftover window group sorts before a Locals group.
            foreach (ParagraphGroup group in blockLocal) {
                entries.Add((
                    group.Left.Min(unit => bodyPosition[unit]),
                    sequence++,
                    group));
            }

            return entries
                .OrderBy(entry => entry.Position)
                .ThenBy(entry => entry.Sequence)
                .Select(entry => entry.Group)
                .ToList();
        }

        /// <summary>
        /// The number of paragraphs left unpaired across the groups.
        /// </summary>
        private static int TotalCost(IEnumerable<ParagraphGroup> groups) {
            // A group with paragraphs on both sides costs nothing, whatever its sizes, and a
            // one-sided group costs its paragraph count. For example, groups shaped (2 side, 0
            // body), (0, 3) and (1, 1) cost 2 + 3 + 0 = 5.
            return groups.Sum(group =>
                group.Right.Count == 0
                    ? group.Left.Count
                    : group.Left.Count == 0
                        ? group.Right.Count
                        : 0);
        }

        /// <summary>
        /// Splices the replacements in ascending order of first, skipping any that overlap an
        /// earlier one.
        /// </summary>
        private static IReadOnlyList<ParagraphGroup> Resplice(
            IReadOnlyList<ParagraphGroup> baseGroups,
            IReadOnlyList<Replacement> replacements
        ) {
            // OrderBy is stable, so replacements with the same First keep the order in which
            // Reconcile produced them.
            List<Replacement> ordered =
                replacements.OrderBy(r => r.First).ToList();

            List<ParagraphGroup> result = new List<ParagraphGroup>();
            int cursor = 0;
            int previousLast = -1;

            foreach (Replacement replacement in ordered) {
                // Any replacement that starts inside an already spliced window is dropped. For
                // example, with windows [2..4], [3..6] and [7..8], the window [3..6] is skipped.
                if (replacement.First <= previousLast) {
                    continue;
                }

                // Copies the untouched base groups that lie between the previous window and this
                // one.
                while (cursor < replacement.First) {
                    result.Add(baseGroups[cursor++]);
                }

                result.AddRange(replacement.Groups);

                // Jumps past the replaced window, whose bounds are inclusive at both ends.
                cursor = replacement.Last + 1;
                previousLast = replacement.Last;
            }

            // Copies whatever base groups follow the last spliced window.
            while (cursor < baseGroups.Count) {
                result.Add(baseGroups[cursor++]);
            }

            return result;
        }

        /// <summary>
        /// A replacement for <c>BaseGroups[First..Last]</c>.
        /// </summary>
        private readonly record struct Replacement(
            int First,
            int Last,
            IReadOnlyList<ParagraphGroup> Groups
        );
    }
}
