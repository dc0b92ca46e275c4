/*
 * Emits a whole table row as an inserted or deleted tracked change. The source row is cloned and
 * emptied, its row properties get a w:ins or w:del mark, and each original child is then re-added
 * in turn. Cells are routed through XElementInserter or XElementDeleter and also get a cellIns or
 * cellDel mark in their cell properties. Table exception properties and bookmark or comment range
 * markers are carried over unchanged. Matched rows are not handled here and throw.
 */
using DocumentFormat.OpenXml;

using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Xml;

using System.Collections.Generic;

namespace Lornetec.Docx.Compare.DiffElements;

using System.Linq;

using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

using Lornetec.Docx.Schema.XNames;

internal class DiffTableRow : DiffElement
{
    private DiffTableRow(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, string type, ChangeType changeType)
        : base(children, leftParent, rightParent, changeType, type)
    { }

    /// <summary>
    /// The element name's local part is kept as the base type string; children stay null because
    /// the content is rebuilt at output time.
    /// </summary>
    public static DiffTableRow From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType, XName xName)
    {
        return new DiffTableRow(null, leftParent, rightParent, xName.LocalName, changeType);
    }

    protected override XElement ToXElement(ComparisonState state)
    {
        // Only whole-row inserts and deletes are valid; Match or any other type throws
        // InvalidCaseException.
        return ChangeType switch
        {
            ChangeType.Insert => InsertRow(state),
            ChangeType.Delete => DeleteRow(state),
            _ => throw new InvalidCaseException(ChangeType)
        };
    }

    private XElement InsertRow(ComparisonState state)
    {
        var newRow = RightParent.AssertNotNull().Clone();
        // Row properties are fetched or created before the children are cleared, so the kept trPr,
        // with any existing settings, can be re-added ahead of the cells.
        XElement trPr = newRow.GetOrCreateElementInWmlOrder(W.trPr, W.CT_Row);
        newRow.Elements().Remove();
        XElement ins = new(W.ins, state.ConfigHelper.GetRevisionAttributes());
        trPr.InsertInWmlOrder(ins, W.CT_TrPr);
        newRow.Add(trPr);

        // Loops over the children of the right-hand source row, not over the clone, which now
        // holds only trPr.
        foreach (IReadOnlyXElement oldRow in RightParent.AssertNotNull().Elements())
        {
            if (oldRow.Name == W.trPr)
                continue;

            if (oldRow.Name == W.tblPrEx)
            {
                // tblPrEx must come before trPr in WML row order, and AddFirst places it ahead of
                // the trPr already added.
                newRow.AddFirst(oldRow);
                continue;
            }

            // Range markers are copied without revision marks so their anchors stay in the row.
            if (oldRow.Name.IsAnyOf(W.bookmarkStart, W.bookmarkEnd, W.commentRangeStart, W.commentRangeEnd))
            {
                newRow.Add(oldRow);
                continue;
            }

            // Every other child, such as a cell, is rebuilt by the inserter against the right
            // part.
            var children = XElementInserter.Insert(oldRow, state.PartContext.RightPart.AssertNotNull(), state.PartContext.RevisionPart, state);
            if (oldRow.Name == W.tc)
            {
                // This assumes the inserter returned at least one element, since First() throws
                // otherwise; the cell-level mark goes into that element's tcPr, which is created
                // if missing.
                XElement tcPr = children.First().GetOrCreateElement(W.tcPr, W.CT_Tc);
                XElement cellIns = new(W.cellIns, state.ConfigHelper.GetRevisionAttributes());
                tcPr.InsertInWmlOrder(cellIns, W.CT_TcPr);
            }
            newRow.Add(children);
        }

        return newRow;
    }

    /// <summary>
    /// Mirrors InsertRow but works on the left row, the deleter and the left part, writing del and
    /// cellDel marks instead.
    /// </summary>
    private XElement DeleteRow(ComparisonState state)
    {
        var newRow = LeftParent.AssertNotNull().Clone();
        XElement trPr = newRow.GetOrCreateElementInWmlOrder(W.trPr, W.CT_Row);
        newRow.Elements().Remove();
        // A deleted row keeps its row properties and gets a row-level revision mark, as do its
        // cells.
        XElement del = new(W.del, state.ConfigHelper.GetRevisionAttributes());
        trPr.InsertInWmlOrder(del, W.CT_TrPr);
        newRow.Add(trPr);

        foreach (IReadOnlyXElement oldRow in LeftParent.AssertNotNull().Elements())
        {
            if (oldRow.Name == W.trPr)
                continue;

            if (oldRow.Name == W.tblPrEx)
            {
                newRow.AddFirst(oldRow);
                continue;
            }

            if (oldRow.Name.IsAnyOf(W.bookmarkStart, W.bookmarkEnd, W.commentRangeStart, W.commentRangeEnd))
            {
                newRow.Add(oldRow);
                continue;
            }

            var children = XElementDeleter.Delete(oldRow, state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RevisionPart, state);
            if (oldRow.Name == W.tc)
            {
                XElement tcPr = children.First().GetOrCreateElement(W.tcPr, W.CT_Tc);
                XElement cellDel = new(W.cellDel, state.ConfigHelper.GetRevisionAttributes());
                tcPr.InsertInWmlOrder(cellDel, W.CT_TcPr);
            }
            newRow.Add(children);
        }

        return newRow;
    }
}
