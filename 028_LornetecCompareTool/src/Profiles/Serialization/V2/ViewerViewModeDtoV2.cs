/*
 * Version 2 viewer layouts with explicit values 0 to 5, as in version 1.
 */
using System;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

[Serializable]
public enum ViewerViewModeDtoV2
{
	SideBySide = 0,
	SingleDocument = 1,
	Inline = 2,
	ThreePane = 3,
	WorkbookInline = 4,
	SlidesInline = 5
}
