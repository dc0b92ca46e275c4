using System;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// Runs work on the UI thread, so view models can be used without a UI dispatcher of their own.
    /// Run blocks the caller until the UI thread has run the delegate.
    /// </summary>
    public partial interface IDispatcherWrapper
    {
        T Run<T>(Func<T> func);

        void Run(Action action);

        /// <summary>
        /// true when the calling thread is the UI thread, so the work may run directly.
        /// </summary>
        bool CheckAccess();
    }
}
