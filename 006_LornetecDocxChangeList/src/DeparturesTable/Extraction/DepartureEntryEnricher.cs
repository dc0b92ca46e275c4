/*
 * Builds enriched copies of departure entries from a change report, a map of moves and a comment
 * catalogue, all held from construction and shared by every Enrich call. Each entry is copied with
 * a record with-expression, so the input entries are not modified. The copy gets its deduplicated
 * change report items, its clause ids, a resolved page and its matching comments. The results are
 * then filtered by export scope. Page resolution tries content clauses before context clauses, and
 * token regions before container regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Json;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// Post-processor for departure entries. Each entry gets the change report items of its clauses
/// (one per identifier), the ids of its clauses, its one-based first page and the comments of its
/// subject clauses. For the filtered-changes scope, entries without change report items are dropped.
/// </summary>
internal sealed partial class DepartureEntryEnricher
{
    private readonly IDictionary<string, ChangesReportItem> changesReport;
    private readonly IDictionary<string, List<ChangesReportItem>> movesByName;
    private readonly IReadOnlyList<CombinedDeparturesCommentDto> commentCatalogue;

    public DepartureEntryEnricher(IDictionary<string, ChangesReportItem> changesReport,
        IDictionary<string, List<ChangesReportItem>> movesByName,
        IReadOnlyList<CombinedDeparturesCommentDto> commentCatalogue)
    {
        this.changesReport = changesReport;
        this.movesByName = movesByName;
        this.commentCatalogue = commentCatalogue;
    }

    public IReadOnlyList<DepartureEntry> Enrich(
        IEnumerable<DepartureEntry> entries, DeparturesExportScope scope)
    {
        return entries
            .Select(entry => {
                IReadOnlyList<ExtendedClauseInfo> clauses = entry.AllClauses;
                List<ChangesReportItem> changeReportItems = CollectChangeReportItems(clauses);
                HashSet<int> includedClauseIds = clauses.Select(clause => clause.Id).ToHashSet();
                int page = ResolvePage(entry);
                DepartureEntry enriched = entry with
                {
                    ChangeReportItems    = changeReportItems,
                    IncludedClauseIds    = includedClauseIds,
                    Page                 = page,
                    ClauseComments       = CollectClauseComments(entry.SubjectClauses),
                };
                return enriched;
            })
            .Where(entry => scope != DeparturesExportScope.FilteredChanges || entry.ChangeReportItems.Any())
            .AsReadOnlyList();
    }

    private List<CombinedDeparturesCommentDto> CollectClauseComments(IEnumerable<ExtendedClauseInfo> clauses)
    {
        // An empty catalogue cannot match anything, so the comment id set is not built.
        if (commentCatalogue.Count == 0)
        {
            return [];
        }

        HashSet<string> commentIds = clauses.SelectMany(clause => clause.Comments).Select(comment => comment.Id).ToHashSet();
        // The result follows catalogue order, not clause order, and repeated catalogue entries
        // with a matching id are all kept.
        return [.. commentCatalogue.Where(comment => commentIds.Contains(comment.Id))];
    }

    private List<ChangesReportItem> CollectChangeReportItems(IEnumerable<ExtendedClauseInfo> clauses)
    {
        // Items sharing an Identifier keep only the first seen in clause order; for example, items
        // A, B, A2 where A2 has A's identifier yield A, B.
        return clauses
            .SelectMany(GetClauseChangeReportItems)
            .GroupBy(item => item.Identifier)
            .Select(group => group.First())
            .ToList();
    }

    private static int ResolvePage(DepartureEntry entry)
    {
        int? pageIndex = FindFirstPageIndex(entry.ContentClauses) ?? FindFirstPageIndex(entry.ContextClauses);
        // Converts the zero-based index to a one-based page, so index 2 becomes page 3; when no
        // clause has any region, the page is 0.
        int? page = pageIndex.HasValue ? pageIndex.GetValueOrDefault() + 1 : null;
        return page.GetValueOrDefault();
    }

    private static int? FindFirstPageIndex(IReadOnlyList<ExtendedClauseInfo> clauses)
    {
        // Token regions take precedence, so container regions are only used when no token of any
        // clause has a page index.
        List<int> tokenPageIndexes = [.. clauses.SelectMany(clause => clause.Tokens).SelectMany(token => GetPageIndexes(token.Regions))];
        if (tokenPageIndexes.Any())
        {
            return tokenPageIndexes.Min();
        }

        List<int> containerPageIndexes = [.. clauses.SelectMany(clause => GetPageIndexes(clause.ContainerRegions))];
        if (!containerPageIndexes.Any())
        {
            return null;
        }

        return containerPageIndexes.Min();
    }

    private static IEnumerable<int> GetPageIndexes(IReadOnlyList<Region> regions)
    {
        return regions.EmptyIfNull().Select(region => region.PageIndex);
    }
}
