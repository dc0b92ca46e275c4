using System;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public static class ExceptionProcessingExtensions
    {
        /// <summary>
        /// Hands the exception to the common crash handling, as SafetyUtils does: an access violation
        /// is also reported through its own channel.
        /// </summary>
        public static void ProcessException(this Exception e)
        {
            if (e is AccessViolationException avEx)
            {
                ExceptionsPubSub.Instance.RequestHandlingAccessViolation(avEx);
            }

            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
        }
    }
}
