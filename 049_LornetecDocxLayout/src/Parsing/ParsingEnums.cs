/*
 * Parsing enums; each first member (None, None, AcrossStyleChain) is zero and is the default.
 */
namespace Lornetec.Docx.Layout.Parsing;

internal enum LabelRevision
{
    None,
    Inserted,
    Deleted,
}

internal enum RevisionKind
{
    None,
    Insert,
    Delete,
    MoveFrom,
    MoveTo,
}

internal enum StyleMergeMethod
{
    AcrossStyleChain,
    DirectStyling,
}
