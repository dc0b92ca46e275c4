/*
 * Sends delegates to the dispatcher of the current WPF Application, behind IDispatcherWrapper.
 * Both Run overloads block until the delegate has finished on the dispatcher thread and return its
 * result. BeginInvoke queues the delegate, at Background priority unless told otherwise, and
 * returns at once.
 */
using System;
using Lornetec.Utilities.NetFramework.Windows;
using System.Windows;
using System.Windows.Threading;

namespace Lornetec.CompareTool;

public class DispatcherWrapper : IDispatcherWrapper
{
    public T Run<T>(Func<T> func)
    {
        return Application.Current.Dispatcher.Invoke(func);
    }

    public void Run(Action action)
    {
        Application.Current.Dispatcher.Invoke(action);
    }

    public bool CheckAccess()
    {
        return Application.Current.Dispatcher.CheckAccess();
    }

    public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Background)
    {
        Application.Current.Dispatcher.BeginInvoke(action, priority);
    }

    public void BeginInvoke<T>(Action<T> action, T arg, DispatcherPriority priority = DispatcherPriority.Background)
    {
        Application.Current.Dispatcher.BeginInvoke(action, priority, arg);
    }
}
