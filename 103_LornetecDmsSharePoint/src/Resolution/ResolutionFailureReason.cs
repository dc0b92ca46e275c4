namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Why a file could not be resolved.
/// </summary>
public enum ResolutionFailureReason
{
	/// <summary>
	/// Zero, so a default value means the input was not recognised.
	/// </summary>
	Unrecognised = 0,
	NotSaved,
	AccessDenied,
	Offline,
	NotFound,
	SyncCorrupt,
	AuthRequired,
	MissingIdentity,
	TenantRoutingAmbiguous,
}
