using Lornetec.Identity;
using Lornetec.Utilities.NetStandard;

using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// The cloud steps of the pipeline: an https URL resolved to its drive item through Graph, and a
/// file inside a OneDrive sync root resolved through the cloud URL its root maps to.
/// </summary>
public sealed partial class FileResolver
{
    /// <summary>
    /// Resolves a file under a known sync root: the local path is mapped to its cloud URL and that
    /// URL is resolved; the local path and sync state are kept on the result. When the cloud
    /// cannot be reached but the local copy is fully hydrated, the local snapshot is returned with
    /// the cloud URL as its reference.
    /// </summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromLocalSyncAsync(
        string localPath,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        // A path the catalog cannot map (root removed since classification) is an ordinary local file.
        if (!_syncRoots.TryMapLocalToUrl(localPath, out var webUrl, out _) || webUrl is null)
        {
            return await ResolveFromLocalPathAsync(localPath).ConfigureAwait(false);
        }

        var info = ReadLocalInfo(localPath);
        var cloud = await ResolveFromHttpsUrlAsync(webUrl.AbsoluteUri, authContext, retryFormEncodedSpaces: false, ct).ConfigureAwait(false);
        if (cloud is Result<ResolvedFile, ResolutionFailureReason>.Success success)
        {
            return Success(success.Value with { LocalPath = localPath, SyncState = info.SyncState });
        }

        if (info.SyncState == LocalSyncState.Hydrated)
        {
            Log.Info("[sharepoint.resolver.local_sync.snapshot] cloud resolution failed; using the hydrated local copy");
            return Success(ResolvedFileFromLocalSnapshot(localPath, webUrl, info));
        }

        return cloud;
    }

    /// <summary>
    /// Resolves an https SharePoint / OneDrive URL to its drive item. A fully hydrated personal
    /// file is answered from its sync root without a cloud call.
    /// </summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromHttpsUrlAsync(
        string url,
        IdentityAuthContext authContext,
        bool retryFormEncodedSpaces,
        CancellationToken ct)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var webUrl))
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, "Malformed URL", url);
        }

        var hydrated = TryResolveFromHydratedPersonalPath(webUrl, Truncate(url));
        if (hydrated is not null)
        {
            return Success(hydrated);
        }

        ShareResolveResult graphResult;
        try
        {
            var (result, _) = await ResolveAsyncWithHotPathRetryAsync(webUrl, authContext, retryFormEncodedSpaces, ct).ConfigureAwait(false);
            graphResult = result;
        }
        catch (TenantRoutingAmbiguousException ex)
        {
            return FailureFor(ResolutionFailureReason.TenantRoutingAmbiguous, ex.Message, url, ex);
        }
        catch (AuthRequiredException ex)
        {
            return FailureFor(ResolutionFailureReason.AuthRequired, ex.Message, url, ex);
        }
        catch (ODataError ex)
        {
            return FromGraphODataError<ResolvedFile>(ex, url);
        }

        if (graphResult.Item is null)
        {
            return FailureFor(ResolutionFailureReason.NotFound, "URL did not resolve to a drive item", url);
        }

        return ResolveFromDriveItem(
            graphResult.Item,
            localPath: null, syncState: LocalSyncState.Unknown,
            inputForTelemetry: url, versionId: null,
            homeAccountId: graphResult.RoutedHomeAccountId);
    }

    /// <summary>
    /// Asks Graph for the drive item behind <paramref name="webUrl"/> and returns it with the URL that
    /// answered. Personal (OneDrive for Business) URLs go to the my-drive path resolver, never to
    /// /shares; other URLs go to /shares, with the my-drive path lookup as the fallback when
    /// /shares fails. When nothing is found and <paramref name="retryFormEncodedSpaces"/> is set,
    /// a URL whose spaces came form-encoded ('+') is tried once more with '%20'.
    /// </summary>
    private async Task<(ShareResolveResult Result, Uri Url)> ResolveAsyncWithHotPathRetryAsync(
        Uri webUrl,
        IdentityAuthContext authContext,
        bool retryFormEncodedSpaces,
        CancellationToken ct)
    {
        var url = webUrl.OriginalString;
        ShareResolveResult result;
        if (PersonalSiteUrl.IsPersonalHost(webUrl))
        {
            result = await _graph.ResolveMyDrivePathAsync(webUrl, authContext, ct).ConfigureAwait(false);
        }
        else
        {
            try
            {
                result = await _graph.ResolveByUrlAsync(webUrl, authContext, ct).ConfigureAwait(false);
            }
            catch (ODataError sharesError)
            {
                var fallback = await TryResolveMyDrivePathAsync(webUrl, authContext, sharesError, ct).ConfigureAwait(false);
                if (fallback is null)
                {
                    throw;
                }
                result = fallback.Value;
            }
        }

        if (result.Item is null && retryFormEncodedSpaces && url.Contains('+'))
        {
            var respaced = url.Replace("+", "%20");
            Log.Info("[sharepoint.resolver.form_encoded_spaces.retry] " + Truncate(url));
            return await ResolveAsyncWithHotPathRetryAsync(new Uri(respaced), authContext, retryFormEncodedSpaces: false, ct).ConfigureAwait(false);
        }

        return (result, webUrl);
    }
}
