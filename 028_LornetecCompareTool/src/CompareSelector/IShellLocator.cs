using System.Collections.Generic;
using System.Windows;

using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Finds open application windows and their view models, used to decide which window a new
/// comparison should target.
/// </summary>
public interface IShellLocator
{
    /// <summary>
    /// Get all Lornetec Shells (pairs of <see cref="Window"/> and view models) found.
    /// Including the ones from non shell windows.
    /// </summary>
    /// <returns> Enumeration of Shells. </returns>
    IEnumerable<(Window Window, MainWindowViewModel ViewModel)> EnumerateShells();

    /// <summary>
    /// Find the corresponding Window/Shell for a given view model. Node hierarchy is nested in Shell(window) -> [Dropzone] -> [...].
    /// If the vm is the vm of a docked tab group the window is also provided.
    /// </summary>
    /// <param name="vm"> View model to find the window/Shell for. </param>
    /// <returns> Owning Window for a <see cref="MainWindowViewModel"/> or null if not found. </returns>
    Window FindShellWindow(MainWindowViewModel vm);

    /// <summary>
    /// Get the active window and its Comparison Display in this same window.
    /// </summary>
    /// <returns> A (<see cref="Window" />, <see cref="MainWindowViewModel" />) tuple, or null if no Lornetec window is open. </returns>
    (Window Window, MainWindowViewModel ViewModel)? GetActiveShell();

    /// <summary>
    /// Get either the active window and its Comparison Display in this same window or the last active <see cref="MainWindowViewModel"/>/<see cref="Window"/> tuple.
    /// </summary>
    /// <returns> A (<see cref="Window" />, <see cref="MainWindowViewModel" />) tuple, or null if no Lornetec window is open. </returns>
    (Window Window, MainWindowViewModel ViewModel)? GetActiveOrLastActiveShell();
}
