using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Streams SharePoint sites and document libraries found by the discovery lanes.
/// </summary>
public interface ISiteDiscovery
{
	/// <summary>
	/// Streams sites from every applicable discovery lane.
	/// </summary>
	IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
		SiteDiscoveryOptions options,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Streams sites from a single discovery lane.
	/// </summary>
	IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
		SiteDiscoveryOptions options,
		DiscoverySource onlySource,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Streams sites matching the given query.
	/// </summary>
	IAsyncEnumerable<DiscoveredSite> SearchAsync(
		string query,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Streams the drives of the given site.
	/// </summary>
	IAsyncEnumerable<DiscoveredDrive> StreamDrivesAsync(
		string siteId,
		IdentityAuthContext authContext,
		CancellationToken ct);
}
