namespace Lornetec.CompareTool.Services.VersionOrdering;

// <summary>Which grid column a side runs down.</summary>
public enum GridColumn
{
	// <summary>The Original column.</summary>
	Left,

	// <summary>The Revised column.</summary>
	Right,
}
