/*
 * Adds page 0 to a list of changed page numbers when asked, then removes duplicates and sorts the
 * pages in ascending order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CompareTool.Exporters;

public static class ChangedPagesFirstPage
{
    public static IReadOnlyList<int> Apply(IReadOnlyList<int> changedPages, bool includeFirstPage)
    {
        // An empty list is returned unchanged, so page 0 is never added on its own.
        if (changedPages.Count == 0)
        {
            return changedPages;
        }

        var withFirstPage = includeFirstPage ? changedPages.Prepend(0) : changedPages;
        return withFirstPage.Distinct().OrderBy(page => page).ToList();
    }
}
