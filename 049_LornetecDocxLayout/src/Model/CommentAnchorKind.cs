/*
 * Three comment anchor kinds: range start, range end and reference.
 */
namespace Lornetec.Docx.Layout.Model;

internal enum CommentAnchorKind
{
    RangeStart = 0,
    RangeEnd = 1,
    Reference = 2,
}
