using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint;

/// <summary>
/// Provides SharePoint-specific file operations and authentication services.
/// </summary>
public interface ISharePointService
{
	/// <summary>
	/// Authorize the user with the preferred authentication method based on settings-stored values.
	/// </summary>
	/// <param name="isBackgroundJob">
	/// If set, this authorization should not invoke any user interface. <para />
	/// It will <see cref="ISharePointResponse.Succeeded"/>
	/// if the authorization is successful silently.
	/// </param>
	/// <param name="parentWindowHandle">The handle of the parent window, for window modality and L&amp;F purposes</param>
	/// <param name="ct">The token to monitor cancellation requests.</param>
	/// <returns>
	///   A task that represents the authentication operation.
	/// </returns>
	Task<ISharePointResponse> Authorize(
		bool isBackgroundJob = false,
		nint parentWindowHandle = default,
		CancellationToken ct = default);

	/// <summary>
	/// Clears any cached token for the selected authentication type to ensure a fresh login.
	/// </summary>
	/// <returns>A response indicating the success or failure of the operation.</returns>
	Task<ISharePointResponse> ClearTokenCache();

	/// <summary>
	/// Gets the current username from the authenticated client.
	/// </summary>
	string? CurrentUsername { get; }

	/// <summary>
	/// Browse and select a SharePoint file using the appropriate picker UI.
	/// </summary>
	/// <returns>A response containing the selected file descriptor or error information.</returns>
	Task<ISharePointResponse<SharePointFileDescriptor>> SelectFile();

	/// <summary>
	/// Browse and select multiple SharePoint files using the appropriate picker UI.
	/// </summary>
	/// <returns>A response containing the selected file descriptors or error information.</returns>
	Task<ISharePointResponse<IEnumerable<SharePointFileDescriptor>>> SelectFiles();

	/// <summary>
	/// Retrieves version information for a SharePoint file.
	/// </summary>
	/// <param name="fileDescriptor">The SharePoint file descriptor.</param>
	/// <returns>Version information for the file.</returns>
	Task<ISharePointResponse> GetVersionInfo(SharePointFileDescriptor fileDescriptor);

	/// <summary>
	/// Downloads a SharePoint file to a local path.
	/// </summary>
	/// <param name="fileDescriptor">The SharePoint file descriptor.</param>
	/// <param name="outputFile">The local path to save the file.</param>
	/// <param name="isUserInitiated">User-driven operation in the UI; increases detail of reasoned login prompts.</param>
	/// <param name="cancellationToken">The token to monitor cancellation requests.</param>
	/// <returns>A response indicating the success or failure of the operation.</returns>
	Task<ISharePointResponse> DownloadFile(SharePointFileDescriptor fileDescriptor, string outputFile,
		bool isUserInitiated = false, CancellationToken cancellationToken = default);

	/// <summary>
	/// Uploads a local file to SharePoint.
	/// </summary>
	/// <param name="destinationDriveId">The ID of the destination drive.</param>
	/// <param name="destinationParentDriveItemId">The ID of the parent virtual drive item.</param>
	/// <param name="localPath">The path to the local file to upload.</param>
	/// <param name="name">The name of the file on SharePoint.</param>
	/// <param name="preferredAccountHomeId">
	/// Optional tenant scope (
	/// <c>Lornetec.Identity.IdentityAuthContext.AccountHomeId</c>
	/// ) — service-account/foreign-tenant scopes use this tenant's app-only Graph client instead of the chain head.
	/// </param>
	/// <returns>A response indicating the success or failure of the operation.</returns>
	Task<ISharePointResponse> UploadFile(
		string destinationDriveId,
		string destinationParentDriveItemId,
		string localPath,
		string name,
		string? preferredAccountHomeId = null);

	/// <summary>
	/// Resolves a Sharepoint URL from a drag and drop operation.
	/// </summary>
	/// <param name="url">The SharePoint URL.</param>
	/// <returns>The input file.</returns>
	Task<IInputFile> ResolveSharepointUrl(string url);

