/*
 * Names the left and right sides, stored as the integers 0 and 1.
 */
namespace Lornetec.Docx.RedlineSideBySide;

internal enum Side
{
    Left = 0,
    Right = 1,
}
