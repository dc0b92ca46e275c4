/*
 * Copies each paragraph group into mutable lists, runs the insert pass and then the delete pass
 * over that shared list, and rebuilds immutable groups from what remains. Each pass walks the
 * one-sided groups and asks a finder for the best two-sided group that can take each table
 * fragment. The fragment is then moved there, the receiving side is re-sorted by row and cell, and
 * the move is reported to the diagnostics observer if one is set. All text comparisons drop
 * whitespace from both strings before matching characters are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
    /// <summary>
    /// Pre-matching pass that reattaches table paragraph fragments stranded in one-sided groups.
    ///
    /// An inserted table paragraph left in a pure-insert group is moved into a group that pairs a
    /// single deleted table paragraph (at most two rows away) with inserted text. This happens only
    /// when appending the fragment improves the character match with the deleted paragraph.
    ///
    /// A deleted table paragraph left in a pure-delete group is moved into a group that pairs
    /// deleted paragraphs of the same table row with a single inserted paragraph. The condition is
    /// the mirror of the insert case.
    ///
    /// Groups that end up empty are dropped.
    /// </summary>
    internal static class TableFragmentAbsorber
    {
        public static IReadOnlyList<ParagraphGroup> Absorb(IReadOnlyList<ParagraphGroup> groups)
        {
            // The copies let the passes add, remove and sort units without touching the input
            // lists, and the Recovered flag is carried across unchanged.
            var working = groups.Select(group => new ParagraphUnitGroup(group.Left, group.Right, group.Recovered)).ToList();
            AbsorbTableInsertFragments(working);
            AbsorbTableDeleteFragments(working);
            // A group drops out when every unit on both sides has been moved away, and so does any
            // group that arrived empty on both sides.
            return working
                .Where(group => group.Left.Count > 0 || group.Right.Count > 0)
                .Select(group => new ParagraphGroup(group.Left, group.Right){ Recovered = group.Recovered })
                .ToList();
        }

        /// <summary>
        /// ToList copies each incoming sequence into its own list, so a later Add, Remove or Sort
        /// on one group cannot affect another group or the caller's data.
        /// </summary>
        private sealed class ParagraphUnitGroup(IEnumerable<ParagraphUnit> left, IEnumerable<ParagraphUnit> right, bool recovered)
        {
            public List<ParagraphUnit> Left{ get; } = left.ToList();
            public List<ParagraphUnit> Right{ get; } = right.ToList();
            public bool Recovered{ get; } = recovered;
        }

        private static void AbsorbTableInsertFragments(IReadOnlyList<ParagraphUnitGroup> groups)
        {
            foreach (ParagraphUnitGroup group in groups.Where(group => group.Left.Count == 0 && group.Right.Count > 0))
            {
                // A group the projector recognises as a whole inserted table row keeps all of its
                // paragraphs.
                if (InsertedTableProjector.IsTableRowInsert(group.Right))
                {
                    continue;
                }

                // The loop runs over a snapshot because Remove changes group.Right inside the
                // loop, and changing a live List during enumeration throws.
                foreach (ParagraphUnit fragment in group.Right.ToList())
                {
                    ParagraphUnitGroup? target = FindAbsorbTarget(groups, fragment);
                    if (target is null)
                    {
                        continue;
                    }
                    target.Right.Add(fragment);
                    // After the sort the target's inserted text is in row order, then cell order.
                    // Units without a table cell compare as equal to any unit.
                    target.Right.Sort(CompareRows);
                    group.Right.Remove(fragment);
                    // TableCell is non-null here because the finder returns null for fragments
                    // without a cell.
                    LaAlignmentDiagnostics.Observer?.FragmentAbsorbed(fragment.TableCell.TableKey, true);
                }
            }
        }

        private static ParagraphUnitGroup? FindAbsorbTarget(IReadOnlyList<ParagraphUnitGroup> groups, ParagraphUnit fragment)
        {
            if (fragment.TableCell is null)
            {
                return null;
            }

            // Candidates have exactly one deleted table paragraph within two rows of the fragment
            // and must pass the trailing-fragment test. The highest match count after appending
            // wins, and ties go to the earliest group because OrderByDescending is stable. The
            // fragment's own group has no left side, so it never qualifies.
            return groups
                .Where(group => group.Left.Count == 1 && group.Right.Count > 0 && group.Left[0].TableCell is not null)
                .Where(group => IsNearbyTableRow(group.Left[0], fragment))
                .Where(group => IsInsertedTrailingFragment(group.Left[0].Text, BuildText(group.Right), fragment.Text))
                .OrderByDescending(group => CountMatchingChars(group.Left[0].Text, BuildText(group.Right.Append(fragment))))
                .FirstOrDefault();
        }

        private static void AbsorbTableDeleteFragments(IReadOnlyList<ParagraphUnitGroup> groups)
        {
            foreach (ParagraphUnitGroup group in groups.Where(group => group.Left.Count > 0 && group.Right.Count == 0))
            {
                foreach (ParagraphUnit fragment in group.Left.ToList())
                {
                    ParagraphUnitGroup? target = FindDeleteAbsorbTarget(groups, fragment);
                    if (target is null)
                    {
                        continue;
                    }
                    target.Left.Add(fragment);
                    target.Left.Sort(CompareRows);
                    group.Left.Remove(fragment);
                    LaAlignmentDiagnostics.Observer?.FragmentAbsorbed(fragment.TableCell?.TableKey ?? "", false);
                }
            }
        }

        private static ParagraphUnitGroup? FindDeleteAbsorbTarget(IReadOnlyList<ParagraphUnitGroup> groups, ParagraphUnit fragment)
        {
            if (fragment.TableCell is null)
            {
                return null;
            }

            // Every deleted unit must share the fragment's table key and row index. Groups that
            // already hold two or more inserted paragraphs are never targets.
            return groups
                .Where(group => group.Left.Count > 0 && group.Right.Count == 1)
                .Where(group => group.Left.All(unit => InSameTableRow(unit, fragment)))
                .Where(group => IsDeletedTrailingFragment(BuildText(group.Left), group.Right[0].Text, fragment.Text))
                .OrderByDescending(group => CountMatchingChars(BuildText(group.Left.Append(fragment)), group.Right[0].Text))
                .FirstOrDefault();
        }

        /// <summary>
        /// Whitespace is ignored in the containment check, so the fragment "42 units" counts as
        /// present in the deleted text "Total 42units". The match count must then strictly rise
        /// when the fragment is appended, and the combined count must be at least the fragment's
        /// count on its own.
        /// </summary>
        private static bool IsInsertedTrailingFragment(string deleted, string inserted, string fragment)
        {
            if (!ContainsCompacted(deleted, fragment))
            {
                return false;
            }
            int before = CountMatchingChars(deleted, inserted);
            int after = CountMatchingChars(deleted, inserted + fragment);
            return after > before && after >= CountMatchingChars(deleted, fragment);
        }

        /// <summary>
        /// Mirror of the insert test. The fragment must occur in the inserted text, and it is
        /// appended to the deleted side.
        /// </summary>
        private static bool IsDeletedTrailingFragment(string deleted, string inserted, string fragment)
        {
            if (!ContainsCompacted(inserted, fragment))
            {
                return false;
            }
            int before = CountMatchingChars(deleted, inserted);
            int after = CountMatchingChars(deleted + fragment, inserted);
            return after > before && after >= CountMatchingChars(fragment, inserted);
        }

        private static bool IsNearbyTableRow(ParagraphUnit first, ParagraphUnit second)
        {
            // Rows 3 and 5 pass and rows 3 and 6 fail. Unlike InSameTableRow, the table key is not
            // compared here.
            return first.TableCell is { } a && second.TableCell is { } b && System.Math.Abs(a.RowIndex - b.RowIndex) <= 2;
        }

        private static int CompareRows(ParagraphUnit first, ParagraphUnit second)
        {
            if (first.TableCell is not { } a || second.TableCell is not { } b)
            {
                return 0;
            }
            int byRow = a.RowIndex.CompareTo(b.RowIndex);
            // Units in the same row are ordered by cell index.
            return byRow == 0 ? a.CellIndex.CompareTo(b.CellIndex) : byRow;
        }

        private static bool InSameTableRow(ParagraphUnit first, ParagraphUnit second)
        {
            return first.TableCell is { } a && second.TableCell is { } b && a.TableKey == b.TableKey && a.RowIndex == b.RowIndex;
        }

        private static bool ContainsCompacted(string text, string part)
        {
            return CompactText(text).Contains(CompactText(part));
        }

        private static int CountMatchingChars(string left, string right)
        {
            return ParagraphSimilarity.MatchingChars(CompactText(left), CompactText(right));
        }

        private static string CompactText(string text)
        {
            // char.IsWhiteSpace also removes tabs, line breaks and non-breaking spaces.
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        private static string BuildText(IEnumerable<ParagraphUnit> units)
        {
            // The units are joined with no separator, which is harmless because every caller
            // compacts the result or checks containment on compacted text.
            return string.Join(string.Empty, units.Select(unit => unit.Text));
        }
    }
}
