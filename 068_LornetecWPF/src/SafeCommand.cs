using System;
using System.Windows.Input;

using Lornetec.ExceptionHandling;

namespace Lornetec.WPF
{
    /// <summary>
    ///     A specialized variant of <c>ICommand</c> that has more safety checks
    ///     and utilities.
    ///
    /// Preexisting concrete implementations of this interface include:
    ///     - RelayCommand
    ///     - DelegateCommand
    ///
    /// ...etc.
    /// </summary>
    public class SafeCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        ///     A more strongly-typed constructor with a unit object input parameter.
        /// </summary>
        public SafeCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        ///     A command with no parameter that can always execute.
        /// </summary>
        public SafeCommand(Action execute)
            : this(_ => execute(), _ => true)
        {
        }

        /// <summary>
        ///     A command with no parameter, enabled while <paramref name="canExecute"/> returns true.
        /// </summary>
        public SafeCommand(Action execute, Func<bool> canExecute)
            : this(_ => execute(), _ => canExecute())
        {
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            try
            {
                // Exceptions from the action are handed to the shared handler rather than
                // propagating into the binding or input system.
                _execute(parameter);
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            try
            {
                // A throwing predicate disables the command instead of crashing the requery pass.
                return _canExecute(parameter);
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return false;
            }
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            // CommandManager raises RequerySuggested on focus and input changes, so CanExecute is
            // polled without manual notification.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        ///     Creates a new SafeCommand that executes this SafeCommand, followed
        ///     by a separate Action.
        /// </summary>
        public SafeCommand AndThen(Action action)
        {
            return new SafeCommand(
                o =>
                {
                    // The chained command calls the raw delegates, so an exception from the first
                    // step skips the second one and is caught only once, by the outer Execute.
                    _execute(o);
                    action();
                },
                o => _canExecute(o)
            );
        }

        /// <summary>
        ///     Creates a new SafeCommand that executes this SafeCommand, followed
        ///     by a separate action with the same parameter.
        /// </summary>
        public SafeCommand AndThen(Action<object> action)
        {
            return new SafeCommand(
                o =>
                {
                    _execute(o);
                    action(o);
                },
                o => _canExecute(o)
            );
        }

        /// <summary>
        ///     Creates a new SafeCommand that executes this SafeCommand, followed
        ///     by a separate SafeCommand with the same parameter.
        /// </summary>
        public SafeCommand AndThen(SafeCommand safeCommand)
        {
            return new SafeCommand(
                o =>
                {
                    _execute(o);
                    safeCommand._execute(o);
                },
                o => _canExecute(o) && safeCommand._canExecute(o)
            );
        }
    }
}
