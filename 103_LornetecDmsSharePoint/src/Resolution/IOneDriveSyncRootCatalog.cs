namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Bidirectional local ↔ web URL mapping derived from registry mounts.
/// Read every time the picker opens.
/// </summary>
public interface IOneDriveSyncRootCatalog
{
	/// <summary>
	/// All sync roots (per-tenant business + personal + shared SP + KFM redirects).
	/// </summary>
	IReadOnlyList<SyncRoot> GetAll();

	/// <summary>
	/// Map a local path beneath a known mount to its web URL. Returns false when
	/// no registered mount contains the path.
	/// </summary>
	bool TryMapLocalToUrl(string localPath, out Uri webUrl, out SyncRoot root);

	/// <summary>
	/// Map a web URL whose origin matches a known mount's site-url to its local path.
	/// </summary>
	bool TryMapUrlToLocal(Uri webUrl, out string localPath, out SyncRoot root);

	/// <summary>
	/// Re-read the registry. Called by ISyncRootWatcher's debounced dispatch.
	/// </summary>
	void Refresh();
}
