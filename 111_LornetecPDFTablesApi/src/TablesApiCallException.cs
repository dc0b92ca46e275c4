/*
 * Exception that wraps a failed Tables API call; TablesApiClient builds one around the original
 * error and reports it without throwing it.
 */
using System;

namespace Lornetec.PDF.TablesApi
{
    /// <summary>
    /// Failure to call Tables API server
    /// </summary>
    public class TablesApiCallException : Exception
    {
        public TablesApiCallException(string message) : base(message)
        {
        }

        public TablesApiCallException()
        {
        }

        public TablesApiCallException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public override string StackTrace
        {
            get
            {
                // A wrapper that was never thrown has no stack trace of its own, so the inner
                // exception's trace is reported instead.
                return string.IsNullOrWhiteSpace(base.StackTrace) && InnerException != null ?
                    InnerException.StackTrace :
                    base.StackTrace;
            }
        }
    }
}
