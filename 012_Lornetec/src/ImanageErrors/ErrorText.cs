namespace ImanageErrors;

using System.Net;

internal static class ErrorText
{
    /// <summary>
    /// The status code with its name, for example "404 NotFound"; an undefined code prints as its
    /// number twice.
    /// </summary>
    internal static string GetHTTPStatusDescription(int httpStatus) => $"{httpStatus} {(HttpStatusCode)httpStatus}";
}
