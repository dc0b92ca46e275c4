using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// A single discovery lane.
/// </summary>
public interface ISiteDiscoverySource
{
	/// <summary>
	/// The lane this source implements.
	/// </summary>
	DiscoverySource Source { get; }

	/// <summary>
	/// Whether this source should run for the given options.
	/// </summary>
	bool IsApplicable(SiteDiscoveryOptions options);

	/// <summary>
	/// Streams the sites found by this source.
	/// </summary>
	IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
		SiteDiscoveryOptions options,
		IdentityAuthContext ctx,
		CancellationToken ct);
}
