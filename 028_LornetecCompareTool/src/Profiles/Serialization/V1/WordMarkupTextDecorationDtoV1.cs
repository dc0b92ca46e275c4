/*
 * Version 1 text decorations with implicit values from None at 0 to DoubleStrikethrough at 6.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V1;

[Serializable]
public enum WordMarkupTextDecorationDtoV1
{
	None,
	Bold,
	Italic,
	Underline,
	Strikethrough,
	DoubleUnderline,
	DoubleStrikethrough
}