	/// <summary>
	/// Resolves a SharePoint file from a list URL and list item ID.
	/// </summary>
	/// <param name="listUrl">The SharePoint list URL.</param>
	/// <param name="listItemId">The list item ID.</param>
	/// <returns>The input file.</returns>
	Task<IInputFile> ResolveFromListUrlAndItemId(string listUrl, string listItemId);

	/// <summary>
	/// Builds a GraphServiceClient for the current authentication type.
	/// </summary>
	/// <param name="forceInteractiveAuth">Whether to force interactive authentication.</param>
	/// <param name="isBackgroundJob">Whether this is a background job.</param>
	/// <param name="preferredAccountHomeId">
	/// Optional tenant scope (
	/// <c>Lornetec.Identity.IdentityAuthContext.AccountHomeId</c>
	/// ) — service-account/foreign-tenant scopes use this tenant's app-only Graph client instead of the chain head.
	/// </param>
	/// <returns>A configured GraphServiceClient.</returns>
	Task<GraphServiceClient> GetGraphClient(
		bool forceInteractiveAuth,
		bool isBackgroundJob = false,
		string? preferredAccountHomeId = null);

	/// <summary>
	/// Resolves a SharePoint file from drive IDs.
	/// </summary>
	/// <param name="driveId">The drive ID.</param>
	/// <param name="driveItemId">The drive item ID.</param>
	/// <param name="versionId">The version ID.</param>
	/// <param name="preferredAccountHomeId">
	/// Optional tenant scope (
	/// <c>Lornetec.Identity.IdentityAuthContext.AccountHomeId</c>
	/// ) — service-account/foreign-tenant scopes use this tenant's app-only Graph client instead of the chain head.
	/// </param>
	/// <returns>The drive item descriptor.</returns>
	Task<SharePointFileDescriptor> ResolveFromDriveIds(
		string driveId,
		string driveItemId,
		string versionId,
		string? preferredAccountHomeId = null);

	/// <summary>
	/// Gets drive item path details.
	/// </summary>
	/// <param name="fileDescriptor">The file descriptor.</param>
	/// <param name="preferredAccountHomeId">
	/// Optional tenant scope (
	/// <c>Lornetec.Identity.IdentityAuthContext.AccountHomeId</c>
	/// ) — service-account/foreign-tenant scopes use this tenant's app-only Graph client instead of the chain head.
	/// </param>
	/// <returns>The drive path details.</returns>
	Task<(string SiteId, string DriveId, string ItemId)> GetDriveItemPathDetails(
		SharePointFileDescriptor fileDescriptor,
		string? preferredAccountHomeId = null);

	/// <summary>
	/// <para>
	/// Gets the last-modified timestamp of the current document at the given SharePoint URL.
	/// </para>
	/// <para>
	/// This is an intentionally lightweight metadata-only query: it does not download the file
	/// or acquire a version ID. The result is used for a single outbound state change (whether a
	/// newer version of the document exists), so callers MUST NOT cache the returned value across
	/// workflow invocations or present it as versioned state. The version ID is deliberately
	/// excluded from this request to keep the call cheap.
	/// </para>
	/// </summary>
	/// <param name="fileDescriptor">The resolved SharePoint file descriptor.</param>
	/// <param name="cancellationToken">The token to monitor cancellation requests.</param>
	/// <returns>
	/// The current <c>lastModifiedDateTime</c> of the document, or <see langword="null"/> if the
	/// value could not be obtained (network failure, not-found, etc.). Never throws for normal
	/// failures; callers should treat <see langword="null"/> as "unknown" rather than an error.
	/// </returns>
	Task<DateTimeOffset?> GetDocumentModificationDate(
		SharePointFileDescriptor fileDescriptor,
		CancellationToken cancellationToken = default);
}
