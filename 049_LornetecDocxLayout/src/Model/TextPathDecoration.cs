/*
 * Bit flags, so Underline | LineThrough gives 3 for both decorations.
 */
namespace Lornetec.Docx.Layout.Model;

[System.Flags]
internal enum TextPathDecoration
{
    None = 0,
    Underline = 1,
    LineThrough = 2,
}
