/*
 * Provides one shared filler cell, with empty content, span 1 and position -1, which pads short
 * rows out to the table's width.
 */
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

internal class TableBlankCell :  ICompareTableCell, IBlankCell
{
    public static TableBlankCell Instance => instance ??= new();
    private static TableBlankCell? instance;
    
    public int RowIndex => -1;
    public int ColIndex => -1;
    public int ColSpan => 1;
    public string Content => string.Empty;
}
