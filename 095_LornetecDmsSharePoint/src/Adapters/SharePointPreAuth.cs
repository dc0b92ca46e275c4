using System.Threading.Tasks;
using Lornetec.Dms.SharePoint;

namespace Lornetec.Dms.SharePoint.Adapters;

internal readonly record struct SharePointPreAuthResult(
    SharePointPreAuthStatus Status,
    string? ErrorMessage)
{
    /// <summary>
    /// One shared instance is enough because the struct is readonly and holds no message.
    /// </summary>
    public static readonly SharePointPreAuthResult Authenticated =
        new(SharePointPreAuthStatus.Authenticated, null);

    public static SharePointPreAuthResult Cancelled() =>
        new(SharePointPreAuthStatus.Cancelled, null);

    /// <summary>
    /// Only this factory sets ErrorMessage; Authenticated and Cancelled always carry null.
    /// </summary>
    public static SharePointPreAuthResult Failed(string message) =>
        new(SharePointPreAuthStatus.Failed, message);
}

internal enum SharePointPreAuthStatus
{
    Authenticated = 0,
    Cancelled = 1,
    Failed = 2,
}

/// <summary>
/// Runs the SharePoint sign-in ahead of use and maps the outcome of
/// <see cref="ISharePointService.Authorize"/> to a <see cref="SharePointPreAuthResult"/>.
/// </summary>
/// <remarks>
/// A <see cref="SharePointCancelled"/> response maps to a cancelled result and a
/// <see cref="SharePointFailure"/> to a failed result carrying its message.
/// Exceptions thrown by the service are not caught here.
/// </remarks>
internal static class SharePointPreAuth
{
    public static async Task<SharePointPreAuthResult> EnsureAuthenticatedAsync(
        ISharePointService sharePointService,
        bool isBackgroundJob = false)
    {
        // ConfigureAwait(false) resumes off the caller's context, so this method must not touch UI
        // state after the await.
        ISharePointResponse response = await sharePointService
#pragma warning disable CA2016 // No CancellationToken is passed here deliberately; this is a pre-auth step, not a cancellable operation.
            .Authorize(isBackgroundJob)
#pragma warning restore CA2016
            .ConfigureAwait(continueOnCapturedContext: false);

        // Order matters: a response typed as SharePointCancelled or SharePointFailure maps by its
        // type first, so Succeeded is read only for other response types. One that is neither and
        // has Succeeded false still yields a failed result with a fixed message.
        return response switch
        {
            SharePointCancelled => SharePointPreAuthResult.Cancelled(),
            SharePointFailure failure => SharePointPreAuthResult.Failed(failure.ErrorMessage),
            _ when response.Succeeded => SharePointPreAuthResult.Authenticated,
            _ => SharePointPreAuthResult.Failed(
                "SharePoint sign-in did not succeed."),
        };
    }
}
