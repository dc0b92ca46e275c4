using System;
using System.IO;
using System.Net;

namespace Lornetec.CompareMessaging.Messages
{
    internal static class WebExceptionExtensions
    {
        /// <summary>
        /// The body of the response that came with the error, or null when there was no response
        /// or its body could not be read.
        /// </summary>
        public static string? GetResponseBody(this WebException exception)
        {
            var response = exception.Response;
            if (response == null)
                return null;

            try
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                        return null;

                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is NotSupportedException || e is WebException)
            {
                return null;
            }
        }
    }
}
