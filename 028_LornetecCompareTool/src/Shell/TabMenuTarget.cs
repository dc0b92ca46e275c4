namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Which element the shell's tab menu is anchored to. See <see cref="IShellWindow.ShowTabMenu"/>.
/// </summary>
public enum TabMenuTarget
{
	/// <summary>The shell's title bar.</summary>
	TitleBar,

	/// <summary>The shell's tab-row menu.</summary>
	Tab,

	/// <summary>A free-floating popup listing all tabs.</summary>
	AllTabsPopup,

	/// <summary>A text box — its cut/copy/paste context menu.</summary>
	TextInput
}
