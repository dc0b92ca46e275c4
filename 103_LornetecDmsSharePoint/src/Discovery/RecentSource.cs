using Lornetec.Dms.SharePoint.Auth;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Third discovery source: <c>GET /me/drive/recent</c> returns files this user has
/// <em>touched</em> — so every <c>DriveItem</c> exposes its hosting site via
/// <c>parentReference.siteId</c>. Dedup by <c>siteId</c>, keep the most-recent
/// <c>LastModifiedDateTime</c>. Capped at <see cref="SiteDiscoveryOptions.PerSourceMaxItems"/>.
/// </summary>
/// <remarks>
/// Per-file reported URLs are converted to site-root form by stripping the
/// <c>.../sites/&lt;name&gt;/Library/.../file.docx</c> tail down to
/// <c>.../sites/&lt;name&gt;</c>. Falls back to the raw file URL if the shape is unexpected.
/// </remarks>
public sealed class RecentSource : ISiteDiscoverySource
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IGraphClientFactory _clientFactory;

    public RecentSource(IGraphClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public DiscoverySource Source => DiscoverySource.Recent;

    public bool IsApplicable(SiteDiscoveryOptions options) => true;

    /// <summary>
    /// Streams one <see cref="DiscoveredSite"/> per distinct <c>siteId</c> found across the
    /// caller's recent files, newest first. Stops once the source's configured
    /// <c>PerSourceMaxItems</c> cap is reached.
    /// </summary>
    public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
        SiteDiscoveryOptions options,
        IdentityAuthContext ctx,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken ct)
    {
        using GraphServiceClient? svc = await _clientFactory.CreateAsync(ctx, ct).ConfigureAwait(false);
        // When no client can be created, the stream simply ends empty; it does not fail.
        if (svc is null)
        {
            yield break;
        }

        // siteId -> (displayName, siteRootUrl, mostRecentModified)
        Dictionary<string, (string Label, Uri Url, DateTimeOffset Modified)> byId =
            new(StringComparer.OrdinalIgnoreCase);

        DriveItemCollectionResponse? recent;
        try
        {
            RequestInformation info = new()
            {
                HttpMethod = Microsoft.Kiota.Abstractions.Method.GET,
                UrlTemplate = "{+baseurl}/me/drive/recent",
                PathParameters = new Dictionary<string, object>
                {
                    ["baseurl"] = SharePointCloudConfig.ResolveGraphBaseUrl()
                },
            };
            // A single request is sent, and only the items in this one response are considered.
            recent = await svc.RequestAdapter.SendAsync<DriveItemCollectionResponse>(
                    info,
                    DriveItemCollectionResponse.CreateFromDiscriminatorValue,
                    cancellationToken: ct)
                .ConfigureAwait(false);
        }
        catch (ODataError ex)
        {
            // Only ODataError is caught here and turned into an empty result. Cancellation and any
            // other exception still propagate to the caller.
            Log.Warn($"RecentSource: /me/drive/recent failed: {ex.Message}");
            yield break;
        }

        // A null response or null item list ends the stream without yielding anything.
        if (recent?.Value is null)
        {
            yield break;
        }

        foreach (DriveItem di in recent.Value)
        {
            ct.ThrowIfCancellationRequested();

            // Live item: parentReference.siteId; shared item: remoteItem.parentReference.siteId.
            string? siteId = di.RemoteItem?.ParentReference?.SiteId
                             ?? di.ParentReference?.SiteId;
            // Items without a site ID can't be grouped, so they are skipped.
            if (string.IsNullOrEmpty(siteId))
            {
                continue;
            }

            string? webUrl = di.RemoteItem?.WebUrl ?? di.WebUrl;
            // Items whose URL is missing or not absolute are skipped even if they carry a site ID.
            if (string.IsNullOrEmpty(webUrl) || !Uri.TryCreate(webUrl, UriKind.Absolute, out Uri? fileUri))
            {
                continue;
            }

            Uri siteRoot = StripFileSegmentsToSiteRoot(fileUri);
            // Whenever the item has a name, the label is that file name. It falls back to the
            // site's last path segment only when both names are null or empty.
            string label = HintLabelOrLastSegment(siteRoot, di.RemoteItem?.Name ?? di.Name);

            // The item's own timestamp wins over the remote item's. Items with neither get
            // MinValue, which sorts them last in the output.
            DateTimeOffset when = di.LastModifiedDateTime
                                  ?? di.RemoteItem?.LastModifiedDateTime
                                  ?? DateTimeOffset.MinValue;

            if (byId.TryGetValue(siteId, out (string Label, Uri Url, DateTimeOffset Modified) existing))
            {
                // An entry stored with no timestamp is replaced by any later item. Otherwise only
                // a strictly newer time replaces it, so on a tie the first item seen keeps its
                // label and URL.
                if (existing.Modified == DateTimeOffset.MinValue || existing.Modified < when)
                {
                    byId[siteId] = (label, siteRoot, when);
                }
            }
            else
            {
                byId[siteId] = (label, siteRoot, when);
            }
        }

        // A null cap means no limit.
        int max = options.PerSourceMaxItems ?? int.MaxValue;
        int emitted = 0;
        // Sorting runs only after every item has been read, so nothing is yielded until the whole
        // response has been processed.
        foreach (KeyValuePair<string, (string Label, Uri Url, DateTimeOffset Modified)> kv in
                 byId.OrderByDescending(kv => kv.Value.Modified))
        {
            ct.ThrowIfCancellationRequested();
            yield return new DiscoveredSite(
                kv.Key,
                kv.Value.Label,
                kv.Value.Url,
                Source,
                kv.Value.Modified);
            emitted++;
            // The count is checked after each yield, so the cap is the exact number of sites
            // returned.
            if (emitted >= max)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// For a file URL like <c>https://tenant.sharepoint.com/sites/foo/Shared Documents/x.docx</c>,
    /// return <c>https://tenant.sharepoint.com/sites/foo</c>. If the structure doesn't match,
    /// returns the input unchanged.
    /// </summary>
    private static Uri StripFileSegmentsToSiteRoot(Uri fileUrl)
    {
        // Expected URL shape: /sites/<name>/<library>/.../file.docx — keep segments up to and
        // including the one right after the first /sites/, /teams/ or /personal/ prefix.
        string[] segs = fileUrl.AbsolutePath.Split('/');
        // Stopping one short of the end guarantees a name segment follows the prefix. For example,
        // "/sites/foo/Shared Documents/x.docx" splits to ["", "sites", "foo", ...], so i is 1 and
        // segs[..3] joins back to "/sites/foo".
        for (int i = 0; i < segs.Length - 1; i++)
        {
            if (segs[i].Equals("sites", StringComparison.OrdinalIgnoreCase) ||
                segs[i].Equals("teams", StringComparison.OrdinalIgnoreCase) ||
                segs[i].Equals("personal", StringComparison.OrdinalIgnoreCase))
            {
                // Found the prefix. The site root path is "/sites/<name>" — i.e. one segment
                // after the prefix. Anything past that is the library + folder + item path.
                string sitePath = string.Join('/', segs[..(i + 2)]);
                // Query and fragment are cleared so that file-level parameters don't carry over
                // onto the site URL.
                UriBuilder b = new(fileUrl)
                {
                    Path = sitePath,
                    Query = string.Empty,
                    Fragment = string.Empty,
                };
                return b.Uri;
            }
        }
        return fileUrl;
    }

    /// <summary>
    /// Returns the hint when present; otherwise the last path segment of the site URL,
    /// or the host when the path has no segments.
    /// </summary>
    private static string HintLabelOrLastSegment(Uri siteUrl, string? fileName)
    {
        if (!string.IsNullOrEmpty(fileName))
        {
            return fileName;
        }
        string[] segs = siteUrl.AbsolutePath.Trim('/').Split('/');
        return segs.Length > 0 ? Uri.UnescapeDataString(segs[^1]) : siteUrl.Host;
    }
}
