using System;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareMessaging
{
    /// <summary>
    /// Wraps task failures in a SideException so a caller awaiting both sides can tell which
    /// document failed.
    /// </summary>
    public static class SideExceptionExtensions
    {
        /// <summary>
        /// Any exception, cancellation included, is rethrown as a SideException carrying the side;
        /// the original becomes the inner exception.
        /// </summary>
        private static async Task<T> WithSideExceptions<T>(this Task<T> sideTask, Side side)
        {
            try
            {
                return await sideTask;
            }
            catch (Exception ex)
            {
                // The original stack trace stays reachable through the inner exception.
                throw new SideException(side, ex);
            }
        }

        /// <summary>
        /// Executes the task, wrapping any exceptions in a <see cref="SideException"/> enclosing <see cref="Side.Left"/>.
        /// </summary>
        /// <returns>A new task that represents the completion of the specified task and being wrapped by a <see cref="SideException"/>, if one occurred.</returns>
        public static async Task<TResult> WithLeftSideExceptions<TResult>(this Task<TResult> sideTask) =>
            await sideTask.WithSideExceptions(Side.Left);

        /// <summary>
        /// Executes the task, wrapping any exceptions in a <see cref="SideException"/> enclosing <see cref="Side.Right"/>.
        /// </summary>
        /// <returns>A new task that represents the completion of the specified task and being wrapped by a <see cref="SideException"/>, if one occurred.</returns>
        public static async Task<TResult> WithRightSideExceptions<TResult>(this Task<TResult> sideTask) =>
            await sideTask.WithSideExceptions(Side.Right);

        // As an untyped task doesn't derive from a Task of <code>void</code>, but rather just Task,
        // we can't use a generic here, unfortunately.
        private static async Task WithSideExceptions(this Task sideTask, Side side)
        {
            // Same wrapping as the generic version, for tasks with no result.
            try
            {
                await sideTask;
            }
            catch (Exception ex)
            {
                throw new SideException(side, ex);
            }
        }
    }
}
