/*
 * Builds the output w:tr for one row of a table comparison. A DiffRow pairs an optional left and
 * right source row with a RowOperation and the DiffCells already computed for that row. ToXElement
 * dispatches on the operation and starts from a copy of a source row: the left row for deletions,
 * the right row for insertions and matches. It then adds revision or property-change markup to
 * trPr, strips gridBefore and wBefore, and replaces the w:tc children with the XML that each
 * DiffCell produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class DiffRow
{
    private readonly Row leftParent;
    private readonly Row rightParent;
    private readonly RowOperation RowOperation;
    private readonly IReadOnlyCollection<DiffCell> cells;

    private Row LeftParent => leftParent;
    private Row RightParent => rightParent;

    private RowOperation Operation => RowOperation;

    private IReadOnlyCollection<DiffCell> Cells => cells;

    private DiffRow(
        Row leftParent,
        Row rightParent,
        RowOperation rowOperation,
        IEnumerable<DiffCell> diffCells
    )
    {
        this.leftParent = leftParent;
        this.rightParent = rightParent;
        RowOperation = rowOperation;
        cells = diffCells.ToReadOnlyCollection();
    }

    public static DiffRow From(
        Row leftParent,
        Row rightParent,
        RowOperation rowOperation,
        IEnumerable<DiffCell> diffCells
    )
    {
        return new DiffRow(leftParent, rightParent, rowOperation, diffCells);
    }

    public XElement ToXElement(ComparisonState state)
    {
        // Any operation other than Delete, Insert or Match throws InvalidCaseException instead of
        // producing a row.
        return Operation switch
        {
            RowOperation.Delete => DeleteRow(state),
            RowOperation.Insert => InsertRow(state),
            RowOperation.Match => MatchRows(state),
            _ => throw new InvalidCaseException(Operation),
        };
    }

    private XElement DeleteRow(ComparisonState state)
    {
        // Only the left row exists for a deletion, so it is the template for the output row.
        var parent = LeftParent.XElement.Clone();

        // A w:del mark in trPr flags the whole row as deleted, as w:ins does for an inserted row.
        MarkRow(parent, XNames.W.del, state);

        NormalizeForDeletedRow(parent);

        // The original cells are removed and replaced, in order, by the elements of every
        // DiffCell; one DiffCell may yield several elements, hence SelectMany.
        parent.Elements(XNames.W.tc).Remove();
        parent.Add(
            Cells.SelectMany(cell => cell.ToXElements(state)).ToArray()
        );

        return parent;
    }

    private XElement InsertRow(ComparisonState state)
    {
        // An inserted row is built from the right row and flagged with w:ins, then gets the same
        // gridBefore and wBefore removal as a deleted row.
        var parent = RightParent.XElement.Clone();

        MarkRow(parent, XNames.W.ins, state);

        NormalizeForDeletedRow(parent);

        parent.Elements(XNames.W.tc).Remove();
        parent.Add(
            Cells.SelectMany(cell => cell.ToXElements(state)).ToArray()
        );

        return parent;
    }

    /// <summary>Adds a w:ins or w:del revision mark to the row's trPr, flagging the whole row.</summary>
    private static void MarkRow(XElement row, XName mark, ComparisonState state)
    {
        // trPr is found or created at its schema position within the row, and the mark goes in at
        // its schema position within trPr, so WML element order is kept.
        var pr = row.GetOrCreateElementInWmlOrder(XNames.W.trPr, XNames.W.CT_Row);
        pr.InsertInWmlOrder(new XElement(mark, state.ConfigHelper.GetRevisionAttributes()), XNames.W.CT_TrPr);
    }

    private XElement MatchRows(ComparisonState state)
    {
        // A matched row needs both sides: the right row supplies the content, and the left row
        // supplies the earlier properties recorded in trPrChange and tblPrExChange.
        Assert.That(LeftParent != null, "LeftParent != null");
        Assert.That(RightParent != null, "RightParent != null");

        var parent = RightParent.XElement.Clone();

        TableComparer.AddStyleChange(
            LeftParent.XElement,
            parent,
            name: XNames.W.trPr,
            changeName: XNames.W.trPrChange,
            parentComplexType: XNames.W.CT_Row,
            state
        );

        TableComparer.AddStyleChange(
            LeftParent.XElement,
            parent,
            name: XNames.W.tblPrEx,
            changeName: XNames.W.tblPrExChange,
            parentComplexType: XNames.W.CT_Row,
            state
        );

        NormalizeForDeletedRow(parent);

        IncreaseTrHeightRuleWhenNecessaryAsTheBottomMarginOfOneOfTheTextBoxesContainingTextWouldNotFit(parent);

        parent.Elements(XNames.W.tc).Remove();
        parent.Add(
            Cells.SelectMany(cell => cell.ToXElements(state)).ToArray()
        );

        return parent;
    }

    /// <summary>
    /// Only a row whose height rule is 'exact' is touched: if any cell's left text differs from its
    /// right text, the rule becomes 'atLeast' so the row can grow. Example: hRule exact and one
    /// cell with left text "A" and right text "B" gives atLeast. If every cell's text matches, or
    /// hRule is missing or not exact, nothing changes.
    /// </summary>
    private void IncreaseTrHeightRuleWhenNecessaryAsTheBottomMarginOfOneOfTheTextBoxesContainingTextWouldNotFit(XElement parent)
    {
        var trHeightElement = parent
            .Element(XNames.W.trPr)?.Element(XNames.W.trHeight);

        var hRule = trHeightElement?.Attribute(XNames.W.hRule);

        if (hRule?.Value == "exact")
        {
            var atLeastTextBoxContainsText = Cells
                .Any(cell =>
                    cell.LeftParent?.XElement?.Value != cell.RightParent?.XElement?.Value
                );

            if (atLeastTextBoxContainsText)
            {
                // Since one of the text boxes is really containing some text
                // changing this 'exact' rule to 'atLeast'
                // in order the bottom margin to be preserved in DOCX viewers
                // in case the content fits
                hRule.SetValue("atLeast");
            }
        }
    }

    /// <summary>
    /// Removes the row's leading gridBefore and wBefore settings where present; a row without trPr
    /// is left as it is.
    /// </summary>
    private static void NormalizeForDeletedRow(XElement parent)
    {
        var trPr = parent.Element(XNames.W.trPr);

        trPr?.Element(XNames.W.gridBefore)?.Remove();
        trPr?.Element(XNames.W.wBefore)?.Remove();
    }
}
