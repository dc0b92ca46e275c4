/*
 * Lists the outcomes of aligning table rows: matched, deleted or inserted.
 */
namespace Lornetec.Docx.Compare.Tables {
    internal enum RowOperation {
        Match,
        Delete,
        Insert
    }
}
