/*
 * Command that toggles the Window given as its parameter between maximized and normal, ignoring
 * any parameter that is not a Window.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Lornetec.CompareTool.CustomControls;

public class WindowMaximizeCommand : ICommand
{
    public WindowMaximizeCommand()
    {
        CanExecuteChanged += WindowMaximizeCommand_CanExecuteChanged;
    }

    private void WindowMaximizeCommand_CanExecuteChanged(object? sender, EventArgs e)
    {
    }

    public bool CanExecute(object? parameter)
    {
        return true;
    }

    public event EventHandler? CanExecuteChanged;

    public void Execute(object? parameter)
    {
        if (parameter is not Window window)
        {
            return;
        }

        // Only the Maximized state returns to Normal. A Minimized window therefore goes straight
        // to Maximized rather than being restored.
        if (window.WindowState == WindowState.Maximized)
        {
            window.WindowState = WindowState.Normal;
        }
        else
        {
            // Maximize window
            window.WindowState = WindowState.Maximized;
        }
    }
}
