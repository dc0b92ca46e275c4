using Lornetec.Utilities.NetStandard;
using Lornetec.Identity;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Accepts any of the following, in priority order (per the matrix):
/// local OneDrive path, file:// URI, OneDrive Business HTTPS URL,
/// OneDrive Personal URL, 1drv.ms short link, OneDrive transfer URL,
/// SharePoint document URL, SharePoint sharing link (incl. "open in App"
/// query), SharePoint personal/OneDrive user-content link, protobookmark://,
/// WebDAV UNC path, Outlook Safe Link wrapper, ms-word: scheme, drag-drop
/// internal MIME payload, Office protected-view temp path
/// </summary>
public interface IFileResolver
{
	/// When the input is ambiguous (multiple signals), the
	/// resolver must be explicit about what it chose and why, and surface that
	/// in the UI rather than silently guessing.
	Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveAsync(
		string input,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Resolve from the drive-id breadcrumb shape (<c>driveId | driveItemId | versionId</c>).
	/// The bookmark already parsed the phrase into its constituent IDs, so the string
	/// classifier cannot recover them — this entry point takes the ids directly. ANY non-empty
	/// driveId participates so a SharePoint Embedded container handle (containers have
	/// no site and no display name) round-trips alongside tenant drives. versionId is optional
	/// metadata; the live item hydration below is what we render.
	/// </summary>
	Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromDriveIdsAsync(
		string driveId,
		string itemId,
		string versionId,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Topic 011, ListWindows path. DriveNavigator builds the SharePoint URL
	/// itself and so can't use the breadcrumb form above. The resolver has
	/// to issue a Graph round-trip or two: once to the list-item endpoint
	/// (to get the drive coords) and once more to the drive item endpoint
	/// (to pick up the file content + admin-unified versionId). The returned
	/// ResolvedFile is identical to what the breadcrumb path would give
	/// back — same VersionInfo shape, same failure reason universe.
	/// </summary>
	Task<Result<ResolvedFile, ResolutionFailureReason>> ResolveFromListItemAsync(
		string listUrl,
		string listItemId,
		IdentityAuthContext authContext,
		CancellationToken ct);
}
