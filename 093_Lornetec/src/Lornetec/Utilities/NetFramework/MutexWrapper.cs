using System;
using System.Threading;

namespace Lornetec.Utilities.NetFramework
{
    /// <summary>
    /// Holds a named system mutex until disposed, so one section runs at a time across the processes that use the
    /// same name.
    /// </summary>
    public sealed class MutexWrapper : IDisposable
    {
        private readonly Mutex mutex;
        private bool released;

        private MutexWrapper(Mutex mutex)
        {
            this.mutex = mutex;
        }

        /// <summary>Waits as long as it takes for the mutex <paramref name="name"/>.</summary>
        public static bool TryAcquire(string name, out MutexWrapper? wrapper)
        {
            return TryAcquire(name, Timeout.InfiniteTimeSpan, out wrapper);
        }

        /// <summary>
        /// Waits up to <paramref name="timeout"/> for the mutex <paramref name="name"/>; false when it stays taken.
        /// A mutex left by a process that died is taken over.
        /// </summary>
        public static bool TryAcquire(string name, TimeSpan timeout, out MutexWrapper? wrapper)
        {
            var mutex = new Mutex(false, name);
            bool acquired;
            try
            {
                acquired = mutex.WaitOne(timeout);
            }
            catch (AbandonedMutexException)
            {
                acquired = true;
            }

            if (!acquired)
            {
                mutex.Dispose();
                wrapper = null;
                return false;
            }

            wrapper = new MutexWrapper(mutex);
            return true;
        }

        public void Dispose()
        {
            if (this.released)
            {
                return;
            }

            this.released = true;
            this.mutex.ReleaseMutex();
            this.mutex.Dispose();
        }
    }
}
