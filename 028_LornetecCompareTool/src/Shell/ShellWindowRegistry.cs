using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Tracks the open shell (main) windows: which one is the active one (MRU), the primary shell,
/// and WinForms owner handles for modal dialogs.
/// </summary>
public sealed class ShellWindowRegistry : IShellLocator
{
    private readonly List<IShellWindow> _shells = new();
    private IShellWindow? _mostRecentlyActive;

    public IShellWindow? PrimaryShell { get; private set; }

    /// <summary>Handle to be used as a parent for modal WinForms dialogs.</summary>
    public IntPtr OwnerHwndForDialogs
    {
        get
        {
            // Falls back to the most recently active, or else the last registered, shell so a
            // dialog opened while no shell has focus still gets an owner; zero only when no shells
            // are registered.
            return (GetActiveShell()?.Shell ?? MostRecentlyActive)?.Hwnd ?? IntPtr.Zero;
        }
    }

    /// <summary>
    /// The active shell's window handle, or <c>IntPtr.Zero</c> when no shell is active. Unlike
    /// <see cref="OwnerHwndForDialogs"/>, this never falls back to a shell that has lost focus.
    /// </summary>
    public IntPtr ActiveShellHwndForDialogs => GetActiveShell()?.Shell.Hwnd ?? IntPtr.Zero;

    /// <summary>
    /// A remembered window that has since been removed is ignored in favour of the newest
    /// registration.
    /// </summary>
    public IShellWindow? MostRecentlyActive =>
        _mostRecentlyActive is not null && _shells.Contains(_mostRecentlyActive)
            ? _mostRecentlyActive
            : _shells.LastOrDefault();

    public void MarkPrimary(IShellWindow window) => PrimaryShell = window ?? throw new ArgumentNullException(nameof(window));

    public void Register(IShellWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);

        // Registering twice is a no-op, which keeps the Activated handler from being attached more
        // than once.
        if (_shells.Contains(window))
            return;

        _shells.Add(window);
        window.Activated += OnShellActivated;
    }

    public void Unregister(IShellWindow window)
    {
        ArgumentNullException.ThrowIfNull(window);
        window.Activated -= OnShellActivated;
        _shells.Remove(window);

        // Cleared so a closed window cannot be returned or kept alive through the MRU field.
        if (_mostRecentlyActive == window)
            _mostRecentlyActive = null;

        // Primary passes to the most recently active remaining shell, or null when none remain.
        if (PrimaryShell == window)
            PrimaryShell = MostRecentlyActive;
    }

    public IEnumerable<(IShellWindow Shell, MainWindowViewModel? ViewModel)> EnumerateShells()
    {
        // Snapshots the list so callers may register or unregister shells while iterating.
        return _shells.ToList().Select(shell => (Shell: shell, ViewModel: shell.ViewModel));
    }

    public IShellWindow? FindShellWindow(MainWindowViewModel? vm)
    {
        // Matches by reference; passing null finds the first shell whose view model is null.
        return _shells.FirstOrDefault(w => ReferenceEquals(w.ViewModel, vm));
    }

    public (IShellWindow Shell, MainWindowViewModel? ViewModel)? GetActiveShell()
    {
        // Returns the first active shell in registration order if more than one reports active.
        foreach (var shell in _shells)
        {
            if (shell.IsActive)
                return (shell, shell.ViewModel);
        }

        return null;
    }

    public (IShellWindow Shell, MainWindowViewModel? ViewModel)? GetActiveOrLastActiveShell()
    {
        var active = GetActiveShell();
        if (active is not null)
            return active;

        var last = _mostRecentlyActive;
        if (last is not null && _shells.Contains(last))
            return (last, last.ViewModel);

        // Unlike MostRecentlyActive, this falls back only when exactly one shell is open,
        // returning null rather than guessing among several.
        if (_shells.Count == 1)
            return (_shells[0], _shells[0].ViewModel);

        return null;
    }

    private void OnShellActivated(object? sender, EventArgs e)
    {
        if (sender is IShellWindow shell)
            _mostRecentlyActive = shell;
    }
}
