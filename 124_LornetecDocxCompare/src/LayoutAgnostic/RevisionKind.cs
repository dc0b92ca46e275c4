using Lornetec.Xml;
using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// A tracked-revision wrapper kind: insertions (<c>w:ins</c>) and deletions
/// (<c>w:del</c>).
/// </summary>
///
/// <remarks>
/// The two kinds differ in the wrapper element, the run text element and the
/// table cell mark they use.
/// Flow code takes a <see cref="RevisionKind"/> rather than assuming one side.
/// </remarks>
internal sealed record RevisionKind(
    XName Mark,
    XName TextName,
    XName CellMark
)
{
    /// <summary>A wrapper of kind insertion (<c>w:ins</c>).</summary>
    public static readonly RevisionKind Insertion = new(
        Mark: ins,
        TextName: t,
        CellMark: cellIns
    );

    /// <summary>A wrapper of kind deletion (<c>w:del</c>).</summary>
    public static readonly RevisionKind Deletion = new(
        Mark: del,
        TextName: delText,
        CellMark: cellDel
    );

    /// <summary>
    /// Only the wrapper element is compared, so any kind built with del as its mark counts as a
    /// deletion, whatever its text or cell names.
    /// </summary>
    public bool IsDeletion => Mark == del;
}
