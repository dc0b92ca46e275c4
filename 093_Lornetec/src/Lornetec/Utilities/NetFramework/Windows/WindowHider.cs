using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// While the object lives, top-level windows of the given class (and title, when one is given)
    /// are looked for on a timer and hidden as they appear, e.g. Office's export progress window.
    /// Each window is handled once. Dispose stops the search and waits for a running pass.
    /// </summary>
    public class WindowHider : IDisposable
    {
        private const int SW_HIDE = 0;

        /// <summary>
        /// How often the desktop is searched for new matching windows.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(50);

        private readonly string _className;
        private readonly string _windowName;
        private readonly HashSet<IntPtr> _handled = new HashSet<IntPtr>();
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private bool _disposed;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr window, int command);

        /// <param name="className">window class to look for</param>
        /// <param name="windowName">exact title to look for; null matches any title</param>
        public WindowHider(string className, string windowName = null)
        {
            _className = className;
            _windowName = windowName;
            _timer = new Timer(_ => Poll(), null, TimeSpan.Zero, PollInterval);
        }

        /// <summary>
        /// Called once for each matching window found; hides it by default.
        /// </summary>
        protected virtual void OnWindowFound(IntPtr window)
        {
            ShowWindow(window, SW_HIDE);
        }

        private void Poll()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                IntPtr window = IntPtr.Zero;
                while ((window = FindWindowEx(IntPtr.Zero, window, _className, _windowName)) != IntPtr.Zero)
                {
                    if (_handled.Add(window))
                    {
                        OnWindowFound(window);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            using (var stopped = new ManualResetEvent(false))
            {
                if (_timer.Dispose(stopped))
                {
                    stopped.WaitOne();
                }
            }
        }
    }
}
