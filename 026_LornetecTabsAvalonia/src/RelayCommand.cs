/*
 * Adapts a delegate into an ICommand that can always execute and passes each parameter straight
 * through.
 */
using System;
using System.Windows.Input;

namespace Lornetec.Tabs.Avalonia;

internal sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;

    public RelayCommand(Action<object?> execute)
    {
        _execute = execute;
    }

    /// <summary>
    /// Empty accessors discard subscriptions, so the event is never raised.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;
    public void Execute(object? parameter)
    {
        _execute(parameter);
    }
}
