/*
 * Gives SiteDiscovery one Search-source lane holding three fixed sites, searches for "legal", and
 * expects only s1. The lane ignores its options and context and yields before each site, so the
 * search consumes a truly asynchronous stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Identity;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// SiteDiscovery's keyword search over its Search lane, fed by a lane that hands back fixed sites.
/// </summary>
public sealed class SiteDiscoveryTests
{
    [Fact]
    public async Task Search_ReturnsOnlyTheSitesMatchingTheQuery()
    {
        var lane = new FixedSearchLane(
            new DiscoveredSite("s1", "Legal", new Uri("https://contoso.sharepoint.com/sites/legal"), DiscoverySource.Search),
            new DiscoveredSite("s2", "Human Resources", new Uri("https://contoso.sharepoint.com/sites/hr"), DiscoverySource.Search),
            new DiscoveredSite("s3", "Marketing", new Uri("https://contoso.sharepoint.com/sites/marketing"), DiscoverySource.Search));
        // The lane list has one entry; the second constructor argument is left null.
        var discovery = new SiteDiscovery(new[] { lane }, null!);
        // The context has interactive sign-in turned off and a zero parent window handle.
        var ctx = new IdentityAuthContext { ParentWindowHandle = 0, AllowInteractive = false };

        var found = new List<string>();
        await foreach (var site in discovery.SearchAsync("legal", ctx, CancellationToken.None))
        {
            found.Add(site.SiteId);
        }

        // The query is lower case, while the one matching site's name is "Legal", and "Human
        // Resources" and "Marketing" must both be left out.
        Assert.Equal(new[] { "s1" }, found);
    }

    private sealed class FixedSearchLane(params DiscoveredSite[] sites) : ISiteDiscoverySource
    {
        public DiscoverySource Source => DiscoverySource.Search;

        /// <summary>
        /// The lane is never filtered out by options.
        /// </summary>
        public bool IsApplicable(SiteDiscoveryOptions options) => true;

        /// <summary>
        /// [EnumeratorCancellation] routes a token given through WithCancellation into ct; the loop
        /// itself does not read it.
        /// </summary>
        public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(SiteDiscoveryOptions options, IdentityAuthContext ctx,
            [EnumeratorCancellation] CancellationToken ct)
        {
            foreach (var site in sites)
            {
                // Task.Yield makes each item finish asynchronously instead of being returned
                // synchronously.
                await Task.Yield();
                yield return site;
            }
        }
    }
}
