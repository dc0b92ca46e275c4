/*
 * Bit flags for style-change categories; for example, TextStyling | LayoutChanges gives 5.
 */
using System;

namespace Lornetec.CompareRunner;

[Flags]
public enum StyleChangeConfig
{
    None = 0,
    TextStyling = 1,
    FontChanges = 2,
    LayoutChanges = 4,
    Miscellaneous = 8,
}
