/*
 * Streams SharePoint sites found by sending a keyword query to the Graph search endpoint, asking
 * for both site and drive-item hits. The query text comes from a delegate, and an empty or
 * whitespace query yields nothing. Pages are requested by From/Size offset until the per-source
 * cap is reached, a page has no hits, or no hits container reports more results. Each hit becomes
 * a site either directly or by trimming a file URL back to its site root, and repeated site ids
 * are skipped.
 */
using System.Runtime.CompilerServices;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Search.Query;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Server-side keyword search via <c>POST /search/query</c> over sites and drive items,
/// 100-item pages, looped up to <c>PerSourceMaxItems</c>.
/// </summary>
public sealed class SearchSource : ISiteDiscoverySource
{
    // Server-side Search API per-request cap.
    private const int SearchPageSize = 100;

    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IGraphClientFactory _clientFactory;
    /// <summary>
    /// Invoked on every call rather than cached, so the stream re-checks the query instead of
    /// relying on an earlier IsApplicable result.
    /// </summary>
    private readonly Func<string> _queryProvider;

    public SearchSource(IGraphClientFactory clientFactory, Func<string> queryProvider)
    {
        _clientFactory = clientFactory;
        _queryProvider = queryProvider;
    }

    public DiscoverySource Source => DiscoverySource.Search;

    public bool IsApplicable(SiteDiscoveryOptions options)
        => !string.IsNullOrWhiteSpace(_queryProvider());

    public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
        SiteDiscoveryOptions options,
        IdentityAuthContext ctx,
        [EnumeratorCancellation] CancellationToken ct)
    {
        var query = _queryProvider();
        if (string.IsNullOrWhiteSpace(query)) yield break;

        using GraphServiceClient? graph = await _clientFactory.CreateAsync(ctx, ct).ConfigureAwait(false);
        // A null client ends the stream silently instead of throwing.
        if (graph == null) yield break;

        var entityTypes = new List<EntityType?> { EntityType.Site, EntityType.DriveItem };
        var perSourceMax = options.PerSourceMaxItems ?? 1000;
        // Many drive-item hits share one site, so ids are deduplicated case-insensitively.
        var seenSites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var fetched = 0;
        var nextFrom = 0;

        while (fetched < perSourceMax)
        {
            // Shrinks the last request to the remaining quota, e.g. a cap of 250 with 200 fetched
            // asks for 50.
            var pageSize = Math.Min(SearchPageSize, perSourceMax - fetched);
            var body = new QueryPostRequestBody
            {
                Requests = new List<SearchRequest>
                {
                    new()
                    {
                        EntityTypes = entityTypes,
                        Query = new SearchQuery { QueryString = query },
                        From = nextFrom,
                        Size = pageSize
                    }
                }
            };

            QueryPostResponse? resp;
            try
            {
                resp = await graph.Search.Query.PostAsQueryPostResponseAsync(body, cancellationToken: ct).ConfigureAwait(false);
            }
            catch (ODataError ex)
            {
                _logger.Warn($"SearchSource: /search/query at From={nextFrom} failed: {ex.Message}");
                // Graph errors end discovery with whatever was already yielded. Other exception
                // types still propagate.
                break;
            }

            if (resp?.Value == null) break;

            // Counts every raw hit, including unresolvable and duplicate ones, so the next offset
            // skips past all of them. Fetched counts only yielded sites.
            int hitsInPage = 0;
            bool moreAvailable = false;
            foreach (var sr in resp.Value)
            {
                if (sr?.HitsContainers == null) continue;
                foreach (var container in sr.HitsContainers)
                {
                    if (container?.MoreResultsAvailable == true) moreAvailable = true;
                    if (container?.Hits == null) continue;
                    foreach (var hit in container.Hits)
                    {
                        ct.ThrowIfCancellationRequested();
                        hitsInPage++;
                        var site = TryResolveSite(hit);
                        if (site == null) continue;
                        if (!seenSites.Add(site.SiteId)) continue;
                        yield return site;
                        // Reaching the cap here triggers the matching breaks below, which leave
                        // every loop level.
                        if (++fetched >= perSourceMax) break;
                    }
                    if (fetched >= perSourceMax) break;
                }
                if (fetched >= perSourceMax) break;
            }
            if (fetched >= perSourceMax) break;

            // Stops if no hits container sets MoreResultsAvailable, or if a page is empty. The
            // empty-page check prevents re-requesting the same offset forever.
            if (hitsInPage == 0 || !moreAvailable) break;
            // E.g. From 0 returning 100 hits makes the next request start at From 100.
            nextFrom += hitsInPage;
        }
    }

    /// <summary>
    /// Site hits need an id and an absolute web URL. The name falls back from DisplayName to Name
    /// to the URL host.
    /// </summary>
    private DiscoveredSite? TryResolveSite(SearchHit? hit)
    {
        if (hit?.Resource is Site site)
        {
            if (string.IsNullOrEmpty(site.Id)) return null;
            if (string.IsNullOrEmpty(site.WebUrl) || !Uri.TryCreate(site.WebUrl, UriKind.Absolute, out var webUri)) return null;
            return new DiscoveredSite(site.Id, site.DisplayName ?? site.Name ?? webUri.Host, webUri, Source);
        }

        if (hit?.Resource is DriveItem di)
        {
            // Drive items carry their site id in the parent reference. The file name is used as
            // the display name.
            var siteId = di.ParentReference?.SiteId;
            var itemUrl = di.WebUrl;
            if (string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(itemUrl)) return null;
            if (!Uri.TryCreate(itemUrl, UriKind.Absolute, out var itemUri)) return null;
            var siteUri = NormalizeToSiteRoot(itemUri);
            return new DiscoveredSite(siteId, di.Name ?? siteUri.Host, siteUri, Source);
        }

        return null;
    }

    private static Uri NormalizeToSiteRoot(Uri itemUri)
    {
        var segments = itemUri.AbsolutePath.Split('/');
        // The loop stops one short of the end so a segment always follows the marker.
        for (int i = 0; i < segments.Length - 1; i++)
        {
            if (segments[i].Equals("sites", StringComparison.OrdinalIgnoreCase)
                || segments[i].Equals("teams", StringComparison.OrdinalIgnoreCase)
                || segments[i].Equals("personal", StringComparison.OrdinalIgnoreCase))
            {
                var rootPath = string.Join('/', segments[..(i + 2)]);
                var builder = new UriBuilder(itemUri)
                {
                    Path = rootPath,
                    Query = string.Empty,
                    Fragment = string.Empty
                };
                return builder.Uri;
            }
        }
        // URLs without a sites, teams or personal segment are returned unchanged, with query and
        // fragment intact.
        return itemUri;
    }
}
