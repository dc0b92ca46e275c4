using System;
using System.Windows.Threading;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// The queued variant takes a WPF <see cref="DispatcherPriority"/>, so it exists only in the
    /// Windows build.
    /// </summary>
    public partial interface IDispatcherWrapper
    {
        /// <summary>
        /// Queues the action without waiting for it.
        /// </summary>
        void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Background);
    }
}
