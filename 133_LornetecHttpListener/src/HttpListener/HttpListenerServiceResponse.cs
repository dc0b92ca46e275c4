/*
 * Reports the outcome of a host start request as a running flag plus error text, built only
 * through the internal factories below.
 */
namespace Lornetec.HttpListener.HttpListener
{
    public sealed class HttpListenerServiceResponse
    {
        /// <summary>
        /// Success depends only on the error text, so Empty also counts as successful.
        /// </summary>
        public bool Success => string.IsNullOrEmpty(ErrorMessage);


        public bool IsRunning { get; private init; }

        public string ErrorMessage { get; private init; } = string.Empty;

        internal static HttpListenerServiceResponse Empty() => new HttpListenerServiceResponse();
        internal static HttpListenerServiceResponse Running() => new HttpListenerServiceResponse { IsRunning = true };
        internal static HttpListenerServiceResponse Error(string message) => new HttpListenerServiceResponse { ErrorMessage = message };
    }
}
