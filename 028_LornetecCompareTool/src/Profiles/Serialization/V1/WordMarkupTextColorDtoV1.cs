/*
 * Version 1 markup text colours, numbered implicitly from Auto at 0 to VintageGreen at 21.
 * Inserting a member renumbers every member after it.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum WordMarkupTextColorDtoV1
{
	Auto,
	Black,
	Blue,
	Turquoise,
	BrightGreen,
	Pink,
	Red,
	Yellow,
	White,
	DarkBlue,
	Teal,
	Green,
	Violet,
	DarkRed,
	DarkYellow,
	Gray50,
	Gray25,
	ClassicBlue,
	ClassicRed,
	ClassicGreen,
	LeafGreen,
	VintageGreen
}
