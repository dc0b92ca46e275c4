using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment
{
    internal static class TableAligner
    {
        public static TaTableAlignment AlignTables(XElement leftBody, XElement rightBody)
        {
            var rowAlignment = AlignContentByRows(leftBody, rightBody);

            // The left side may need to be subdivided
            // so that rows match the equivalent rows on the right side exactly.
            var boundaries = TableSplitBoundaryFinder.Find(rowAlignment.LeftTables);

            // A left table may be split into multiple for the rows to align to the right side exactly,
            // so the id alignment refers to the final ids of the left tables.
            var (plan, idAlignment) = LeftTableSplitPlanner.PlanSplits(rowAlignment, boundaries);
            // Splitting mutates the left tables in place, so it must run before the bodies are
            // re-read below; otherwise the grouper would see the unsplit tables and their old ids.
            LeftTableSplitter.ApplySplit(plan, rowAlignment.LeftTables);

            // Checked before grouping, since a left id matched twice here would be grouped against
            // two right tables.
            ValidateTableIdUsage(idAlignment);

            // Re-read after the split and without the sdt filter, so every body table, including
            // ones skipped by row matching, reaches the grouper.
            var leftBodyTables = GetBodyTables(leftBody);
            var rightBodyTables = GetBodyTables(rightBody);

            var alignment = LeftTableGrouper.GroupLeftTables(leftBodyTables, rightBodyTables, idAlignment);

            ValidateTableUsage(alignment);

            return alignment;
        }

        private static List<TaBodyTable> GetBodyTables(XElement body)
        {
            return body.Elements(XNames.W.tbl)
                .Select(t => new TaBodyTable(t, UuidUtils.GetUuid(t)))
                .ToList();
        }

        private static TaRowAlignment AlignContentByRows(XElement leftBody, XElement rightBody)
        {
            // Tables that contain sdt rows are left out of matching rows.
            var leftTables = GetBodyTables(leftBody).Where(table => !SdtRowCheck.HasSdtRows(table.Table)).ToList();
            // Filtered on both sides, so an sdt table is never row-matched even when its
            // counterpart has no sdt rows.
            var rightTables = GetBodyTables(rightBody).Where(table => !SdtRowCheck.HasSdtRows(table.Table)).ToList();

            var rowMatches = RowMatcher.MatchRows(leftTables, rightTables);
            return new TaRowAlignment(
                leftTables.ToDictList(t => t.Id),
                rightTables.ToDictList(t => t.Id),
                rowMatches);
        }

        /// <summary>
        /// Only the first duplicate on each side is reported; the message is built even when there
        /// is none, so it interpolates a null id harmlessly.
        /// </summary>
        private static void ValidateTableUsage(TaTableAlignment alignment)
        {
            // Validate that tables aren't used twice
            string? duplicatedLeftTable = alignment.TableMatches
                .Select(match => match.Left.Id)
                .GroupBy(id => id)
                .Where(group => group.Count() > 1)
                .FirstOrDefault()?.Key;
            Assert.That(
                duplicatedLeftTable == null,
                $"Table alignment cannot use left table {duplicatedLeftTable} more than once.");

            // Validate that tables aren't used twice
            string? duplicatedRightTable = alignment.TableMatches
                .Select(match => match.Right.Id)
                .GroupBy(id => id)
                .Where(group => group.Count() > 1)
                .FirstOrDefault()?.Key;
            Assert.That(
                duplicatedRightTable == null,
                $"Table alignment cannot use right table {duplicatedRightTable} more than once.");
        }

        /// <summary>
        /// Only left ids are checked at this stage; right ids are checked after grouping by
        /// ValidateTableUsage.
        /// </summary>
        private static void ValidateTableIdUsage(TaTableIdAlignment alignment)
        {
            // Validate that tables aren't used twice
            string? duplicatedLeftTable = alignment.TableMatches
                .Select(match => match.LeftId)
                .GroupBy(id => id)
                .Where(group => group.Count() > 1)
                .FirstOrDefault()?.Key;
            Assert.That(
                duplicatedLeftTable == null,
                $"Table alignment cannot use left table {duplicatedLeftTable} more than once.");
        }
    }
}
