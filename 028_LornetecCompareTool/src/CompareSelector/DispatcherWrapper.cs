/*
 * Routes delegates onto the WPF application's UI thread through Application.Current.Dispatcher:
 * Run blocks until the delegate finishes and returns its result, while BeginInvoke queues it
 * without waiting.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CompareSelector {
    public class DispatcherWrapper : IDispatcherWrapper {

        public T Run<T>(Func<T> a) {
            return Application.Current.Dispatcher.Invoke(a);
        }

        public void Run(Action a) {
            Application.Current.Dispatcher.Invoke(a);
        }

        /// <summary>
        /// Defaults to Background priority, so queued work runs after input and rendering.
        /// </summary>
        public void BeginInvoke(Action a,
            DispatcherPriority priority = DispatcherPriority.Background)
        {
            Application.Current.Dispatcher.BeginInvoke(a, priority);
        }

        public void BeginInvoke<T>(Action<T> a, T arg,
            DispatcherPriority priority = DispatcherPriority.Background)
        {
            Application.Current.Dispatcher.BeginInvoke(a, priority, arg);
        }
    }
}
