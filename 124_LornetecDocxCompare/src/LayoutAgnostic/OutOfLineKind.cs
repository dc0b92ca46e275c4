/*
 * Lists the body and out-of-line content kinds, plus two move-atom roles: shared or unique.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic {
    internal enum OutOfLineKind {
        Body,
        Footnote,
        Endnote,
        TextBox,
        Comment,
        Diagram
    }

    internal enum MoveAtomRole {
        Shared,
        Unique
    }
}
