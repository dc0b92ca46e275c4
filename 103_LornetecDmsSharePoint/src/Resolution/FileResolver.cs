/*
 * Turns a local path, file URI, wrapped link or SharePoint or OneDrive URL into a ResolvedFile, or
 * into a typed failure reason. The public ResolveAsync classifies the input against the current
 * sync roots and dispatches on that classification. Wrapper forms are unwrapped and fed back
 * through the private ResolveAsync with a depth counter: file URIs, safelinks, Office URI schemes,
 * mapped WebDAV drives and followed short links. Terminal forms go to the local-file, WebDAV,
 * version-URL or Graph-backed resolvers. Most results built here pass through Success and
 * FailureFor, which bump a telemetry counter and log; FromGraphODataError builds its failures
 * directly. Shared state is the injected sync-root catalog, the Graph resolver and one static
 * HttpClient used for short links.
 */
using System.Runtime.InteropServices;

using System.Net;

using System.Reflection;
using System.Text;

using Lornetec.Identity;
using Lornetec.Utilities.NetStandard;

using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;

using Lornetec.Dms.SharePoint.Auth;

using log4net;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Top-level pipeline. Classifies an input path or URL and returns a
/// <see cref="ResolvedFile"/> for the durable identity callers should use,
/// or a structured <see cref="ResolutionFailureReason"/> on failure.
/// </summary>
public sealed partial class FileResolver : IFileResolver
{
    /// <summary>
    /// Highest depth the private ResolveAsync will process. The first call is depth 0 and each
    /// unwrap adds one, so a call that reaches depth 6 fails as Unrecognised instead of recursing
    /// further.
    /// </summary>
    private const int MaxUnwrapDepth = 5;

    /// <summary>
    /// Resolved from the static initializer's declaring type, so the logger is named for
    /// FileResolver.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// One client shared by every resolver instance and every call, used only to follow short-link
    /// redirects, so its pooled connections are reused across calls.
    /// </summary>
    private static readonly HttpClient ShortLinkClient = CreateShortLinkClient();

    private static HttpClient CreateShortLinkClient()
    {
        // The handler follows redirects itself, up to five hops, so FollowShortLinkAsync only has
        // to read the final request URI.
        var handler = new SocketsHttpHandler
        {
            // Recycle pooled connections every 5 min so DNS changes are picked up.
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 5,
        };
        // The ten-second timeout bounds a short-link follow apart from the caller's token. When it
        // fires, the cancellation is not the caller's, and FollowShortLinkAsync returns null
        // instead of rethrowing.
        var client = new HttpClient(handler, disposeHandler: true)
        {
            Timeout = TimeSpan.FromSeconds(10),
        };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Lornetec/1.0");
        return client;
    }

    /// <summary>
    /// Supplies the sync roots used for classification and maps personal-site URLs to local paths
    /// for the hydrated fallback.
    /// </summary>
    private readonly IOneDriveSyncRootCatalog _syncRoots;
    /// <summary>
    /// Graph-backed lookups used for drive ids, list items and personal-drive paths.
    /// </summary>
    private readonly IGraphShareResolver _graph;

    /// <summary>
    /// Both dependencies are required; a null one throws ArgumentNullException at construction
    /// rather than failing on first use.
    /// </summary>
    public FileResolver(IOneDriveSyncRootCatalog syncRoots, IGraphShareResolver graph)
    {
        _syncRoots = syncRoots ?? throw new ArgumentNullException(nameof(syncRoots));
        _graph = graph ?? throw new ArgumentNullException(nameof(graph));
    }

