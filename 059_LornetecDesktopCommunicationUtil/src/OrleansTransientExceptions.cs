using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lornetec.DesktopCommunicationUtils
{
    /// <summary>
    /// Provides helper functionality for suppressing temporary issues that could occur while Orleans attempt to heal.
    /// </summary>
    public static class OrleansTransientExceptions
    {
        /// <summary>
        /// Matched by full type name, so this class needs no compile-time reference to the Orleans
        /// runtime types.
        /// </summary>
        private static readonly string[] _knownExceptionNames =
        {
            "Orleans.Runtime.SiloUnavailableException",
            "Orleans.Runtime.OrleansMessageRejectionException"
        };

        /// <summary>
        /// If the given event args indicate a transient issue that could occur while Orleans attempt to heal,
        /// suppress the event's exception and return true; otherwise, return false.
        /// </summary>
        public static bool TrySuppress(UnobservedTaskExceptionEventArgs e)
        {
            if (!IsTransient(e.Exception))
            {
                return false;
            }

            // Marking the exception observed stops the unobserved-task handler from escalating it.
            e.SetObserved();
            return true;
        }

        /// <summary>
        /// An aggregate counts as transient only when it is non-empty and every flattened inner
        /// exception is transient; an empty aggregate is not transient.
        /// </summary>
        public static bool IsTransient(Exception ex)
            => ex is AggregateException ae ? ae.Flatten().InnerExceptions is { Count: > 0 } inners && inners.All(IsTransientCore) : IsTransientCore(ex);

        private static bool IsTransientCore(Exception e)
        {
            if (Array.IndexOf(_knownExceptionNames, e.GetType().FullName) >= 0)
            {
                return true;
            }

            // Only timeouts whose message contains this exact ordinal phrase qualify; any other
            // timeout is treated as a real failure.
            return e is TimeoutException && (e.Message?.Contains("did not arrive on time", StringComparison.Ordinal) ?? false);
        }
    }
}
