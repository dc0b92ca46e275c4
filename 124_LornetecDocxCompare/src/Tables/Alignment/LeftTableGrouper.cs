using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Regroups the table alignment so that each right table ends up with exactly one match. When
/// several left tables match the same right table, a contiguous run of them is wrapped into one
/// composite table.
/// </summary>
internal static class LeftTableGrouper
{
    public static TaTableAlignment GroupLeftTables(List<TaBodyTable> leftTables, List<TaBodyTable> rightTables,
        TaTableIdAlignment tableAlignment)
    {
        // ToDictionary throws on duplicate ids, so table ids must be unique within each side.
        var leftTablesById = leftTables.ToDictionary(table => table.Id);
        var rightTablesById = rightTables.ToDictionary(table => table.Id);
        var leftTableIndexesById = leftTables.Select((table, index) => (table.Id, index)).ToDictionary(item => item.Id, item => item.index);
        // Grouping by right table and ordering by left document index keeps each candidate's left
        // matches in document order. GetContiguousGroup relies on this to test neighbours.
        var matches = tableAlignment.TableMatches
            .Select(match => (rightTablesById[match.RightId], leftTablesById[match.LeftId],
                leftTableIndexesById[match.LeftId], match.MatchingTextLength))
            .GroupBy(match => match.Item1)
            .Select(g => new GroupCandidate(g.Key,
                g.OrderBy(p => p.Item3)
                    .Select(p => new TaTableMatch(p.Item2, p.Item1, p.Item4))
                    .ToList()
            ));

        var result = new List<TaTableMatch>();

        foreach (var candidate in matches)
        {
            List<TaTableMatch> contiguousPrefix;

            // Only one table matches this right table, this case is trivial
            if (candidate.LeftMatches.Count == 1)
            {
                var single = candidate.LeftMatches.Single();
                result.Add(single);
                continue;
            }

            // Only the best contiguous run is kept. Left matches outside it are dropped from the
            // result for this right table.
            contiguousPrefix = GetContiguousGroup(candidate.LeftMatches);

            // If the longest contiguous group holds a single match, we can match with it directly
            if (contiguousPrefix.Count == 1)
            {
                var single = contiguousPrefix.Single();
                result.Add(single);
                continue;
            }
            
            // Otherwise, we combine individual tables to compare them with the right table
            var match = MergeToCompositeTable(contiguousPrefix, candidate.RightTable);
            result.Add(match);
        }

        return new TaTableAlignment(result);
    }
    
    /// <summary>
    /// Find the longest contiguous group of tables that match the right table,
    /// measured by the total matching text length.
    /// </summary>
    /// <param name="candidate">The candidate to group</param>
    /// <returns>A group of left tables that match the same right table</returns>
    private static List<TaTableMatch> GetContiguousGroup(List<TaTableMatch> candidate)
    {
        // The caller guarantees at least one match, so index 0 is safe here.
        var currentGroup = new List<TaTableMatch> { candidate[0] };
        var currentLen = candidate[0].MatchingTextLength;

        var longestGroup = currentGroup;
        var longestLen = currentLen;
        
        // Identify other matching table groups based on contiguity.
        // Matched tables are contiguous if there is no intervening content.
        // If there is no matching left table successive to the current one, then the group is broken
        foreach (var leftMatch in candidate.Skip(1))
        {
            // Each match is compared only with the previous group member. A table with text or
            // another table in front of it starts a new group.
            if (HasNoInterveningContent(currentGroup.Last().Left, leftMatch.Left))
            {
                currentGroup.Add(leftMatch);
                currentLen += leftMatch.MatchingTextLength;
            }
            else
            {
                // The comparison is strict, so on a tie the earlier group wins.
                if (currentLen > longestLen)
                {
                    longestLen = currentLen;
                    longestGroup = currentGroup;
                }

                // A fresh list is used so that longestGroup keeps pointing at the group it saved.
                currentGroup = [leftMatch];
                currentLen = leftMatch.MatchingTextLength;
            }
        }
        
        // Keep track of the longest group of contiguous matches available. In the event of a tie, the first encountered
        // contiguous group will be returned
        if (currentLen > longestLen)
        {
            longestGroup = currentGroup;
        }
        
        return longestGroup;
    }

