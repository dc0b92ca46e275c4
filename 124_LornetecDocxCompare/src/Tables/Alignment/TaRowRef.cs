/*
 * Locates a row by its table's id and row index, and carries its text.
 */
namespace Lornetec.Docx.Compare.Tables.Alignment
{
    internal sealed record TaRowRef(string TableId, int RowIndex, string RowText);
}
