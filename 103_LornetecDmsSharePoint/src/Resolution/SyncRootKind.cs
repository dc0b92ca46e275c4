namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// The kind of OneDrive sync root, parsed from the registry key shape in
/// topic-001-architecture-spec.md §6.1 and §6.6 step 2.
/// </summary>
public enum SyncRootKind
{
	/// <summary>
	/// Kinds of sync root, parsed from the shape of the registry key.
	/// </summary>
	Personal,
	Business,
	SharePoint,
	Teams,
	KfmRedirected,
}
