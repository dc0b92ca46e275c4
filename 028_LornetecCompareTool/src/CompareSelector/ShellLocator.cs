/*
 * Finds open WPF windows whose DataContext is a MainWindowViewModel and chooses which of them to
 * target. EnumerateShells hooks each such window once, so that activating it records it in a weak
 * reference. That reference is cleared when the window closes. GetActiveOrLastActiveShell prefers
 * the active shell, then the remembered one if it is still listed, then a lone shell, and
 * otherwise returns null. Windows are tracked only after an enumeration has seen them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.CompareSelector;

public sealed class ShellLocator : IShellLocator
{
    /// <summary>
    /// Only the presence of a key matters here: it marks a window as hooked, and the weak keys let
    /// closed windows be collected.
    /// </summary>
    private readonly ConditionalWeakTable<Window, object?> _attachedWindows;
    private WeakReference<Window>? _lastActiveWindow;

    public ShellLocator()
    {
        _attachedWindows = new ConditionalWeakTable<Window, object?>();
    }


    public IEnumerable<(Window Window, MainWindowViewModel? ViewModel)> EnumerateShells()
    {
        var shells = Application.Current.Windows
            .OfType<Window>()
            .Where(w => w.DataContext is MainWindowViewModel)
            .Select(w => (Window: w, ViewModel: (MainWindowViewModel?)w.DataContext))
            .ToList();

        // Attach activation tracking to each shell window
        foreach (var shell in shells)
        {
            AttachTracking(shell.Window);
        }

        return shells;
    }

    private void AttachTracking(Window window)
    {
        // Check if already attached using ConditionalWeakTable
        if (_attachedWindows.TryGetValue(window, out _))
        {
            // Returning here keeps repeated enumerations from stacking more Activated and Closed
            // handlers on the same window.
            return;
        }

        // Mark as attached
        _attachedWindows.Add(window, new object());

        window.Activated += (_, _) =>
        {
            _lastActiveWindow = new WeakReference<Window>(window);
        };

        window.Closed += (_, _) =>
        {
            // Only the closing of the tracked window clears the reference; other windows closing
            // leave it alone.
            if (_lastActiveWindow != null && _lastActiveWindow.TryGetTarget(out var tracked)
                && ReferenceEquals(tracked, window))
            {
                _lastActiveWindow = null;
            }
        };
    }

    /// <summary>
    /// Matches the view model by reference and, unlike EnumerateShells, attaches no tracking.
    /// </summary>
    public Window? FindShellWindow(MainWindowViewModel vm)
    {
        return Application.Current.Windows
            .OfType<Window>()
            .FirstOrDefault(w => ReferenceEquals(w.DataContext, vm));
    }

    public (Window Window, MainWindowViewModel ViewModel)? GetActiveShell()
    {
        foreach (var shell in EnumerateShells())
        {
            if (shell.Window.IsActive)
            {
                return shell;
            }
        }

        return null;
    }

    public (Window Window, MainWindowViewModel ViewModel)? GetActiveOrLastActiveShell()
    {
        var shells = EnumerateShells().ToList();

        // 1. If there's an active window, return it
        var active = shells.FirstOrDefault(t => t.Window.IsActive);
        // FirstOrDefault on value tuples yields a default with a null Window when nothing is
        // active, and that null Window marks "not found".
        if (active.Window != null)
        {
            return active;
        }

        // 2. If we have a tracked last active window, try to return it
        if (_lastActiveWindow != null && _lastActiveWindow.TryGetTarget(out var lastActive))
        {
            var tracked = shells.FirstOrDefault(t => ReferenceEquals(t.Window, lastActive));
            if (tracked.Window != null)
            {
                return tracked;
            }
        }

        // 3. If there's exactly one window, return it
        if (shells.Count == 1)
        {
            // A lone shell is returned even if it was never activated; with two or more shells and
            // none active or remembered, the method returns null.
            return shells[0];
        }

        // 4. No unambiguous target
        return null;
    }
}
