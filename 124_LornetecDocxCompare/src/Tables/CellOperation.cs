/*
 * Lists the table cell comparison outcomes, including row edits and horizontal splits or merges.
 */
namespace Lornetec.Docx.Compare.Tables {
    internal enum CellOperation {
        Match,
        RowDelete,
        RowInsert,
        CellDelete,
        CellInsert,
        HSplit,
        HMerge
    }
}
