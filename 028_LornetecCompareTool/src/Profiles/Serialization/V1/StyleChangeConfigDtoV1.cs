/*
 * Version 1 combinable style-change flags; TextStyling together with FontChanges is stored as 1 +
 * 2 = 3.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
[Flags]
public enum StyleChangeConfigDtoV1
{
	None = 0,
	TextStyling = 1,
	FontChanges = 1 << 1,
	LayoutChanges = 1 << 2,
	Miscellaneous = 1 << 3,
}
