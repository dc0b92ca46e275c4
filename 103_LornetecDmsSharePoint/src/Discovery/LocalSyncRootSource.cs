using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// <see cref="DiscoverySource.LocalSyncRoot"/> — fallback discovery that
/// surfaces every SharePoint document library the user has a OneDrive
/// for Business sync binding to.
///
/// This source reads the local catalog via <see cref="IOneDriveSyncRootCatalog"/>
/// and emits one <see cref="DiscoveredSite"/> per profile whose URL
/// namespace is a SharePoint document library.
///
/// Profiles whose namespace doesn't point at SharePoint are filtered out
/// at the discovery boundary.
/// </summary>
/// <remarks>
/// Site identity comes from the synthetic
/// <see cref="SyntheticSiteIdFor"/> string — there's no MS Graph call for
/// this path.
/// </remarks>
public sealed class LocalSyncRootSource : ISiteDiscoverySource
{
    private readonly IOneDriveSyncRootCatalog _catalog;

    public LocalSyncRootSource(IOneDriveSyncRootCatalog catalog)
    {
        _catalog = catalog;
    }

    /// <inheritdoc/>
    public DiscoverySource Source => DiscoverySource.LocalSyncRoot;

    /// <summary>
    /// Always applicable — the catalog is local. If the catalog is empty
    /// <see cref="StreamSitesAsync"/> just returns nothing.
    /// </summary>
    public bool IsApplicable(SiteDiscoveryOptions options) => true;

    public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
        SiteDiscoveryOptions options,
        IdentityAuthContext? ctx,
        [EnumeratorCancellation] CancellationToken ct)
    {
        // Dedup across profiles. Several accounts can bind to the same
        // site; surface one entry.
        var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var roots = _catalog.GetAll();
        foreach (var root in roots)
        {
            // Cancellation is checked once per profile, before any work on it.
            ct.ThrowIfCancellationRequested();

            // Non-SharePoint profiles are skipped before dedup, so they never take up an id.
            if (root.Kind != SyncRootKind.SharePoint)
                continue;

            var siteId = SyntheticSiteIdFor(root.UrlNamespace);
            if (!emitted.Add(siteId))
                continue;

            yield return new DiscoveredSite(
                SiteId: siteId,
                DisplayName: LastSegmentOf(root),
                WebUrl: ToSiteRootOrUrl(root.UrlNamespace),
                Source: DiscoverySource.LocalSyncRoot,
                LastAccessed: null);

            // Yield once per profile so the consumer can proceed between
            // entries.
            await Task.Yield();
        }
    }

    /// <summary>
    /// Synthetic siteId recipe for a sync-root profile: the
    /// <c>local-sync:</c> prefix followed by the host and the URL path
    /// without trailing slashes.
    /// </summary>
    public static string SyntheticSiteIdFor(Uri urlNamespace) =>
        "local-sync:" + urlNamespace.Host + urlNamespace.AbsolutePath.TrimEnd('/');

    /// <summary>
    /// Display name derived from the leaf segment of the mount path.
    /// Falls back to the whole mount path when it has no usable leaf
    /// segment.
    /// </summary>
    private static string LastSegmentOf(SyncRoot root)
    {
        var lastBackslash = root.MountPoint.LastIndexOf('\\');
        if (lastBackslash >= 0 && lastBackslash < root.MountPoint.Length - 1)
            return root.MountPoint[(lastBackslash + 1)..];

        return root.MountPoint;
    }

    /// <summary>
    /// Trim the URL down to the site root when the namespace points inside
    /// a document library — consumers of <see cref="DiscoveredSite.Url"/>
    /// expect site roots, not nested deep links.
    /// </summary>
    private static Uri ToSiteRootOrUrl(Uri urlNamespace)
    {
        var absolutePath = urlNamespace.AbsolutePath;
        // AbsolutePath is percent-encoded, so the "/Shared Documents" library segment is matched as
        // "/Shared%20Documents"; fall back to "/Documents" only when it is absent. LastIndexOf picks
        // the deepest match, so "/sites/Team/Documents/Sub" trims to "/sites/Team".
        var shared = absolutePath.LastIndexOf("/Shared%20Documents", StringComparison.OrdinalIgnoreCase);
        if (shared < 0)
            shared = absolutePath.LastIndexOf("/Documents", StringComparison.OrdinalIgnoreCase);

        // A match at index 0 would leave an empty path, so a namespace that starts with the
        // library segment is returned unchanged, as is one with no match.
        if (shared <= 0)
            return urlNamespace;

        var trimmedPath = absolutePath[..shared];
        // UriBuilder keeps the scheme, host and port and replaces only the path.
        var builder = new UriBuilder(urlNamespace) { Path = trimmedPath };
        return builder.Uri;
    }
}
