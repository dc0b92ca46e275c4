/*
 * Merges the grid columns of every table in every content part, as directed by a
 * ColumnConsolidationMapper built from that table. Tables whose mapper is trivial are left alone.
 * For the rest, the tblGrid is rebuilt with one gridCol per mapped column, and each row's
 * gridSpan, gridBefore and gridAfter values are recomputed through the same mapper, so the grid
 * and the rows agree on the column count. Postprocessing does nothing, so the change stays.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Tables;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Compare.Preprocessing.Steps;
internal class ConsolidateTableGridCols : IProcessingStep
{
    private readonly DocxCompareConfig _docxConfig;
    private readonly DocxCompareConfigHelper _configHelper;

    public ConsolidateTableGridCols(PreprocessingContext context)
    {
        _docxConfig = context.DocxCompareConfig;
        _configHelper = context.GetConfigHelper();
    }

    public void Preprocess(DocxDocument document)
    {
        // The tables are collected into an array first, so the tree can be edited while looping
        // over them.
        foreach (var tbl in document.ContentParts
                     .SelectMany(p =>
                         p.XRoot.AssertNotNull().Descendants(W.tbl))
                     .ToArray())
        {
            ConsolidateTableCols(tbl);
        }
    }

    public static void ConsolidateTableCols(XElement tbl)
    {
        var columnMapper = ColumnConsolidationMapper.From(tbl);
        if (columnMapper.IsTrivial())
        {
            return;
        }

        var grid = tbl.Element(W.tblGrid);
        if (grid is not null)
        {
            ConsolidateTblGrid(columnMapper, grid);
        }

        foreach (var row in tbl.Elements(W.tr).ToArray())
        {
            GaugeAndAssign(columnMapper, row);
        }
    }

    public static void ConsolidateTblGrid(
        ColumnConsolidationMapper columnMapper,
        XElement tblGrid)
    {
        var gridCols = tblGrid.Elements(W.gridCol).ToArray();

        // We'll replace the old gridCols with totally fresh data
        var cols = gridCols
            .Select((elt, idx) => new { Col = columnMapper.GetIndex(idx), Elt = elt })
            .ToLookup(p => p.Col, p => p.Elt);
        // Each source gridCol index is grouped under its mapped column, and one new gridCol is
        // made for each mapped column from 0 to NumColumns()-1, so a column that no source maps to
        // still gets an entry.
        var replacement = Enumerable.Range(0, columnMapper.NumColumns())
            .Select(col => GetWidestGridCol(cols, col))
            .ToList();
        // The old columns are detached before the new list is added. Some new entries are those
        // same old elements, and adding an element that still has a parent would copy it rather
        // than move it.
        gridCols.Remove();
        tblGrid.Add(replacement);
    }

    // When a table has two or more input columns that map to one output column, we'll
    // treat that output column as being as wide as the input columns put together.
    private static XElement GetWidestGridCol(
        ILookup<int, XElement> cols,
        int col)
    {
        if (!cols.Contains(col))
        {
            return MakeGridCol(0);
        }

        var elts = cols[col].ToList();
        switch (elts.Count)
        {
            case 0:
                return MakeGridCol(0);
            case 1:
                return elts[0];
            default:
                // For example, input widths 1000 and 500 that map to one column give a gridCol of
                // width 1500.
                return MakeGridCol(elts.Select(GetW).Sum());
        }
    }

    private static XElement MakeGridCol(int width) =>
        new(W.gridCol, new XAttribute(W.w, width));

    private static int GetW(XElement gridCol)
    {
        Assert.That(gridCol.Name == W.gridCol, "gridCol.Name == W.gridCol");
        var w = gridCol.Attribute(W.w);
        // A gridCol without a w attribute counts as width 0 toward the sum.
        return w is null ? 0 : w.ParseTwips();
    }

    private static void GaugeAndAssign(
        ColumnConsolidationMapper columnMapper,
        XElement tr)
    {
        var tcs = tr.Elements(W.tc).ToArray();
        if (tcs.Length == 0)
        {
            return;
        }

        var startBefore = CellUtils.GetGridBefore(tr);

        // skip past gridBefore columns in column mapper
        var workingCol = startBefore;

        foreach (var tc in tcs)
        {
            var sourceSpan = CellUtils.GetColSpan(tc);
            // A cell's new span is the distance between the mapped positions of its source start
            // and end. For example, a cell at source column 1 with span 2, where the mapper gives
            // 1 for column 1 and 2 for column 3, gets span 1.
            var mappedCol = columnMapper.GetIndex(workingCol);
            var mappedSpan =
                columnMapper.GetIndex(workingCol + sourceSpan) -
                mappedCol;
            Assert.That(mappedSpan <= sourceSpan, "mappedSpan <= sourceSpan");
            if (mappedSpan != sourceSpan)
            {
                UpdateSpan(tc, W.tcPr, W.gridSpan, W.val, mappedSpan);
            }

            // workingCol advances by the source span, not the mapped one, because the mapper is
            // indexed by source columns.
            workingCol += sourceSpan;
        }

        var endAfter = CellUtils.GetGridAfter(tr);
        var mappedStartBefore = columnMapper.GetIndex(startBefore);
        Assert.That(mappedStartBefore <= startBefore, "mappedBefore <= sourceBefore");
        if (startBefore != mappedStartBefore)
        {
            UpdateSpan(tr, W.trPr, W.gridBefore, W.val, mappedStartBefore);
            if (mappedStartBefore == 0)
            {
                // If after the mapping the gridBefore value is 0, the tr no longer
                // starts with any empty cells, so the width before the row is removed
                tr.Element(W.trPr)
                    ?.Element(W.wBefore)
                    ?.Remove();
            }
        }

        // After the loop, workingCol is the source column just past the last cell, so all mapped
        // columns from there to the end become the new gridAfter.
        var mappedEndAfter = columnMapper.NumColumns() -
                             columnMapper.GetIndex(workingCol);

        if (endAfter != mappedEndAfter)
        {
            UpdateSpan(tr, W.trPr, W.gridAfter, W.val, mappedEndAfter);
        }
    }

    private static void UpdateSpan(
        XElement elt,
        XName innerName,
        XName spanName,
        XName valName,
        int newSpan)
    {
        // Nothing changes when the property element or the span element is missing, because no
        // element is created here.
        elt.Element(innerName)
            ?.Element(spanName)
            ?.SetAttributeValue(valName, newSpan);
    }

    public void Postprocess(DocxDocument document)
    {
    }
}
