/*
 * Version 2 style-change flags with the same bits as version 1, so LayoutChanges combined with
 * Miscellaneous is 4 + 8 = 12.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
[Flags]
public enum StyleChangeConfigDtoV2
{
	None = 0,
	TextStyling = 1,
	FontChanges = 1 << 1,
	LayoutChanges = 1 << 2,
	Miscellaneous = 1 << 3,
}
