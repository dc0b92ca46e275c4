using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Lornetec.Utilities.NetFramework.Extensions
{
    public static partial class WpfExtensions
    {
        /// <summary>
        /// Restores and activates the window and raises its handle to the front at once; returns
        /// whether it got the foreground. A window without a handle yet (not shown) only gets
        /// activated.
        /// </summary>
        public static bool BringToFrontNow(this Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            bool activated = window.Activate();
            var handle = new WindowInteropHelper(window).Handle;
            return handle.BringWindowHandleToFront() || activated;
        }

        /// <summary>
        /// Brings the window to the front once the dispatcher is idle, after the work that is
        /// running now could push it back.
        /// </summary>
        public static void BringToFrontDeferred(this Window window)
        {
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new System.Func<bool>(window.BringToFrontNow));
        }

        /// <summary>
        /// Brings an already shown window to the front on its own dispatcher thread; returns whether
        /// it got the foreground.
        /// </summary>
        public static bool TryToBeForeground(this Window window)
        {
            return window.Dispatcher.CheckAccess()
                ? window.BringToFrontNow()
                : window.Dispatcher.Invoke(window.BringToFrontNow);
        }
    }
}
