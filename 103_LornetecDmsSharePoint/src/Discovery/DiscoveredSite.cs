namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// A SharePoint site produced by a discovery source.
/// </summary>
/// <param name="SiteId">Graph site id (composite key such as <c>{hostname},{sitecollection-guid},{site-guid}</c>).</param>
/// <param name="DisplayName">Human-readable site name suitable for logging.</param>
/// <param name="WebUrl">Canonical web URL (e.g. <c>https://contoso.sharepoint.com/sites/legal</c>).</param>
/// <param name="Source">The discovery source that produced this site.</param>
/// <param name="LastAccessed">When the caller touched this site, if known.</param>
public sealed record DiscoveredSite(
    string SiteId,
    string DisplayName,
    Uri WebUrl,
    DiscoverySource Source,
    DateTimeOffset? LastAccessed = null);
