using System;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Runs asynchronous work to completion from synchronous code.
    /// </summary>
    public static class AsyncHelpers
    {
        /// <summary>
        /// Runs the task on the thread pool, away from the caller's synchronization context, and
        /// blocks until it finishes. Exceptions surface unwrapped, as they would from an await.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the task on the thread pool and blocks until it finishes.
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