    /// <summary>
    /// Merge all tables in the set to match them with a single encompassing right table
    ///
    /// In order to combine any left tables together, we create a new wrapping element that contains the left tables.
    /// The wrapping element is inserted before the first left table, and the inline content that was between the
    /// original tables is added after it.
    /// </summary>
    /// <param name="leftTableCandidates">A set of left tables that match the right table</param>
    /// <param name="BestMatchRightTable">The right table to align the left table group with</param>
    /// <returns>A match that combines all of the left tables to fit a single match for the right table</returns>
    private static TaTableMatch MergeToCompositeTable(IReadOnlyList<TaTableMatch> leftTableCandidates, TaBodyTable BestMatchRightTable)
    {
        var mergedLeftTable = MergeInlineContentIntoTableGroup(leftTableCandidates.Select(candidate => candidate.Left).ToList());
        // The id is derived from the merged element, so it must be computed after the merge.
        var compositeLeftTable = new TaBodyTable(mergedLeftTable, UuidUtils.GetUuid(mergedLeftTable));

        // Wrap the right table in a composite element as well, so both sides have the same shape
        var duplicateAttachedTable = ExtractRightTable(BestMatchRightTable);
        var compositeRightTable = new TaBodyTable(duplicateAttachedTable, UuidUtils.GetUuid(duplicateAttachedTable));

        // The matching length is the sum over the members. For example, runs of 40 and 25 give 65.
        return new TaTableMatch(compositeLeftTable, compositeRightTable, leftTableCandidates.Sum(m => m.MatchingTextLength));
    }

    /// <summary>
    /// Check if there's no non-table content in between the two tables. This is a helper for grouping tables further
    /// But does not need to be perfectly revision state aware: this logic will get redone by the subsequent table alignment stage
    /// </summary>
    /// <param name="a">The first table to check</param>
    /// <param name="b">The second table to check</param>
    /// <returns>True if there are no table elements and only limited inline text in between the two</returns>
    private static bool HasNoInterveningContent(TaBodyTable a, TaBodyTable b)
    {
        var elements = GetElementsBetween(a, b);
        // Up to 20 characters of inline text still count as no intervening content. A table in
        // between always breaks contiguity.
        return elements.All(element => element.Name != XNames.W.tbl) // None of the content in between is a table
               && TableTextExtractor.ExtractInlineText(elements).Length <= 20; // Only a limited amount of inline content exists in between
    }
    
    /// <summary>
    /// Wrap the right table in place in a composite table element
    /// </summary>
    /// <param name="table">The table to wrap</param>
    private static XElement ExtractRightTable(TaBodyTable table)
    {
        // ReplaceWith puts the wrapper where the table was, so the right document keeps its
        // position and both sides share the same composite shape.
        var element = table.Table.ReplaceWith(tbl => new XElement(DR.compositeTable, UuidUtils.GenerateUuid(), tbl));
        return element;
    }
    
    /// <summary>
    /// Merge inline content together into a single XML structure that can then be matched with the <see cref="TaBodyTable"/>
    /// </summary>
    /// <param name="tables">The list of tables to merge inline content between</param>
    private static XElement MergeInlineContentIntoTableGroup(IReadOnlyList<TaBodyTable> tables)
    {
        // The between-elements must be collected while the tables are still siblings. Once the
        // tables are moved into the wrapper, those ranges can no longer be found.
        var mergedContent = tables.SelectPairwise().Select(pair => GetElementsBetween(pair.Item1, pair.Item2)).SelectMany(elements => elements).ToList();
        
        var start = AddWrappingParentBeforeFirstTable(tables.Select(table => table.Table));
        
        foreach (var element in mergedContent)
        {
            // The between-content is detached from its old place before being reinserted.
            element.Remove(); 
        }
        
        if (mergedContent.Count > 0)
        {
            // The in-between text ends up after the composite element in its original order,
            // outside the wrapper.
            start.AddAfterSelf(mergedContent);
        }
        
        return start;
    }
    
    /// <summary>
    /// Insert the composite table element before the first table and move the tables into it
    /// </summary>
    private static XElement AddWrappingParentBeforeFirstTable(IEnumerable<XElement> tables)
    {
        var tableList = tables.ToList();
        var start = new XElement(DR.compositeTable, UuidUtils.GenerateUuid());
        // The wrapper is inserted before the tables are removed, so it takes the first table's
        // position in the parent.
        tableList[0].AddBeforeSelf(start);

        foreach (var table in tableList)
        {
            table.Remove();
            start.Add(table);
        }

        return start;
    }

    /// <summary>
    /// The sibling elements strictly between the two tables
    /// </summary>
    private static List<XElement> GetElementsBetween(TaBodyTable a, TaBodyTable b)
    {
        // This assumes a and b share the same parent and that a comes before b.
        return XNodeExtensions.ChildrenBetweenExclusive(a.Table.Parent, a.Table, b.Table).ToList();
    }

    /// <summary>
    /// Helper group that handles matching tables together by the right table into a single group
    /// Allows us to select a best group candidate per right table id
    /// </summary>
    private record GroupCandidate
    {
        public TaBodyTable RightTable { get; set; }
        public List<TaTableMatch> LeftMatches { get; set; }

        public GroupCandidate(TaBodyTable RightTable, List<TaTableMatch> LeftMatches)
        {
            this.RightTable = RightTable;
            this.LeftMatches = LeftMatches;
        }

        public void Deconstruct(out TaBodyTable Match1, out List<TaTableMatch> Match2)
        {
            Match1 = RightTable;
            Match2 = LeftMatches;
        }
    }
}
