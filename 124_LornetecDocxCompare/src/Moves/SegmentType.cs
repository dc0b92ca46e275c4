/*
 * Marks a segment in move handling as a delete or an insert.
 */
namespace Lornetec.Docx.Compare.Moves {
    internal enum SegmentType {
        Delete,
        Insert
    }
}
