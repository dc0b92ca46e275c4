namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Which screen a new compare window is placed on.
/// </summary>
public enum ShellScreen
{
	/// <summary>The primary monitor.</summary>
	Primary,

	// <summary>The monitor the mouse cursor is currently on.</summary>
	Cursor
}
