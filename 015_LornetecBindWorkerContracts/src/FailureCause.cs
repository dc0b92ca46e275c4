using System;
using System.Globalization;
using System.Net.Http;
using System.Text;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// The whole cause chain of an exception: each type, HRESULT and stack
/// trace, inner exceptions included.
/// </summary>
public static class FailureCause
{
    public static string Of(Exception e)
    {
        var detail = new StringBuilder();
        for (Exception? at = e; at is not null; at = at.InnerException)
        {
            // The separator goes only between links, so the outermost exception has no prefix.
            if (detail.Length > 0) detail.Append("\n--- inner ");
            // HResult as eight hex digits, e.g. -2147024894 prints as 0x80070002.
            detail.Append(at.GetType().FullName)
                .Append(CultureInfo.InvariantCulture, $" 0x{at.HResult:X8}");
            // StatusCode is null when no response arrived, which prints as "no status".
            if (at is HttpRequestException { } http)
            {
                // The status of a non-success response is the cause that
                // instructs.
                detail.Append(CultureInfo.InvariantCulture,
                    $" {http.HttpRequestError} {((int?)http.StatusCode)?.ToString(CultureInfo.InvariantCulture) ?? "no status"}");
            }
            detail.Append('\n').Append(at.StackTrace);
        }
        return detail.ToString();
    }
}
