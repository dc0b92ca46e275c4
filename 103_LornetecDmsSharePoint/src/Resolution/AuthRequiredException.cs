using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Thrown when the home account for a tenant prefix cannot complete a silent
/// Graph call. Carries the classified auth failure.
/// </summary>
public sealed class AuthRequiredException : Exception
{
    public AuthFailureReason Reason { get; }

    public AuthRequiredException(string message)
        : base(message)
    {
        // The message-only constructor leaves the reason at its default value, so callers cannot
        // tell it apart from an explicitly classified failure with that value.
        Reason = default;
    }

    public AuthRequiredException(AuthFailureReason reason, string message, Exception? inner = null)
        : base(message, inner)
    {
        Reason = reason;
    }
}
