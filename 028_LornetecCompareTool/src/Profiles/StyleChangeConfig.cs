/*
 * Combinable style-change flags; for example, TextStyling with LayoutChanges is 1 + 4 = 5.
 */
using System;

namespace Lornetec.CompareTool.Profiles;

[Serializable]
[Flags]
public enum StyleChangeConfig
{
	None = 0,
	TextStyling = 1,
	FontChanges = 1 << 1,
	LayoutChanges = 1 << 2,
	Miscellaneous = 1 << 3,
}
