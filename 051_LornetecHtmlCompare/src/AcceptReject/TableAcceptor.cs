/*
 * Accepts or rejects revisions on tables, rows and cells. An element whose change type the
 * decision discards (Deleted on accept, Inserted on reject) is removed along with its content.
 * Otherwise its revision annotation is cleared, and each child revision group found inside it goes
 * to the shared RevisionGroupAcceptor with the same decision. Only cells also lose redline
 * formatting and have their change type reset.
 */
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject;

internal class TableAcceptor
{
    private readonly RevisionGroupAcceptor _revisionGroupAcceptor;
    private readonly RedlineFormatter _redlineFormatter;

    public TableAcceptor(
        RevisionGroupAcceptor acceptor,
        RedlineFormatter redlineFormatter)
    {
        _revisionGroupAcceptor = acceptor;
        _redlineFormatter = redlineFormatter;
    }
    
    /// <summary>
    /// A Deleted cell is removed without visiting its children. A cell of any other type, such as
    /// Inserted, is kept, stripped of formatting and set to NoChange before its child groups are
    /// accepted.
    /// </summary>
    public void AcceptRevision(HtmlTableCell cell)
    {
        if (cell.ChangeType == ChangeType.Deleted)
        {
            cell.Remove();
            return;
        }

        _redlineFormatter.RemoveRedlineFormatting(cell);
        cell.SetChangeType(ChangeType.NoChange);
        RevisionGroupAnnotator.RemoveAnnotation(cell);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(cell)
            .ForEach(_revisionGroupAcceptor.AcceptRevision);
    }

    /// <summary>
    /// This mirrors cell accept: only an Inserted cell is removed. A Deleted cell is kept and
    /// normalised to NoChange, so its content returns.
    /// </summary>
    public void RejectRevision(HtmlTableCell cell)
    {
        if (cell.ChangeType == ChangeType.Inserted)
        {
            cell.Remove();
            return;
        }

        _redlineFormatter.RemoveRedlineFormatting(cell);
        cell.SetChangeType(ChangeType.NoChange);
        RevisionGroupAnnotator.RemoveAnnotation(cell);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(cell)
            .ForEach(_revisionGroupAcceptor.RejectRevision);
    }
    
    /// <summary>
    /// No SetChangeType call is made for rows, so a kept Inserted row still reports Inserted after
    /// accept. Only its annotation and child groups are processed.
    /// </summary>
    public void AcceptRevision(HtmlTableRow row)
    {
        if (row.ChangeType == ChangeType.Deleted)
        {
            row.Remove();
            return;
        }

        RevisionGroupAnnotator.RemoveAnnotation(row);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(row)
            .ForEach(_revisionGroupAcceptor.AcceptRevision);
    }
    
    public void RejectRevision(HtmlTableRow row)
    {
        if (row.ChangeType == ChangeType.Inserted)
        {
            row.Remove();
            return;
        }

        RevisionGroupAnnotator.RemoveAnnotation(row);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(row)
            .ForEach(_revisionGroupAcceptor.RejectRevision);
    }
    
    public void AcceptRevision(HtmlTable table)
    {
        if (table.ChangeType == ChangeType.Deleted)
        {
            table.Remove();
            return;
        }

        RevisionGroupAnnotator.RemoveAnnotation(table);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(table)
            .ForEach(_revisionGroupAcceptor.AcceptRevision);
    }

    public void RejectRevision(HtmlTable container)
    {
        if (container.ChangeType == ChangeType.Inserted)
        {
            container.Remove();
            return;
        }

        RevisionGroupAnnotator.RemoveAnnotation(container);

        RevisionGroupAnnotator
            .FindChildRevisionGroups(container)
            .ForEach(_revisionGroupAcceptor.RejectRevision);
    }
}