    /// <summary>
    /// Entry point for a raw input, which starts the recursion at depth 0. Any UriFormatException,
    /// FormatException or ArgumentException thrown anywhere inside, nested unwraps included,
    /// becomes an Unrecognised failure that carries the exception. Other exceptions, such as
    /// cancellation, propagate to the caller.
    /// </summary>
    public async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveAsync(
        string input,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        try
        {
            return await ResolveAsync(input, authContext, depth: 0, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is UriFormatException or FormatException or ArgumentException)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, "Malformed URL or path: " + ex.Message, input, ex);
        }
    }

    /// <summary>
    /// Classifies one input and dispatches it, and wrapper forms recurse with depth + 1. A safelink
    /// around a file URI that points at a mapped-drive path therefore uses three levels. Empty or
    /// whitespace input, and depth above MaxUnwrapDepth, fail before any classification.
    /// </summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveAsync(
        string input,
        IdentityAuthContext authContext,
        int depth,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, "Empty input", input);
        }
        if (depth > MaxUnwrapDepth)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised,
                $"Resolution recursion exceeded {MaxUnwrapDepth} unwraps; aborting.", input);
        }

        // The current set of sync roots is fetched on every call and passed to the classifier
        // together with the input.
        var classification = PathClassifier.Classify(input, _syncRoots.GetAll());
        // Truncate cuts the input to 120 characters before logging, so long URLs stay short in the
        // log.
        Log.Debug($"[sharepoint.resolver.classified] input={Truncate(input)} classification={classification}");

        switch (classification)
        {
            case PathClassification.LocalWorkOneDrive:
            case PathClassification.LocalPersonalOneDrive:
            case PathClassification.LocalKfmRedirected:
                // All three local OneDrive kinds share one sync-aware resolver, which is not given
                // the depth counter.
                return await ResolveFromLocalSyncAsync(input, authContext, ct).ConfigureAwait(false);

            case PathClassification.LocalPlain:
                // A drive letter mapped to a WebDAV share is promoted to its DavWWWRoot UNC form.
                var davBase = TryConvertDevicePathToDavUnc(input);
                // A null result means the drive is not WebDAV-backed or the device lookup failed.
                // The path is then read from disk as an ordinary file.
                if (davBase is not null)
                {
                    Telemetry.SharePointCounters.IncResolverMappedDrivePromoted();
                    Log.Info($"[sharepoint.resolver.mapped_drive.promoted] {Truncate(input)} -> {Truncate(davBase)}");
                    // The UNC form goes back through classification at the next depth.
                    return await ResolveAsync(davBase, authContext, depth + 1, ct).ConfigureAwait(false);
                }
                return await ResolveFromLocalPathAsync(input).ConfigureAwait(false);

            case PathClassification.Untitled:
                return FailureFor(ResolutionFailureReason.NotSaved, "Document has not been saved", input);

            case PathClassification.FileUri:
                // Reclassifying the decoded local path means a file URI that points into a sync
                // root or a mapped drive is handled like the equivalent plain path.
                if (!Uri.TryCreate(input, UriKind.Absolute, out var fileUri))
                    return FailureFor(ResolutionFailureReason.Unrecognised, "Malformed file:// URI", input);
                return await ResolveAsync(
                    Uri.UnescapeDataString(fileUri.LocalPath), authContext, depth + 1, ct).ConfigureAwait(false);

            case PathClassification.OutlookSafeLink:
                // The safelink's url parameter is the real target. A safelink without one is
                // rejected rather than treated as a generic https URL.
                var inner = ExtractSafeLinkUrl(input);
                if (inner is null)
                    return FailureFor(ResolutionFailureReason.Unrecognised, "Malformed Outlook safelink", input);
                Telemetry.SharePointCounters.IncResolverSafelinkUnwrapped();
                Log.Info("[sharepoint.resolver.safelink.unwrapped] " + Truncate(input));
                return await ResolveAsync(inner, authContext, depth + 1, ct).ConfigureAwait(false);

            case PathClassification.OfficeUriScheme:
                // The embedded URL is resolved at the next depth, so an Office URI that wraps a
                // safelink unwraps twice.
                var unwrapped = ExtractUnwrappedUrlFromOfficeUri(input);
                if (unwrapped is null)
                    return FailureFor(ResolutionFailureReason.Unrecognised, "Office URI scheme without an unwrappable URL", input);
                Telemetry.SharePointCounters.IncResolverOfficeUriUnwrapped();
                Log.Info("[sharepoint.resolver.office_uri.unwrapped] " + Truncate(input));
                return await ResolveAsync(unwrapped, authContext, depth + 1, ct).ConfigureAwait(false);

            // Sharing links and plain SharePoint URLs use the https resolver with the
            // form-encoded-space retry enabled; the WebDAV and personal OneDrive paths pass false
            // for that flag.
            case PathClassification.SharePointSharingLink:
            case PathClassification.SharePointUrl:
                return await ResolveFromHttpsUrlAsync(input, authContext, retryFormEncodedSpaces: true, ct).ConfigureAwait(false);

            case PathClassification.WebDavUnc:
                return await ResolveFromWebDavUncAsync(input, authContext, ct).ConfigureAwait(false);

            case PathClassification.PersonalOneDriveLink:
                // Depth is passed on because a followed short link re-enters ResolveAsync.
                return await ResolveFromPersonalOneDriveAsync(input, authContext, depth, ct).ConfigureAwait(false);

            case PathClassification.SharePointVersionUrl:
                return await ResolveFromVersionUrlAsync(input, authContext, ct).ConfigureAwait(false);

            // Content kinds that are recognised but not supported fail as Unrecognised, each with
            // its own message for the caller.
            case PathClassification.RejectLoop:
                return FailureFor(ResolutionFailureReason.Unrecognised,
                    "Loop components are not supported by Lornetec comparison", input);

            case PathClassification.RejectStream:
                return FailureFor(ResolutionFailureReason.Unrecognised,
                    "Stream videos are not comparable as documents", input);

            case PathClassification.RejectWhiteboard:
                return FailureFor(ResolutionFailureReason.Unrecognised,
                    "Whiteboard files are not comparable as documents", input);

            case PathClassification.RejectListsItem:
                return FailureFor(ResolutionFailureReason.Unrecognised,
                    "SharePoint Lists items are rows, not documents", input);

            case PathClassification.ProtectedViewTemp:
                // Protected View temporary copies are read from disk directly, skipping the
                // mapped-drive promotion done for LocalPlain.
                return await ResolveFromLocalPathAsync(input).ConfigureAwait(false);

            default:
                // No specific classification: route http(s) URLs to the HTTPS resolution path;
                // everything else is unrecognised.
                if (Uri.TryCreate(input, UriKind.Absolute, out var unknownUri)
                    && (unknownUri.Scheme == Uri.UriSchemeHttp || unknownUri.Scheme == Uri.UriSchemeHttps))
                {
                    return await ResolveFromHttpsUrlAsync(input, authContext, retryFormEncodedSpaces: true, ct).ConfigureAwait(false);
                }
                return FailureFor(ResolutionFailureReason.Unrecognised, "Unrecognised input", input);
        }
    }

    /// <summary>Returns the decoded <c>url</c> query parameter of an Outlook safelink.</summary>
    private static string? ExtractSafeLinkUrl(string input)
    {
        if (!Uri.TryCreate(input, UriKind.Absolute, out var uri))
        {
            return null;
        }
        foreach (var pair in uri.Query.TrimStart('?').Split('&'))
        {
            var eq = pair.IndexOf('=');
            if (eq >= 0 && pair.AsSpan(0, eq).Equals("url", StringComparison.OrdinalIgnoreCase))
            {
                return Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
        return null;
    }

    /// <summary>Returns the last http(s) URL in the '|'-separated payload of an Office URI scheme.</summary>
    private static string? ExtractUnwrappedUrlFromOfficeUri(string input)
    {
        // Everything after the first colon is the payload, so the scheme name is dropped. A
        // missing colon, or nothing after it, gives null.
        var colon = input.IndexOf(':');
        if (colon < 0 || colon == input.Length - 1)
        {
            return null;
        }
        var segments = input.Substring(colon + 1).Split('|');
        for (var i = segments.Length - 1; i >= 0; i--)
        {
            var candidate = segments[i].TrimEnd('|');
            if (candidate.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || candidate.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return Uri.UnescapeDataString(candidate);
            }
        }
        return null;
    }

    /// <summary>
    /// Resolves an item already known by drive and item id, optionally pinned to a version. Every
    /// exception is caught and mapped: auth problems to AuthRequired, Graph OData errors through
    /// FromGraphODataError, anything else to Unrecognised. The telemetry input is driveId/itemId.
    /// </summary>
    public async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromDriveIdsAsync(
        string driveId,
        string itemId,
        string? versionId,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        try
        {
            var item = await _graph.ResolveByDriveIdsAsync(driveId, itemId, versionId, authContext, ct).ConfigureAwait(false);
            // A null item from Graph is NotFound. A found item carries no local path and an
            // Unknown sync state, and the version id and the preferred home account pass straight
            // through.
            if (item is null)
            {
                return FailureFor(ResolutionFailureReason.NotFound, "Drive item not found", $"{driveId}/{itemId}");
            }

            return ResolveFromDriveItem(
                item,
                localPath: null, syncState: LocalSyncState.Unknown,
                inputForTelemetry: $"{driveId}/{itemId}",
                versionId: versionId,
                homeAccountId: authContext.PreferredAccountHomeId);
        }
        catch (AuthRequiredException ex)
        {
            return FailureFor(ResolutionFailureReason.AuthRequired, ex.Message, $"{driveId}/{itemId}", ex);
        }
        catch (ODataError ex)
        {
            return FromGraphODataError<ResolvedFile>(ex, $"{driveId}/{itemId}");
        }
        catch (Exception ex)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, ex.Message, $"{driveId}/{itemId}", ex);
        }
    }

    /// <summary>
    /// Same shape as ResolveFromDriveIdsAsync, but the lookup is by list URL and item id. The home
    /// account comes from the Graph resolver's routing, and ambiguous tenant routing gets its own
    /// failure reason. The telemetry input is listUrl#listItemId.
    /// </summary>
    public async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromListItemAsync(
        string listUrl,
        string listItemId,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        try
        {
            var resolution = await _graph.ResolveByListItemAsync(listUrl, listItemId, authContext, ct).ConfigureAwait(false);
            if (resolution.Item is null)
            {
                return FailureFor(ResolutionFailureReason.NotFound, "List item not found", $"{listUrl}#{listItemId}");
            }

            return ResolveFromDriveItem(
                resolution.Item,
                localPath: null, syncState: LocalSyncState.Unknown,
                inputForTelemetry: $"{listUrl}#{listItemId}",
                versionId: null,
                homeAccountId: resolution.RoutedHomeAccountId);
        }
        catch (TenantRoutingAmbiguousException ex)
        {
            return FailureFor(ResolutionFailureReason.TenantRoutingAmbiguous, ex.Message, $"{listUrl}#{listItemId}", ex);
        }
        catch (AuthRequiredException ex)
        {
            return FailureFor(ResolutionFailureReason.AuthRequired, ex.Message, $"{listUrl}#{listItemId}", ex);
        }
        catch (ODataError ex)
        {
            return FromGraphODataError<ResolvedFile>(ex, $"{listUrl}#{listItemId}");
        }
        catch (Exception ex)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, ex.Message, $"{listUrl}#{listItemId}", ex);
        }
    }

    /// <summary>
    /// Parses a _vti_history URL into a version id and the plain document URL, resolves the plain
    /// URL, then pins the version onto the result.
    /// </summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromVersionUrlAsync(
        string input,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        // An unpinned URL of null counts as a parse failure even when TryParse returns true.
        if (!VtiHistoryUrl.TryParse(input, out var versionId, out var unpinned) || unpinned is null)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised,
                "Malformed or missing _vti_history segments", input);
        }

        ShareResolveResult graphResult;
        try
        {
            // Only routing, auth and OData exceptions are mapped here; any other exception leaves
            // this method.
            var (result, _) = await ResolveAsyncWithHotPathRetryAsync(
                unpinned, authContext, retryFormEncodedSpaces: true, ct).ConfigureAwait(false);
            graphResult = result;
        }
        catch (TenantRoutingAmbiguousException ex)
        {
            return FailureFor(ResolutionFailureReason.TenantRoutingAmbiguous, ex.Message, input, ex);
        }
        catch (AuthRequiredException ex)
        {
            return FailureFor(ResolutionFailureReason.AuthRequired, ex.Message, input, ex);
        }
        catch (ODataError ex)
        {
            return FromGraphODataError<ResolvedFile>(ex, input);
        }

        var item = graphResult.Item;
        // Both an item id and a parent drive id are required. This is stricter than
        // ResolveFromDriveItem, which would fall back to empty ids.
        if (item is null || string.IsNullOrEmpty(item.Id) || string.IsNullOrEmpty(item.ParentReference?.DriveId))
        {
            return FailureFor(ResolutionFailureReason.NotFound,
                "Could not resolve unpinned URL to a DriveItem", input);
        }

        Telemetry.SharePointCounters.IncResolverVersionPinned();
        Log.Info("[sharepoint.resolver.version_pinned] versionId=" + versionId);

        return ResolveFromDriveItem(
            item,
            localPath: null, syncState: LocalSyncState.Unknown,
            inputForTelemetry: input, versionId: versionId,
            homeAccountId: graphResult.RoutedHomeAccountId);
    }

    /// <summary>
    /// Builds a ResolvedFile from disk metadata alone. Drive and item ids are empty, the given URI
    /// is the reference, and the version and home account are null.
    /// </summary>
    private static ResolvedFile ResolvedFileFromLocalSnapshot(string localPath, Uri referenceUri, LocalSnapshotInfo info)
    {
        return new ResolvedFile(
            string.Empty,
            string.Empty,
            referenceUri,
            Path.GetFileName(localPath),
            info.ETag,
            info.LastModified,
            localPath,
            info.SyncState,
            null,
            null);
    }

    /// <summary>Resolves an ordinary local file from its on-disk metadata.</summary>
    private static Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromLocalPathAsync(
        string localPath)
    {
        // The existence check comes before ReadLocalInfo, so a missing file is reported as
        // NotFound rather than as a NotSynced snapshot.
        if (!File.Exists(localPath))
        {
            return Task.FromResult<Result<ResolvedFile, ResolutionFailureReason>>(
                FailureFor(ResolutionFailureReason.NotFound, "Local file does not exist", localPath));
        }
        var info = ReadLocalInfo(localPath);
        // A file still marked as a placeholder has no usable content, so it is
        // reported as Offline rather than returned.
        if (info.SyncState == LocalSyncState.Placeholder)
        {
            return Task.FromResult<Result<ResolvedFile, ResolutionFailureReason>>(
                FailureFor(ResolutionFailureReason.Offline,
                    "File is a OneDrive placeholder and could not be hydrated (offline or outside a known sync root).",
                    localPath));
        }
        // A plain local file has no web URL, so its own file URI is the reference and the drive
        // and item ids stay empty. The work is synchronous, so every result is wrapped in a
        // completed task.
        var fileUri = FileUriFromPath(localPath);
        return Task.FromResult<Result<ResolvedFile, ResolutionFailureReason>>(
            Success(new ResolvedFile(
                DriveId: string.Empty,
                ItemId: string.Empty,
                WebUrl: fileUri,
                DisplayName: Path.GetFileName(localPath),
                ETag: info.ETag,
                LastModified: info.LastModified,
                LocalPath: localPath,
                SyncState: info.SyncState)));
    }

    /// <summary>
    /// Resolves a consumer OneDrive link; when that fails for a short link, follows the redirect
    /// and resolves the destination instead.
    /// </summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromPersonalOneDriveAsync(
        string url,
        IdentityAuthContext authContext,
        int depth,
        CancellationToken ct)
    {
        // The link is first resolved as given, without the form-encoded-space retry, and any
        // success returns at once.
        var result = await ResolveFromHttpsUrlAsync(url, authContext, retryFormEncodedSpaces: false, ct).ConfigureAwait(false);
        if (result is Result<ResolvedFile, ResolutionFailureReason>.Success)
        {
            return result;
        }
        // Redirect following applies only to parseable URLs on the two consumer OneDrive hosts.
        // Anything else keeps the original failure.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var shortUri))
        {
            return result;
        }
        if (!IsConsumerOneDriveHost(shortUri.Host))
        {
            return result;
        }

        var target = await FollowShortLinkAsync(shortUri, ct).ConfigureAwait(false);
        // A failed follow, or a redirect that ends on the same URL, keeps the original failure,
        // since there is nothing new to resolve.
        if (target is null || target.AbsoluteUri == shortUri.AbsoluteUri)
        {
            return result;
        }
        // A destination outside the Microsoft host list is not resolved. It becomes an
        // Unrecognised failure whose message points at a network proxy.
        if (!IsMicrosoftHost(target.Host))
        {
            Log.Warn("Short-link redirect landed on non-Microsoft host " + target.Host + "; likely proxy block");
            return FailureFor(ResolutionFailureReason.Unrecognised,
                "Short link could not be followed (network proxy may be blocking the destination)", url);
        }

        Telemetry.SharePointCounters.IncResolverShortLinkFollowed();
        Log.Info($"[sharepoint.resolver.shortlink.followed] {shortUri.Host} -> {target.Host}");
        // The destination is reclassified at the next depth, so repeated short-link redirects are
        // bounded by MaxUnwrapDepth.
        return await ResolveAsync(target.AbsoluteUri, authContext, depth + 1, ct).ConfigureAwait(false);
    }

    private static bool IsConsumerOneDriveHost(string host)
    {
        // Exact host match only: 1drv.ms and onedrive.live.com qualify, their subdomains do not.
        return host.Equals("1drv.ms", StringComparison.OrdinalIgnoreCase)
            || host.Equals("onedrive.live.com", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsMicrosoftHost(string host)
    {
        // Accepts SharePoint hosts, any host ending in .onedrive.com or .live.com, and 1drv.ms.
        // onedrive.live.com passes through the .live.com suffix.
        return SharePointUrls.IsSharePointHost(host)
            || host.EndsWith(".onedrive.com", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".live.com", StringComparison.OrdinalIgnoreCase)
            || host.Equals("1drv.ms", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Follows the redirects of a short link and returns the final URL, or null on failure.</summary>
    private static async Task<Uri?> FollowShortLinkAsync(Uri shortUrl, CancellationToken ct)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, shortUrl);
            // Completing at headers means the body is not read. After automatic redirects, the
            // response's request message holds the last URL requested.
            using var response = await ShortLinkClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            return response.RequestMessage?.RequestUri;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only the caller's own cancellation propagates. A timeout from the client's
            // ten-second limit fails this filter, so it is logged and turned into null below.
            throw;
        }
        catch (Exception ex)
        {
            Log.Warn($"Short-link follow failed for {shortUrl.Host}: {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Maps a drive-letter path on a WebDAV-mapped drive to its <c>\\server\DavWWWRoot\...</c> UNC form.
    /// </summary>
    private static string? TryConvertDevicePathToDavUnc(string path)
    {
        // Only drive-letter paths such as Z:\docs\a.docx qualify, and the two-character device
        // name, Z: here, is the one queried.
        if (path.Length < 3 || path[1] != ':')
        {
            return null;
        }
        var drive = path.Substring(0, 2);
        try
        {
            var target = new StringBuilder(260);
            // QueryDosDevice writes the device target into the 260-character buffer and returns 0
            // on failure, which means no promotion.
            if (NativeDevice.QueryDosDevice(drive, target, (uint)target.Capacity) == 0)
            {
                return null;
            }
            var device = target.ToString();
            var davIndex = device.IndexOf("DavWWWRoot", StringComparison.OrdinalIgnoreCase);
            if (davIndex < 0)
            {
                return null;
            }
            // Only the path segment just before DavWWWRoot is kept as the server; the rest of the
            // UNC comes from the input path. For a device target ending in \srv\DavWWWRoot and
            // input Z:\docs\a.docx, the result is \\srv\DavWWWRoot\docs\a.docx.
            var prefix = device.Substring(0, davIndex).TrimEnd('\\');
            var lastSeparator = prefix.LastIndexOf('\\');
            if (lastSeparator < 0)
            {
                return null;
            }
            var server = prefix.Substring(lastSeparator + 1);
            var rest = path.Substring(2);
            return "\\\\" + server + "\\DavWWWRoot" + rest;
        }
        catch
        {
            // Any failure, the native call included, means no promotion, and the caller treats the
            // path as plain.
            return null;
        }
    }

    /// <summary>Looks the URL up as a path in the user's own drive after /shares failed.</summary>
    private async Task<ShareResolveResult?> TryResolveMyDrivePathAsync(
        Uri webUrl,
        IdentityAuthContext authContext,
        ODataError sharesError,
        CancellationToken ct)
    {
        // An empty result and any exception other than cancellation both return null, so the
        // caller keeps reporting the original /shares error. sharesError only feeds the log lines.
        try
        {
            var result = await _graph.ResolveMyDrivePathAsync(webUrl, authContext, ct).ConfigureAwait(false);
            if (result.Item is null)
            {
                Log.Debug($"Personal-drive path fallback found nothing for {webUrl.Host}{webUrl.AbsolutePath}; surfacing /shares error {sharesError.ResponseStatusCode}");
                return null;
            }
            Log.Info($"Personal-drive path fallback resolved {webUrl.Host}{webUrl.AbsolutePath} after /shares returned {sharesError.ResponseStatusCode}");
            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown whatever its source, unlike the short-link follow, which
            // filters on the caller's token.
            throw;
        }
        catch (Exception ex)
        {
            Log.Warn($"Personal-drive path fallback failed for {webUrl.Host}: {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>Personal-drive hydrated-fallback. Don't hit the cloud when the sync root already has what we need.</summary>
    private ResolvedFile? TryResolveFromHydratedPersonalPath(Uri webUrl, string inputForTelemetry)
    {
        // Only personal-site URLs that map into a known sync root qualify, and only when the local
        // copy is fully hydrated. Placeholders, missing files and unreadable files all fall
        // through to null.
        if (!PersonalSiteUrl.IsPersonalHost(webUrl)) return null;
        if (!_syncRoots.TryMapUrlToLocal(webUrl, out var localPath, out _)
            || string.IsNullOrEmpty(localPath))
        {
            return null;
        }

        var info = ReadLocalInfo(localPath);
        if (info.SyncState != LocalSyncState.Hydrated) return null;

        Telemetry.SharePointCounters.IncResolverHydratedFallback();
        Log.Info($"[sharepoint.resolver.hydrated_fallback] {inputForTelemetry} host=" + webUrl.Host);
        // The web URL stays the reference identity, while the ETag, timestamp and sync state come
        // from disk; drive and item ids are empty.
        return ResolvedFileFromLocalSnapshot(localPath, webUrl, info);
    }

    /// <summary>Rewrites a WebDAV UNC path as an https URL and resolves that.</summary>
    private async Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromWebDavUncAsync(
        string unc,
        IdentityAuthContext authContext,
        CancellationToken ct)
    {
        var trimmed = unc.TrimStart('\\');
        var davIndex = trimmed.IndexOf("DavWWWRoot", StringComparison.OrdinalIgnoreCase);
        if (davIndex < 0)
        {
            return FailureFor(ResolutionFailureReason.Unrecognised, "Malformed WebDAV UNC", unc);
        }
        var hostPart = trimmed.Substring(0, davIndex).TrimEnd('\\');
        var relativePath = trimmed.Substring(davIndex + "DavWWWRoot".Length).TrimStart('\\').Replace('\\', '/');
        // @SSL is removed ignoring case, and the scheme is https whether or not the UNC carried
        // that marker.
        var host = hostPart.Replace("@SSL", "", StringComparison.OrdinalIgnoreCase).TrimEnd('\\');
        // Escaping each segment on its own keeps the slashes while encoding spaces and reserved
        // characters inside names.
        var escapedPath = string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString));
        var httpsUrl = "https://" + host + "/" + escapedPath;
        return await ResolveFromHttpsUrlAsync(httpsUrl, authContext, retryFormEncodedSpaces: false, ct).ConfigureAwait(false);
    }

    private static Uri FileUriFromPath(string localPath)
    {
        // Backslashes become forward slashes and the host is empty, giving a file-scheme URI for
        // the local path.
        return new UriBuilder("file", string.Empty) { Path = localPath.Replace('\\', '/') }.Uri;
    }

    /// <summary>
    /// Prefers the item's absolute WebUrl as the reference identity and falls back to the local
    /// path's file URI. When neither exists, it fails as MissingIdentity. Missing Graph fields
    /// become empty strings, and a missing modified time becomes DateTimeOffset.MinValue.
    /// </summary>
    private static Result<ResolvedFile, ResolutionFailureReason> ResolveFromDriveItem(
        DriveItem item,
        string? localPath,
        LocalSyncState syncState,
        string? inputForTelemetry = null,
        string? versionId = null,
        string? homeAccountId = null)
    {
        Uri? referenceUri = null;
        if (!string.IsNullOrEmpty(item.WebUrl) && Uri.TryCreate(item.WebUrl, UriKind.Absolute, out var webUri))
        {
            referenceUri = webUri;
        }
        else if (localPath is not null)
        {
            referenceUri = FileUriFromPath(localPath);
        }

        if (referenceUri is null)
        {
            return FailureFor(ResolutionFailureReason.MissingIdentity,
                "Resolved file has no WebUrl and no local path; cannot build a usable identity.", inputForTelemetry);
        }

        return Success(new ResolvedFile(
            item.ParentReference?.DriveId ?? string.Empty,
            item.Id ?? string.Empty,
            referenceUri,
            item.Name ?? string.Empty,
            item.ETag ?? string.Empty,
            item.LastModifiedDateTime ?? DateTimeOffset.MinValue,
            localPath,
            syncState,
            versionId,
            homeAccountId));
    }

    /// <summary>Local file metadata snapshot.</summary>
    private readonly record struct LocalSnapshotInfo(string ETag, DateTimeOffset LastModified, LocalSyncState SyncState);

    /// <summary>A share resolution together with the URL it was resolved from.</summary>
    private readonly record struct GraphUrlResolution(ShareResolveResult Share, Uri ResolvedUrl);

    /// <summary>Snapshot from local metadata; Hydrated requires non-placeholder reparse state.</summary>
    private static LocalSnapshotInfo ReadLocalInfo(string localPath)
    {
        // Never throws: any exception yields an Unknown snapshot with an empty ETag, and a file
        // that does not exist yields NotSynced.
        try
        {
            var fi = new FileInfo(localPath);
            if (!fi.Exists)
            {
                return new LocalSnapshotInfo(string.Empty, DateTimeOffset.MinValue, LocalSyncState.NotSynced);
            }
            var attrs = fi.Attributes;
            // Offline or recall-on-data-access marks a placeholder; a hydrated file that only
            // keeps the reparse point, or a symlink, is reported as Hydrated.
            const FileAttributes RecallOnDataAccess = (FileAttributes)0x00400000;
            var isPlaceholder = attrs.HasFlag(FileAttributes.Offline)
                             || attrs.HasFlag(RecallOnDataAccess);
            var state = isPlaceholder ? LocalSyncState.Placeholder : LocalSyncState.Hydrated;
            // No native eTag is available for a local path; approximate with size+mtime.
            var eTag = $"\"{fi.Length}-{fi.LastWriteTimeUtc.Ticks}\"";
            // A 1024-byte file gets a quoted ETag of the form "1024-<UTC write ticks>", so a
            // change in either size or write time changes it. The same UTC write time becomes
            // LastModified.
            return new LocalSnapshotInfo(eTag, fi.LastWriteTimeUtc, state);
        }
        catch
        {
            return new LocalSnapshotInfo(string.Empty, DateTimeOffset.MinValue, LocalSyncState.Unknown);
        }
    }

    /// <summary>Graph OData to resolver reason, plus "not exists" markers when SharePoint omits an odata code.</summary>
    private static Result<T, ResolutionFailureReason> FromGraphODataError<T>(ODataError odataError, string input)
    {
        // Prefers the message in the OData error body and falls back to the exception's own
        // message.
        var msg = odataError.Error?.Message ?? odataError.Message;
        // Not-found is tested first, so a 403 whose message carries 0x80070002 still becomes
        // NotFound. After that, 401 and 403 map to AccessDenied and everything else to
        // Unrecognised. These failures skip FailureFor, so no failure counter is bumped here.
        if (IsItemGoneOrUriAbsent(odataError))
        {
            return Result.Fail<T, ResolutionFailureReason>(ResolutionFailureReason.NotFound, msg,
                input, odataError);
        }
        if (odataError.ResponseStatusCode is 401 or 403)
        {
            return Result.Fail<T, ResolutionFailureReason>(
                ResolutionFailureReason.AccessDenied,
                msg, input, odataError);
        }
        return Result.Fail<T, ResolutionFailureReason>(
            ResolutionFailureReason.Unrecognised, msg, input, odataError);
    }

    /// <summary>True when Graph reports the item as missing.</summary>
    private static bool IsItemGoneOrUriAbsent(ODataError odataError) => odataError.ResponseStatusCode == (int)HttpStatusCode.NotFound
            || string.Equals(odataError.Error?.Code, "itemNotFound", StringComparison.OrdinalIgnoreCase)
            || LooksLikeWinHttp2147024894(odataError.Error?.Message)
            || LooksLikeWinHttp2147024894(odataError.Message);

    /// <summary>
    /// True when the message carries 0x80070002 ("file not found").
    /// </summary>
    private static bool LooksLikeWinHttp2147024894(string? message)
    {
        // A null message counts as no match. The hex code is searched as plain text, ignoring
        // case.
        return message?.Contains("0x80070002", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static Result<ResolvedFile, ResolutionFailureReason>.Success Success(ResolvedFile file)
    {
        // Every success built here is counted and logged with its ids; local results log empty
        // ids.
        Telemetry.SharePointCounters.IncResolverSucceeded();
        Log.Info($"[sharepoint.resolver.succeeded] driveId={file.DriveId} itemId={file.ItemId}");
        return new Result<ResolvedFile, ResolutionFailureReason>.Success(file);
    }

    private static Result<ResolvedFile, ResolutionFailureReason>.Failure FailureFor(
        ResolutionFailureReason reason, string message, string? input = null, Exception? cause = null)
    {
        // The cast on the first arm gives the switch a tuple type of Action and string. Reasons
        // without their own counter, such as AuthRequired or Offline, fall to the generic counter
        // and tag.
        var (counter, tag) = reason switch
        {
            ResolutionFailureReason.NotSaved => ((Action)Telemetry.SharePointCounters.IncResolverFailedNotSaved,  "sharepoint.resolver.failed.not_saved"),
            ResolutionFailureReason.AccessDenied => (Telemetry.SharePointCounters.IncResolverFailedAccessDenied, "sharepoint.resolver.failed.access_denied"),
            ResolutionFailureReason.NotFound => (Telemetry.SharePointCounters.IncResolverFailedNotFound,  "sharepoint.resolver.failed.not_found"),
            ResolutionFailureReason.Unrecognised => (Telemetry.SharePointCounters.IncResolverFailedUnrecognised, "sharepoint.resolver.failed.unrecognised"),
            _ => (Telemetry.SharePointCounters.IncResolverFailedOther, "sharepoint.resolver.failed"),
        };
        // The counter and the warning fire when the Failure is built, so every call counts even if
        // the caller discards the result.
        counter();
        Log.Warn($"[{tag}] reason={reason} message={message}");
        return new Result<ResolvedFile, ResolutionFailureReason>.Failure(reason, message, input, cause);
    }

    /// <summary>
    /// Strings over 120 characters become their first 117 characters plus "...", so a 200-character
    /// URL is logged as exactly 120 characters.
    /// </summary>
    private static string Truncate(string s) => s.Length <= 120 ? s : string.Concat(s.AsSpan(0, 117), "...");
}
