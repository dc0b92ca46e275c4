/*
 * Gives LocalSyncRootSource a catalog with one SharePoint sync root whose URL points into a folder
 * under Shared Documents, collects every streamed site's absolute URI, and expects only the site
 * root /sites/legal. FixedCatalog serves only GetAll; its two mapping methods throw if they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Resolution;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// LocalSyncRootSource's sites, fed by a catalog that hands back fixed sync roots.
/// </summary>
public sealed class LocalSyncRootSourceTests
{
    [Fact]
    public async Task StreamSites_NamespaceInsideSharedDocuments_IsTrimmedToTheSiteRoot()
    {
        var catalog = new FixedCatalog(new SyncRoot(@"C:\Users\me\Contoso\Legal - Documents",
            new Uri("https://contoso.sharepoint.com/sites/legal/Shared Documents/Cases"), SyncRootKind.SharePoint));
        var source = new LocalSyncRootSource(catalog);

        var urls = new List<string>();
        // A null auth context is passed.
        await foreach (var site in source.StreamSitesAsync(new SiteDiscoveryOptions(), null, CancellationToken.None))
        {
            urls.Add(site.WebUrl.AbsoluteUri);
        }

        // An exact one-item match also shows that "/Shared Documents/Cases" was removed and that
        // the one root produced no extra sites.
        Assert.Equal(new[] { "https://contoso.sharepoint.com/sites/legal" }, urls);
    }

    private sealed class FixedCatalog(params SyncRoot[] roots) : IOneDriveSyncRootCatalog
    {
        public IReadOnlyList<SyncRoot> GetAll() => roots;

        public bool TryMapLocalToUrl(string localPath, out Uri webUrl, out SyncRoot root) => throw new NotSupportedException();

        public bool TryMapUrlToLocal(Uri webUrl, out string localPath, out SyncRoot root) => throw new NotSupportedException();

        /// <summary>
        /// Refresh does nothing, so the catalog's roots never change during the test.
        /// </summary>
        public void Refresh() { }
    }
}
