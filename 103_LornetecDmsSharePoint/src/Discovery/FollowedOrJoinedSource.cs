/*
 * Streams SharePoint sites for the signed-in user in two phases: first the followed sites, then
 * the root site of each joined team. One Graph client, created per enumeration, serves both
 * phases. Both phases share one emitted-item counter, so the per-source cap limits their combined
 * output. Results from either endpoint pass through one mapper, which drops entries lacking an Id
 * or an absolute URL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Identity;
using log4net;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.Discovery
{
    /// <summary>
    /// Sites the signed‑in user follows or has joined (root sites of the Microsoft Teams
    /// they belong to). Hits <c>/me/followedSites</c> and <c>/me/joinedTeams</c>. Always applicable.
    /// </summary>
    public sealed class FollowedOrJoinedSource : ISiteDiscoverySource
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IGraphClientFactory clientFactory;

        public FollowedOrJoinedSource(IGraphClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        /// <inheritdoc />
        public DiscoverySource Source => DiscoverySource.FollowedOrJoined;

        /// <inheritdoc />
        public bool IsApplicable(SiteDiscoveryOptions options) => true;

        /// <inheritdoc />
        public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
            SiteDiscoveryOptions options,
            IdentityAuthContext ctx,
            [EnumeratorCancellation] CancellationToken ct)
        {
            // The client is disposed when enumeration completes or the consumer stops early; a
            // null client yields an empty stream.
            using var graphClient = await clientFactory.CreateAsync(ctx, ct).ConfigureAwait(false);
            if (graphClient is null)
            {
                yield break;
            }

            // Shared by both loops: with a cap of 5 and 3 followed sites, at most 2 team root
            // sites follow.
            var emitted = 0;
            // A null option means effectively no limit.
            var cap = options.PerSourceMaxItems ?? int.MaxValue;

            // The first page is requested with a null next link; later pages reuse the returned
            // OdataNextLink through WithUrl. The two static lambdas pick the items and the next
            // link from each page.
            await foreach (var site in SafeGraphPagination.EnumerateAsync(
                               (nextLink, token) => nextLink is null
                                   ? graphClient.Me.FollowedSites.GetAsync(cancellationToken: token)
                                   : graphClient.Me.FollowedSites.WithUrl(nextLink).GetAsync(cancellationToken: token),
                               static page => page.Value,
                               static page => page.OdataNextLink,
                               "FollowedOrJoinedSource: /me/followedSites",
                               ct).WithCancellation(ct))
            {
                if (site is null)
                {
                    continue;
                }

                var mapped = ToDiscoveredSite(site);
                if (mapped is null)
                {
                    continue;
                }

                yield return mapped;
                // The check runs after yielding, so the item that reaches the cap is still
                // delivered. Yield break ends the whole stream, so joined teams are never queried
                // once followed sites fill the cap.
                if (++emitted >= cap)
                {
                    yield break;
                }
            }

            await foreach (var team in SafeGraphPagination.EnumerateAsync(
                               (nextLink, token) => nextLink is null
                                   ? graphClient.Me.JoinedTeams.GetAsync(cancellationToken: token)
                                   : graphClient.Me.JoinedTeams.WithUrl(nextLink).GetAsync(cancellationToken: token),
                               static page => page.Value,
                               static page => page.OdataNextLink,
                               "FollowedOrJoinedSource: /me/joinedTeams",
                               ct).WithCancellation(ct))
            {
                // Without an Id the team's group cannot be addressed.
                if (team?.Id is null)
                {
                    continue;
                }

                // Some teams answer 403/404 for their root site — skip them
                // rather than surfacing a fatal pipeline error.
                Site? rootSite;
                try
                {
                    // Costs one extra Graph request per joined team.
                    rootSite = await graphClient.Groups[team.Id].Sites["root"]
                        .GetAsync(cancellationToken: ct)
                        .ConfigureAwait(false);
                }
                catch (ODataError ex) when (ex.ResponseStatusCode is 403 or 404)
                {
                    continue;
                }
                if (rootSite is null)
                {
                    continue;
                }

                var mapped = ToDiscoveredSite(rootSite);
                if (mapped is null)
                {
                    continue;
                }

                yield return mapped;
                if (++emitted >= cap)
                {
                    yield break;
                }
            }
        }

        private DiscoveredSite? ToDiscoveredSite(Site site)
        {
            if (string.IsNullOrEmpty(site.Id))
            {
                return null;
            }

            if (string.IsNullOrEmpty(site.WebUrl) || !Uri.TryCreate(site.WebUrl, UriKind.Absolute, out var url))
            {
                return null;
            }

            var title = site.DisplayName ?? site.Name ?? url.Host;
            return new DiscoveredSite(site.Id, title, url, Source, LastAccessed: null);
        }
    }
}
