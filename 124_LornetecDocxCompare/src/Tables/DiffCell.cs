/*
 * Turns one aligned pair of table cells into revision-marked WordprocessingML cell elements for
 * the compared output. A DiffCell holds the left cell, the right cell or both, the operation
 * chosen for the pair, and its column span. ToXElements picks a builder by operation, and each
 * builder reads the shared ComparisonState for the source parts, the revision part and the
 * revision attributes. The cell can be preceded by a filler cell that covers ColOffset grid
 * columns. After it is built, the cell's grid span is overwritten and, for matched cells, a change
 * in vertical merge is recorded as a cell merge revision.
 */
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;


namespace Lornetec.Docx.Compare.Tables;

internal record DiffCell(Cell? LeftParent, Cell? RightParent, CellOperation Operation, int ColOffset,
    int EffectiveColSpan)
{
    /// <summary>
    /// From always starts at offset zero; WithOffset returns a new record with the given offset and
    /// the same other values.
    /// </summary>
    public static DiffCell From(Cell? leftParent, Cell? rightParent, CellOperation operation, int effectiveColSpan)
        => new DiffCell(leftParent, rightParent, operation, 0, effectiveColSpan);

    public DiffCell WithOffset(int offset) => new(LeftParent, RightParent, Operation, offset, EffectiveColSpan);

    public override string ToString() => $"DiffCell({Operation}, colSpan={EffectiveColSpan})";

    /// <summary>
    /// Because this is an iterator, no builder runs until the sequence is enumerated. For example,
    /// with ColOffset 2 and EffectiveColSpan 3 it yields a filler cell with gridSpan 2, then the
    /// built cell with gridSpan 3.
    /// </summary>
    public IEnumerable<XElement> ToXElements(ComparisonState state)
    {
        var result = Operation switch
        {
            CellOperation.Match => CompareContent(state),
            CellOperation.RowDelete => DeleteCell(state),
            CellOperation.RowInsert => InsertCell(state),
            CellOperation.CellInsert => InsertCell(state),
            CellOperation.CellDelete => DeleteCell(state),
            CellOperation.HMerge => DeleteHorizontalMergedCell(state),
            CellOperation.HSplit => InsertHorizontalMergedCell(state),
            _ => throw new InvalidCaseException(Operation),
        };


        if (ColOffset > 0)
        {
            yield return CreateGridSpanElement(ColOffset);
        }

        // Any gridSpan that came from the source cell is replaced by EffectiveColSpan.
        SetGridSpan(result, EffectiveColSpan);

        if (Operation == CellOperation.Match)
        {
            AddVerticalCellMerges(result, state);
        }

        yield return result;
    }

    /// <summary>
    /// A missing tcPr on either side is treated as an empty one. The right properties become the
    /// cell's tcPr, and the left properties are nested inside a tcPrChange that carries the
    /// revision attributes, so a property difference shows as a tracked formatting change.
    /// </summary>
    private XElement CompareContent(ComparisonState state)
    {
        var leftCell = LeftParent.AssertNotNull().XElement.AssertNotNull();
        var leftCellProperties = leftCell.Element(XNames.W.tcPr)?.Clone() ??
                                 new XElement(XNames.W.tcPr);

        var rightCell = RightParent.AssertNotNull().XElement.AssertNotNull();
        var rightCellProperties = rightCell.Element(XNames.W.tcPr)?.Clone() ??
                                  new XElement(XNames.W.tcPr);

        var result = XElementComparer.Compare(leftCell, rightCell,
            state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RightPart.AssertNotNull(),
            state.PartContext.RevisionPart, state);

        var tcPrChange = new XElement(XNames.W.tcPrChange,
            state.ConfigHelper.GetRevisionAttributes(),
            leftCellProperties);
        rightCellProperties.InsertInWmlOrder(tcPrChange, XNames.W.CT_TcPr);
        // AddFirst is used because tcPr must be the first child of a tc.
        result.AddFirst(rightCellProperties);

        return result;
    }

    /// <summary>
    /// XElementDeleter marks the children as deleted, and they are added after the copied tcPr.
    /// AddStyleChange receives the left cell as the original style source.
    /// </summary>
    private XElement DeleteContent(ComparisonState state)
    {
        var cell = LeftParent.AssertNotNull().XElement.AssertNotNull();
        var changedChildren = XElementDeleter.DeleteChildren(cell,
            state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RevisionPart, state);
        var cellProperties = cell.Element(XNames.W.tcPr);
        var changedCell = new XElement(XNames.W.tc, cellProperties);
        TableComparer.AddStyleChange(LeftParent.XElement, changedCell, XNames.W.tcPr, XNames.W.tcPrChange,
            XNames.W.CT_Tc, state);
        changedCell.Add(changedChildren.ToArray());
        return changedCell;
    }

    /// <summary>
    /// This mirrors DeleteContent for the right cell, but AddStyleChange receives null because
    /// there is no original cell.
    /// </summary>
    private XElement InsertContent(ComparisonState state)
    {
        var cell = RightParent.AssertNotNull().XElement.AssertNotNull();
        var changedChildren = XElementInserter.InsertChildren(cell,
            state.PartContext.RightPart.AssertNotNull(), state.PartContext.RevisionPart, state);
        var cellProperties = cell.Element(XNames.W.tcPr);
        var changedCell = new XElement(XNames.W.tc, cellProperties);
        TableComparer.AddStyleChange(null, changedCell, XNames.W.tcPr, XNames.W.tcPrChange, XNames.W.CT_Tc,
            state);
        changedCell.Add(changedChildren.ToArray());
        return changedCell;
    }

    private XElement DeleteCell(ComparisonState state)
    {
        var changedCell = DeleteContent(state);
        // GetOrCreateElementInWmlOrder creates tcPr if it is absent, and the cellDel mark is
        // placed in schema order.
        var properties = changedCell.GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc);
        var cellDeleteElement = new XElement(XNames.W.cellDel, state.ConfigHelper.GetRevisionAttributes());
        properties.InsertInWmlOrder(cellDeleteElement, XNames.W.CT_TcPr);
        return changedCell;
    }

    private XElement InsertCell(ComparisonState state)
    {
        var changedCell = InsertContent(state);
        var properties = changedCell.GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc);
        var cellInsertElement = new XElement(XNames.W.cellIns, state.ConfigHelper.GetRevisionAttributes());
        properties.InsertInWmlOrder(cellInsertElement, XNames.W.CT_TcPr);
        return changedCell;
    }

    private XElement DeleteHorizontalMergedCell(ComparisonState state)
    {
        // Last() requires the built cell to contain at least one paragraph. Each early return
        // below leaves the cell as DeleteCell built it when the paragraph mark has no pPr, rPr or
        // del.
        var changedCell = DeleteCell(state);
        var pPr = changedCell.Descendants(XNames.W.p).Last().Element(XNames.W.pPr);
        if (pPr is null)
        {
            return changedCell;
        }

        var rPr = pPr.Element(XNames.W.rPr);
        if (rPr is null)
        {
            return changedCell;
        }

        var insElement = rPr.Element(XNames.W.del);
        if (insElement is null)
        {
            return changedCell;
        }

        // remove the 'del' element that was added to 'rPr' due to the 'HMerge' operation 
        insElement.Remove();

        return changedCell;
    }

    private XElement InsertHorizontalMergedCell(ComparisonState state)
    {
        // Same as the HMerge case, but it removes the ins mark from the last paragraph of an
        // inserted cell.
        var changedCell = InsertCell(state);
        var pPr = changedCell.Descendants(XNames.W.p).Last().Element(XNames.W.pPr);
        if (pPr is null)
        {
            return changedCell;
        }

        var rPr = pPr.Element(XNames.W.rPr);
        if (rPr is null)
        {
            return changedCell;
        }

        var insElement = rPr.Element(XNames.W.ins);
        if (insElement is null)
        {
            return changedCell;
        }

        // remove the 'ins' element that was added to 'rPr' due to the 'HSplit' operation 
        insElement.Remove();

        return changedCell;
    }

    private static void SetGridSpan(XElement cell, int colSpan)
    {
        // Creates tcPr and gridSpan as needed, in schema order, before the value is set.
        var gridSpan = cell
            .GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc)
            .GetOrCreateElementInWmlOrder(XNames.W.gridSpan, XNames.W.CT_TcPr);

        gridSpan.SetAttributeValue(XNames.W.val, colSpan);
    }

    private void AddVerticalCellMerges(XElement revisedCell, ComparisonState state)
    {
        // The vMerge values are compared as strings, and a missing side counts as null. When they
        // are equal, including both null, no revision is added.
        var leftVMerge = LeftParent == null ? null : CellUtils.GetVMerge(LeftParent.XElement.AssertNotNull());
        var rightVMerge = RightParent == null ? null : CellUtils.GetVMerge(RightParent.XElement.AssertNotNull());
        if (leftVMerge == rightVMerge)
        {
            return;
        }

        // If only the left cell is merged, the old value is recorded as vMergeOrig; otherwise the
        // right value is recorded as vMerge. Only the first four characters are kept, so "restart"
        // becomes "rest", and the value must have at least four characters.
        var attribute = rightVMerge == null
            ? new XAttribute(XNames.W.vMergeOrig, leftVMerge![..4])
            : new XAttribute(XNames.W.vMerge, rightVMerge[..4]);

        var element = new XElement(XNames.W.cellMerge, state.ConfigHelper.GetRevisionAttributes(), attribute);

        // The plain vMerge is removed from the current properties and from the old properties in
        // tcPrChange, so the merge appears only as the cellMerge revision.
        revisedCell.Element(XNames.W.tcPr)?.Element(XNames.W.vMerge)?.Remove();
        revisedCell.Element(XNames.W.tcPr)?.Element(XNames.W.tcPrChange)?.Element(XNames.W.tcPr)
            .Element(XNames.W.vMerge)
            ?.Remove();
        revisedCell.GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc)
            .InsertInWmlOrder(element, XNames.W.CT_TcPr);
    }

    /// <summary>
    /// The filler cell holds an empty paragraph and spans colSpan grid columns.
    /// </summary>
    private static XElement CreateGridSpanElement(int colSpan) =>
        new XElement(XNames.W.tc,
            new XElement(XNames.W.tcPr,
                new XElement(XNames.W.gridSpan, new XAttribute(XNames.W.val, colSpan))
            ),
            new XElement(XNames.W.p)
        );
}
