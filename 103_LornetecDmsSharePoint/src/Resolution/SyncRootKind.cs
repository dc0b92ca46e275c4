namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// The kind of OneDrive sync root, parsed from the registry key shape.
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
