/*
 * Version 1 viewer layouts with explicit values 0 to 5, so reordering members does not change the
 * stored numbers.
 */
namespace Lornetec.CompareTool.Profiles.Serialization.V1;

public enum ViewerViewModeDtoV1
{
	SideBySide = 0,
	SingleDocument = 1,
	Inline = 2,
	ThreePane = 3,
	WorkbookInline = 4,
	SlidesInline = 5,
}
