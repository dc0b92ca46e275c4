namespace Lornetec.ExceptionHandling
{
    using System;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Lornetec.Utilities.NetStandard.Extensions;

    /// <summary>
    /// helpers to avoid duplicating code around preventative exception handling blocks
    /// </summary>
    public static class SafetyUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SafetyUtils));

        /// <summary>
        /// Run action in try catch block and process any exceptions
        /// </summary>
        /// <param name="a"></param>
        [SecurityCritical]
        private static void DirectTryCatch(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                ProcessException(e);
            }
        }

        /// <summary>
        /// Run action in try catch block and execute exception handler on exception
        /// </summary>
        /// <param name="a"></param>
        /// <param name="e"></param>
        private static void DirectTryCatch(Action a, Action<Exception> e)
        {
            try
            {
                a();
            }
            catch (Exception exception)
            {
                e(exception);
            }
        }

        /// <summary>
        /// Common exception handling code. Reports AccessViolationExceptions separately and passes to crash handling
        /// </summary>
        /// <param name="e"></param>
        private static void ProcessException(Exception e)
        {
            // An access violation is reported twice: once through its own channel, then again with
            // the general error handling below.
            if (e is AccessViolationException avEx)
            {
                ExceptionsPubSub.Instance.RequestHandlingAccessViolation(avEx);
            }

            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
        }

        /// <summary>
        /// get a thread running the action and wrapped with exception catching.
        /// Opportunity to attach handlers, set name etc. before start
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread GetNewThreadWithExceptionCatching(Action a)
        {
            // The catch runs on the new thread, so an exception from the action is reported rather
            // than ending the process as an unhandled thread exception.
            void RunWithExceptionCatching() => DirectTryCatch(a, ProcessException);

            return new Thread(RunWithExceptionCatching);
        }

        /// <summary>
        /// get a thread running the action and wrapped with exception catching and executing a supplied exception handler if the thread fails.
        /// Opportunity to attach handlers, set name etc. before start
        /// </summary>
        /// <param name="a"></param>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public static Thread GetNewThreadWithExceptionCatching(Action a, Action<Exception> exceptionHandler)
        {
            // If the supplied handler itself throws, that exception escapes the wrapper on the new
            // thread.
            void RunWithExceptionHandlingAndCatching() => DirectTryCatch(a, exceptionHandler);

            return new Thread(RunWithExceptionHandlingAndCatching);
        }

        /// <summary>
        /// Gets a thread with exception handling that has an assigned name value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread GetNewThreadWithExceptionCatching(string name, Action a)
        {
            // Name must be set before Start; the returned thread has not been started.
            Thread newThread = GetNewThreadWithExceptionCatching(a);
            newThread.Name = name;
            return newThread;
        }

        /// <summary>
        /// Gets a thread with exception handling that has an assigned name value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="threadPriority"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread GetNewThreadWithExceptionCatching(string name, ThreadPriority threadPriority, Action a)
        {
            Thread newThread = GetNewThreadWithExceptionCatching(a);
            newThread.Name = name;
            newThread.Priority = threadPriority;
            return newThread;
        }

        /// <summary>
        /// Create a thread with exception handling and start the thread
        /// </summary>
        /// <param name="a"></param>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public static Thread StartThreadWithExceptionCatching(Action a, Action<Exception> exceptionHandler)
        {
            Thread thread = GetNewThreadWithExceptionCatching(a, exceptionHandler);
            // Only failures of Start itself are caught here; exceptions thrown by the action are
            // caught inside the thread's own wrapper.
            DirectTryCatch(thread.Start, exceptionHandler);
            return thread;
        }

        /// <summary>
        /// create a thread with exception handling and start the thread
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread StartThreadWithExceptionCatching(Action a)
        {
            Thread thread = GetNewThreadWithExceptionCatching(a);
            DirectTryCatch(thread.Start);
            return thread;
        }

        /// <summary>
        /// Create a thread with exception handling and start the thread
        /// </summary>
        /// <param name="name"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread StartThreadWithExceptionCatching(string name, Action a)
        {
            Thread thread = GetNewThreadWithExceptionCatching(name, a);
            DirectTryCatch(thread.Start);
            return thread;
        }

        /// <summary>
        /// Create a thread with exception handling and start the thread
        /// </summary>
        /// <param name="name"></param>
        /// <param name="threadPriority"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Thread StartThreadWithExceptionCatching(string name, ThreadPriority threadPriority, Action a)
        {
            Thread thread = GetNewThreadWithExceptionCatching(name, threadPriority, a);
            DirectTryCatch(thread.Start);
            return thread;
        }

        /// <summary>
        /// Executes an operation and retries it on certain exceptions.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exceptionTypes"></param>
        /// <param name="action"></param>
        /// <param name="maxRetries"></param>
        /// <param name="delay"></param>
        /// <param name="onRetry">
        /// Optional hook that is executed before each retry.
        /// If the hook fails, the error is logged and the retry still happens.
        /// </param>
        /// <returns></returns>
        public static T RetryOnException<T>(
            Type[] exceptionTypes,
            Func<T> action,
            int maxRetries = 1,
            int delay = 500,
            Action onRetry = null)
        {
            int attempt = 0;

            // Exits only by returning a result or rethrowing; maxRetries 1 means at most 2 calls,
            // e.g. attempts 1 and 2 of 2.
            while (true)
            {
                try
                {
                    attempt++;

                    T result = action();

                    if (attempt > 1)
                    {
                        Log.Info($"Successfully executed attempt {attempt} of {maxRetries + 1}.");
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // Exceptions of other types are rethrown at once without logging or delay.
                    if (!ex.GetType().IsAnyOf(exceptionTypes)) throw;

                    string logMessage = $"Exception occurred, attempt {attempt} of {maxRetries + 1}.";

                    // With maxRetries 0 or negative the first matching exception is rethrown after
                    // one log entry.
                    if (attempt <= maxRetries)
                    {
                        logMessage += $" Retrying in {delay}ms...";

                        Log.Warn(logMessage, ex);
                        // Blocks the calling thread for the whole delay.
                        Task.Delay(delay).Wait();

                        if (onRetry != null)
                        {
                            try
                            {
                                // The hook runs after the delay and before the next attempt; its
                                // failure is logged and never stops the retry.
                                onRetry();
                            }
                            catch (Exception onRetryEx)
                            {
                                Log.Warn("Error occurred when running a onRetry hook", onRetryEx);
                            }
                        }
                    }
                    else
                    {
                        Log.Warn(logMessage, ex);
                        // Rethrows the last exception, keeping its original stack trace.
                        throw;
                    }
                }
            }
        }
    }
}
