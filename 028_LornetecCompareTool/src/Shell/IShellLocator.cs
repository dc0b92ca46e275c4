using System.Collections.Generic;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Resolves the open comparison shells. There is no 1:1 relationship between MainWindowViewModel and shell now that
/// several shells can be open, so any caller that needs the shell, or the shell in the foreground, needs an
/// explicit lookup.
/// </summary>
public interface IShellLocator
{
	// <summary>Enumerates the live shells and each one's MainWindowViewModel, for cross-shell scans.</summary>
	IEnumerable<(IShellWindow Shell, MainWindowViewModel ViewModel)> EnumerateShells();

	/// <param name="vm">The view model whose host shell to find.</param>
	/// <returns>The shell hosting it, or null when the view model is not in any shell's hierarchy.</returns>
	IShellWindow? FindShellWindow( MainWindowViewModel vm );

	/// <returns>The active shell paired with its view model, or null when there is none.</returns>
	(IShellWindow Shell, MainWindowViewModel ViewModel)? GetActiveShell();

	/// <returns>The active or last active shell paired with its view model, or null when no shell exists.</returns>
	(IShellWindow Shell, MainWindowViewModel ViewModel)? GetActiveOrLastActiveShell();
}
