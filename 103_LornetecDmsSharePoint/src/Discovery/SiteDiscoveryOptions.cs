namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// Tunable knobs for <see cref="CommunicationSitesDiscoverer" />'s no-enumeration
/// metadata discovery path. The defaults are conservative — bounded
/// per-source breadth — so an unattended run can never silently drink all of
/// OneDrive's quota budget.
/// Callers building an interactive picker can bump these via flags.
/// </summary>
public sealed record SiteDiscoveryOptions
{
	/// <summary>
	/// Max items returned <em>per source</em> before that source's pagination stops.
	/// "Per source" because the merge dedupes across sources — the effective upper
	/// bound on returned unique sites is <c>3 * PerSourceMaxItems</c> (one cap per
	/// facet). Pass <c>null</c> to disable the per-source cap; that's the right call
	/// for interactive per-site picker use (you don't see the source-denial trick) but
	/// a foot-gun for the ingest path.
	/// </summary>
	public int? PerSourceMaxItems { get; init; } = 200;

	/// <summary>
	/// Whether the metadata search should also match <c>SharePointEmbeddedCommunicationSite</c>
	/// <c>true</c> (default) preserves the historical ingest behavior of
	/// discovering every site the user can be enumerated as: classic Communication
	/// sites, Team-connected Communication sites, AND embedded SPE Communication
	/// sites. The per-site picker (<c>DocumentPickerUi</c>) passes <c>false</c>
	/// when its filter excludes <see cref="Browse.SharePointConnectionMode.Embedded" />,
	/// since embedded rows alone can't satisfy the widen-to-graph fetch contract.
	/// </summary>
	public bool IncludeSharePointEmbedded { get; init; } = true;
}
