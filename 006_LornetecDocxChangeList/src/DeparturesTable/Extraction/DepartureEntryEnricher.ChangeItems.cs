using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

internal sealed partial class DepartureEntryEnricher
{
    /// <summary>
    /// The changes that list one of the clause's tokens, in token order. A change that is part of
    /// a move brings the other parts of that move with it, so both halves of moved text are
    /// reported together.
    /// </summary>
    private IEnumerable<ChangesReportItem> GetClauseChangeReportItems(ExtendedClauseInfo clause)
    {
        foreach (string tokenId in clause.TokenIds)
        {
            if (!changesReport.TryGetValue(tokenId, out ChangesReportItem? item))
            {
                continue;
            }

            yield return item;

            if (!string.IsNullOrEmpty(item.MoveName) && movesByName.TryGetValue(item.MoveName, out List<ChangesReportItem>? moveParts))
            {
                foreach (ChangesReportItem part in moveParts)
                {
                    yield return part;
                }
            }
        }
    }
}
