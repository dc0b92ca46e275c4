namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Distinguishes the SharePoint discovery lanes. The ordering is meaningful: guaranteed
/// baseline path sources precede the opportunistic Graph signal sources, with the all-sites fallback
/// covering any gap the earlier lanes leave — folder locks with no backing Graph
/// drive and "Recently opened" activities that belong to no
/// library. The discovery options expose an opt-in <see cref="DiscoverySource"/> filter, used to
/// isolate a single lane for debugging (combine with
/// <see cref="SiteDiscoveryOptions.SearchFallbackWhenSourcesEmpty"/>=off so the regular 
/// all-sites fallback doesn't quietly top it up).
/// </summary>
public enum DiscoverySource
{
	/// <summary>Local OneDrive sync registry (HKCU mounts)</summary>
	LocalSyncRoot = 0,
	/// <summary>Graph followedSites + joinedSites.</summary>
	FollowedOrJoined,
	/// <summary>Graph /me/drive/recent — most-recently-used files across sites.</summary>
	Recent,
	/// <summary>Graph search across drive items (legacy single-lane path, kept for small tenants).</summary>
	Search,
	/// <summary>
	/// Top-scoped (no keyword) trailing-wildcard sweep over
	/// <see cref="SearchOverKeywords.ColourSiteScanKeywords"/> via Search/Query — the all-sites
	/// fallback lane. Surfaces document-library roots a keyword query can't reach and catches
	/// libraries that setup never materialised; DriveResolver applies the drive-type guard.
	/// </summary>
	AllRootSites,
	/// <summary>SharePoint Embedded containers — Graph /storage/fileStorage/containers.</summary>
	SharePointEmbeddedContainers,
}
