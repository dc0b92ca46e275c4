using Microsoft.Graph.Models;
using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Encapsulates the Graph /shares/{shareToken}/driveItem fallback seam.
/// This is the click-single-file "hydrate" path.
/// </summary>
public interface IGraphShareResolver
{
	/// <summary>
	/// Resolves a web URL through the Graph shares endpoint.
	/// </summary>
	Task<ShareResolveResult> ResolveByUrlAsync(
		Uri webUrl,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Topic 004 site-relative OneDrive path resolver.
	/// <para />
	/// This is the single entry point for every decoded Personal-shape URL form —
	/// /personal/{user}-{tenant}/Documents/{path},
	/// /:u:/r/personal/{user}-{tenant}/Documents/{path}?...,
	/// and /personal/{user}-{tenant}/:w:/r/Documents/{path}?... all converge here.
	/// <para />
	/// The Personal/OneDrive web URL family pathway callers must never pass them to
	/// <see cref="ResolveByUrlAsync"/>, which would emit /shares/u!{encoded} and
	/// come back null across the whole Personal family (download 502 + picker
	/// 202-loop + telemetry GUID leak).
	/// </summary>
	/// <param name="personalOneDriveUrl">Fully-qualified Personal URL.</param>
	/// <param name="authContext">The authenticated identity scope to query under.</param>
	/// <param name="ct">The token to monitor cancellation requests.</param>
	/// <returns>The resolved drive item or null on 404 / transport failure.</returns>
	Task<ShareResolveResult> ResolveMyDrivePathAsync(
		Uri personalOneDriveUrl,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Topic 005: side-step the URL-decode round-trip by going direct
	/// to the Graph indexer.
	/// <para />
	/// Pass-through of <c>GetDocumentModificationDate</c> for the breadcrumb-shape
	/// path (driveId | driveItemId | versionId). The probe ID is gathered
	/// from the breadcrumb samples — which were WORKING throughout our testing —
	/// so the call can't trip the URL-shape/permission errors the old version surfaced.
	/// </summary>
	/// <param name="driveId">The drive ID.</param>
	/// <param name="itemId">The item ID.</param>
	/// <param name="versionId">The version ID.</param>
	/// <param name="authContext">The authenticated identity scope to query under.</param>
	/// <param name="ct">The token to monitor cancellation requests.</param>
	/// <returns>The resolved drive item or null on 404 / transport failure.</returns>
	Task<DriveItem?> ResolveByDriveIdsAsync(
		string driveId,
		string itemId,
		string versionId,
		IdentityAuthContext authContext,
		CancellationToken ct);

	/// <summary>
	/// Topic 011 endpoint of choice for ListWindows URLs of form
	/// https://host/DocIE/Lists/LIST/AllItems.aspx?ID=N. We perform a
	/// single round-trip to /sites/{host}:/{sitePath}/:/lists/{listId}
	/// /items/{itemId}?$expand=drive,versions to surface the parent
	/// DriveId, the Item.Id, and the admin-unified version ID together.
	/// </summary>
	/// <param name="listUrl">The SharePoint list URL.</param>
	/// <param name="listItemId">The list item ID.</param>
	/// <param name="authContext">The authenticated identity scope to query under.</param>
	/// <param name="ct">The token to monitor cancellation requests.</param>
	/// <returns>The share resolve result.</returns>
	Task<ShareResolveResult> ResolveByListItemAsync(
		string listUrl,
		string listItemId,
		IdentityAuthContext authContext,
		CancellationToken ct);
}
