/*
 * Four outcome values, Exact through Dropped, with explicit integer values zero to three.
 */
namespace Lornetec.Docx.RedlineSideBySide;

internal enum AlignmentOutcome
{
    Exact = 0,
    CaseInsensitive = 1,
    Aligned = 2,
    Dropped = 3,
}
