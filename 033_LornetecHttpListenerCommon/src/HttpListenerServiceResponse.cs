/*
 * Holds the outcome of a service call as immutable flags that can only be built through the three
 * factory methods.
 */
namespace Lornetec.HttpListener.Common
{
    public sealed class HttpListenerServiceResponse
    {
        /// <summary>
        /// Success is worked out from ErrorMessage rather than stored. CreateSuccess and
        /// CreateRunning both report true, and so does CreateError given a null or empty message.
        /// </summary>
        public bool Success => string.IsNullOrEmpty(ErrorMessage);
        public bool IsRunning { get; private init; }
        public string ErrorMessage { get; private init; } = string.Empty;

        public static HttpListenerServiceResponse CreateSuccess()
        {
            return new HttpListenerServiceResponse();
        }

        public static HttpListenerServiceResponse CreateRunning()
        {
            return new HttpListenerServiceResponse
            {
                IsRunning = true
            };
        }

        public static HttpListenerServiceResponse CreateError(string error)
        {
            return new HttpListenerServiceResponse
            {
                ErrorMessage = error
            };
        }
    }
}
