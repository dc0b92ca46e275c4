using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

/// <summary>
/// A cell of the table adapter handed to the table diff: a real cell, a dummy cell covering a
/// spanned column, or a blank padding cell.
/// </summary>
public interface ICompareTableCell : ICell
{
}
