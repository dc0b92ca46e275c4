using System;
using System.Threading.Tasks;

namespace Lornetec.Dms.Windows.SharePoint
{
    /// <summary>
    /// Resolution of a native parent window handle for SharePoint's sign-in dialogs with a
    /// bounded wait.
    ///
    /// On the UI thread the handle is read directly. Otherwise the read is handed to
    /// <c>hop</c>; if it does not complete within the timeout a warning is logged and
    /// <see cref="IntPtr.Zero"/> is returned, so the dialog is left unowned instead of the
    /// application hanging.
    /// </summary>
    public static class ParentWindowResolve
    {
        /// <summary>
        /// Returns the handle from read, or IntPtr.Zero on timeout; warn also receives
        /// timeoutSubject in its message.
        /// </summary>
        public static IntPtr BoundedResolve(Func<IntPtr> read, Func<Func<IntPtr>, Task<IntPtr>> hop, Func<bool> isOnUiThread, TimeSpan timeout, Action<string> warn, string timeoutSubject)
        {
            if (read == null) throw new ArgumentNullException(nameof(read));
            if (hop == null) throw new ArgumentNullException(nameof(hop));
            if (isOnUiThread == null) throw new ArgumentNullException(nameof(isOnUiThread));
            if (warn == null) throw new ArgumentNullException(nameof(warn));

            if (isOnUiThread())
            {
                // Hopping to the dispatcher from its own thread would wait on itself until the
                // timeout.
                return read(); // owner and caller are the same thread — cannot block ourselves
            }

            var task = hop(read);

            // A fault inside hop surfaces here or at Result wrapped in an AggregateException
            // rather than being logged.
            if (!task.Wait(timeout))
            {
                warn($"{timeoutSubject} exceeded {timeout.TotalSeconds:F1}s (UI thread blocked); " +
                     "leaving the dialog unowned");
                // The queued read is not cancelled and may still run later; its result is
                // discarded.
                return IntPtr.Zero;
            }

            return task.Result;
        }
    }
}
