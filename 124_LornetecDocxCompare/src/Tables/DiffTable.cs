/*
 * Assembles the output w:tbl of a table comparison from the right table's element and a sequence
 * of DiffRows. ToXElement records the old table properties as tblPrChange when a left table is
 * known. It then replaces every w:tr with the rows that each DiffRow renders. Finally it either
 * installs a revision grid or clears the grid-related markup. FromComposite leaves the style
 * source null, so no property or grid change is recorded for composite tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class DiffTable
{
    private readonly Table rightParent;
    private readonly IReadOnlyXElement tableStyleSource;
    /// <summary>
    /// Rows is stored as given, so a deferred sequence is only enumerated when ToXElement runs.
    /// </summary>
    private readonly IEnumerable<DiffRow> rows;
    private readonly RevisionTableGrid revisionTableGrid;

    private Table RightParent => rightParent;

    private IReadOnlyXElement TableStyleSource => tableStyleSource;

    private IEnumerable<DiffRow> Rows => rows;

    private RevisionTableGrid RevisionTableGrid => revisionTableGrid;

    private DiffTable(
        IReadOnlyXElement tableStyleSource,
        Table rightParent,
        IEnumerable<DiffRow> diffRows,
        RevisionTableGrid revisionTableGrid
    )
    {
        this.rightParent = rightParent;
        this.tableStyleSource = tableStyleSource;
        rows = diffRows;
        this.revisionTableGrid = revisionTableGrid;
    }

    public static DiffTable From(
        Table leftParent,
        Table rightParent,
        IEnumerable<DiffRow> diffRows,
        RevisionTableGrid revisionTableGrid
    )
    {
        return new DiffTable(leftParent.XElement, rightParent, diffRows, revisionTableGrid);
    }

    public static DiffTable FromComposite(
        Table rightParent,
        IEnumerable<DiffRow> diffRows,
        RevisionTableGrid revisionTableGrid
    )
    {
        return new DiffTable(null, rightParent, diffRows, revisionTableGrid);
    }

    public XElement ToXElement(ComparisonState state)
    {
        var table = RightParent.XElement.Clone();

        if (TableStyleSource != null)
        {
            TableComparer.AddStyleChange(
                TableStyleSource,
                table,
                name: XNames.W.tblPr,
                changeName: XNames.W.tblPrChange,
                parentComplexType: XNames.W.CT_Tbl,
                state
            );
        }

        table.Elements(XNames.W.tr).Remove();

        var elements = Rows.Select(dRow => dRow.ToXElement(state));
        table.Add(elements.ToArray());

        if (RevisionTableGrid != null)
        {
            // The revision grid replaces tblGrid only if the table has one. tblGridChange is added
            // afterwards, so it compares the left table against the new grid.
            table.Element(XNames.W.tblGrid)
                ?.ReplaceWith(RevisionTableGrid.Grid);

            if (TableStyleSource != null)
            {
                TableComparer.AddStyleChange(
                    TableStyleSource,
                    table,
                    name: XNames.W.tblGrid,
                    changeName: XNames.W.tblGridChange,
                    parentComplexType: XNames.W.CT_Tbl,
                    state
                );
            }

            // A grid fitted to the page is pinned as it is; otherwise the cell widths are
            // adjusted.
            if (RevisionTableGrid.FittedToPage)
            {
                TableComparer.PinGrid(table);
            }
            else
            {
                TableComparer.AdjustTableCellWidths(table);
            }
        }
        else
        {
            // Without a revision grid, the children and attributes of tblGrid, every gridAfter and
            // every tblLayout are removed. When the right table has a text band width, the table's
            // width demand is then capped to it.
            table.Element(XNames.W.tblGrid)?.RemoveAll();
            table.Descendants(XNames.W.gridAfter)?.Remove();
            table.Descendants(XNames.W.tblLayout)?.Remove();

            if (RightParent.TextBandTwips is {} textBandTwips)
            {
                TableComparer.CapTableWidthDemand(table, textBandTwips);
            }
        }

        // Author and date are stripped from any tblGridChange whichever branch ran, so that
        // element carries neither attribute.
        table.Element(XNames.W.tblGrid)
            ?.Element(XNames.W.tblGridChange)
            ?.Attribute(XNames.W.author)
            ?.Remove();
        table.Element(XNames.W.tblGrid)
            ?.Element(XNames.W.tblGridChange)
            ?.Attribute(XNames.W.date)
            ?.Remove();

        return table;
    }

}
