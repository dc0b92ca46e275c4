/*
 * Command that closes the Window passed as its parameter and ignores any other parameter,
 * including null.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Lornetec.CompareTool.CustomControls;

public class WindowCloseCommand : ICommand
{
    public WindowCloseCommand()
    {
        CanExecuteChanged += WindowMaximizeCommand_CanExecuteChanged;
    }

    private void WindowMaximizeCommand_CanExecuteChanged(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Always true and never raised as changed, so bound controls stay enabled.
    /// </summary>
    public bool CanExecute(object? parameter)
    {
        return true;
    }

    public event EventHandler? CanExecuteChanged;

    public void Execute(object? parameter)
    {
        if (parameter is Window window)
        {
            window.Close();
        }
    }
}
