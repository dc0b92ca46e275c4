/*
 * Each glyph flag is a distinct power of two in a ushort, so flags combine with bitwise OR; None
 * means no flag is set.
 */
using System;

namespace Lornetec.Bind.Text;

[Flags]
public enum GlyphFlags : ushort
{
    None = 0,
    Invisible = 1,
    OverdrawFolded = 2,
    UnreadableFont = 4,
    OutsideCropBox = 8,
    OffLayer = 16,
    Ocr = 32,
}
