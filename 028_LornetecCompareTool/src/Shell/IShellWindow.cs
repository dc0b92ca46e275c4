using System;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Abstraction over one comparison window so callers need not know the UI toolkit.
/// </summary>
public interface IShellWindow
{
	IntPtr Hwnd { get; }

	MainWindowViewModel ViewModel { get; }

	bool IsActive { get; }

	void Activate();

	/// <summary>
	/// Close returns nothing, while CloseAsync reports through its result whether the close went
	/// ahead.
	/// </summary>
	void Close();
	
	Task<bool> CloseAsync();

	void CloseSelectedTab();

	/// <summary>
	/// Returns false when there was no closed tab to restore.
	/// </summary>
	bool RestoreLastClosedTab();

	// <summary> Opens the shell's tab menu. </summary>
	void ShowTabMenu();

	/// <summary>
	/// Raised after the shell has been activated.
	/// </summary>
	event EventHandler? Activated;

	/// <summary>
	/// Raised after the shell has closed.
	/// </summary>
	event EventHandler? Closed;
}
