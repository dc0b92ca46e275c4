using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms
{
    /// <summary>
    /// Async-local scope flag controlling whether DMS may initiate interactive sign-in.
    /// Default is false: background and unclassified paths must not prompt for auth.
    /// Foreground paths enable it by wrapping their work in <see cref="AllowSignIn"/>.
    /// </summary>
    public static class DmsSignInScope
    {
        /// <summary>
        /// AsyncLocal values flow into awaited continuations and child tasks but changes made
        /// inside those never flow back, so a scope cannot leak upward to callers.
        /// </summary>
        private static readonly AsyncLocal<bool> s_allowSignIn = new AsyncLocal<bool>();

        /// <summary>
        /// True only within an <see cref="AllowSignIn"/> scope on the current async flow.
        /// </summary>
        public static bool IsSignInAllowed => s_allowSignIn.Value;

        /// <summary>
        /// Enables interactive sign-in until the returned scope is disposed
        /// (restoring the previous value, so scopes nest correctly).
        /// </summary>
        public static System.IDisposable AllowSignIn()
        {
            // Capturing the prior value lets disposal restore an outer scope's true rather than
            // forcing false, so nested scopes unwind correctly.
            bool previous = s_allowSignIn.Value;
            s_allowSignIn.Value = true;
            return new RestoreScope(previous);
        }

        /// <summary>
        /// Runs <paramref name="work"/> inside an <see cref="AllowSignIn"/> scope on a thread pool thread.
        /// </summary>
        public static Task RunAllowingSignIn(System.Action work)
        {
            // Task.Run copies the caller's async context, so the flag is set inside the delegate
            // to grant permission to the pool work regardless of the caller's state.
            return Task.Run(() =>
            {
                using (AllowSignIn())
                {
                    work();
                }
            });
        }

        /// <summary>
        /// Runs <paramref name="work"/> inside an <see cref="AllowSignIn"/> scope on a thread pool thread.
        /// </summary>
        public static Task<T> RunAllowingSignIn<T>(System.Func<T> work)
        {
            return Task.Run(() =>
            {
                using (AllowSignIn())
                {
                    return work();
                }
            });
        }

        /// <summary>
        /// Runs the asynchronous <paramref name="work"/> inside an <see cref="AllowSignIn"/> scope on a
        /// thread pool thread.
        /// </summary>
        public static Task<T> RunAllowingSignIn<T>(System.Func<System.Threading.Tasks.Task<T>> work)
        {
            return Task.Run(() =>
            {
                using (AllowSignIn())
                {
                    // The scope is disposed when work returns its task, not when it completes;
                    // continuations still see true only because they captured the context while it
                    // was set.
                    return work();
                }
            });
        }

        private sealed class RestoreScope : System.IDisposable
        {
            private readonly bool _previous;

            public RestoreScope(bool previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                // Disposing twice just rewrites the same saved value; disposing out of nesting
                // order restores whichever value that scope captured.
                s_allowSignIn.Value = _previous;
            }
        }
    }
}
