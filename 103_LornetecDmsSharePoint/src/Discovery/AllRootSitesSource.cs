/*
 * Streams the SharePoint sites that Microsoft Graph Search returns, requesting pages of 100 hits
 * sorted by creation time, oldest first. One client is created per enumeration, and paging stops
 * on a null client, a search failure, an empty page, no container reporting more results, or
 * reaching the per-source cap. Hits without a site id or an absolute web URL are skipped, and
 * repeated ids are dropped case-insensitively across all pages.
 */
using Lornetec.Dms.SharePoint.Graph;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Enumerates every SharePoint <c>Site</c> entity the signed-in user can reach through Microsoft
/// Graph Search, following <c>MoreResultsAvailable</c> until the search engine reports the result
/// set is exhausted.
/// </summary>
public sealed class AllRootSitesSource : ISiteDiscoverySource
{
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IGraphClientFactory clientFactory;

    public AllRootSitesSource(IGraphClientFactory clientFactory)
    {
        this.clientFactory = clientFactory;
    }

    public DiscoverySource Source => DiscoverySource.AllRootSites;

    public bool IsApplicable(SiteDiscoveryOptions options) => true;

    public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
        SiteDiscoveryOptions options,
        Lornetec.Identity.IdentityAuthContext ctx,
        [EnumeratorCancellation] System.Threading.CancellationToken ct)
    {
        // The client is disposed when enumeration ends, including when the consumer stops
        // iterating early.
        using var client = await clientFactory.CreateAsync(ctx, ct).ConfigureAwait(false);
        if (client is null)
        {
            yield break;
        }

        var emitted = 0;
        // Without a configured cap, at most 10,000 sites are yielded; a cap of zero or less yields
        // nothing because the loop never runs.
        var perSourceCap = options.PerSourceMaxItems ?? 10_000;
        // Kept for the whole enumeration, so a site returned again on a later page is yielded only
        // once.
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var from = 0;

        while (emitted < perSourceCap)
        {
            // Checked once per page; the search call also receives the token.
            ct.ThrowIfCancellationRequested();

            var body = new QueryPostRequestBody
            {
                Requests = [new SearchRequest
                {
                    EntityTypes = [EntityType.Site],
                    Query = new SearchQuery { QueryString = "contentclass:STS_Site" },
                    From = from,
                    Size = 100,
                    SortProperties =
                    [
                        new SortProperty
                        {
                            Name = "CreatedDateTime",
                            IsDescending = false,
                        },
                    ],
                }],
            };

            QueryPostResponse? response;
            string? failure = null;
            try
            {
                response = await client.Search.Query.PostAsQueryPostResponseAsync(body, cancellationToken: ct).ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                // Log and break so a search failure mid-run never throws away the sites already yielded.
                failure = ex.Message;
                response = null;
            }

            if (failure is not null)
            {
                log.Warn($"[{Source}] site enumeration via search failed at from={from}: {failure}");
                yield break;
            }

            // A null response or null containers count as no hits, which ends paging at the
            // empty-page check below.
            var containers = (response?.Value ?? new List<SearchResponse>())
                .Where(r => r?.HitsContainers != null)
                .SelectMany(r => r.HitsContainers!)
                .ToList();

            var hits = containers
                .SelectMany(c => c.Hits ?? new List<SearchHit>())
                .Where(h => h is not null)
                .ToList();

            if (hits.Count == 0)
            {
                yield break;
            }

            foreach (var hit in hits)
            {
                // Hits that are not sites, lack an id, have an empty or relative URL, or repeat an
                // id already yielded are skipped without counting toward the cap.
                if (hit.Resource is not Site site ||
                    string.IsNullOrEmpty(site.Id) ||
                    string.IsNullOrEmpty(site.WebUrl) ||
                    !Uri.TryCreate(site.WebUrl, UriKind.Absolute, out var webUrl) ||
                    !seenIds.Add(site.Id))
                {
                    continue;
                }

                yield return new DiscoveredSite(
                    site.Id,
                    site.DisplayName ?? site.Name ?? webUrl.Host,
                    webUrl,
                    Source);

                // Checked after each yield, so the stream stops exactly at the cap even mid-page.
                if (++emitted >= perSourceCap)
                {
                    yield break;
                }
            }

            // The offset then advances by every hit on the page, skipped ones included, so a page
            // of 100 hits moves from 0 to 100.
            if (!containers.Any(c => c.MoreResultsAvailable == true))
            {
                yield break;
            }

            from += hits.Count;
        }
    }
}
