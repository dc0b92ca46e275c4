using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Web;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Microsoft.Graph.Models;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.SearchWithQ;
using Microsoft.Graph.Models.ODataErrors;
using Newtonsoft.Json;
using Folder = Lornetec.Dms.SharePoint.FileManager.DataModel.Folder;
using System.Security;

namespace Lornetec.Dms.SharePoint.FileManager {

	public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider {

		#region overriden methods

		/// <summary>
		/// Creates a folder
		/// </summary>
		/// <param name="destinationFolder">The location to create the folder in</param>
		/// <param name="name">the name of the new folder</param>
		/// <returns>IFileManagerResult - the newly created folder item</returns>
		public async Task<IFileManagerResult> CreateFolder(IItemLocator destinationFolder, string name) {
			Log.Info($"Creating folder in {string.Join("/", destinationFolder.Path)} with name: {name}");
			try {
				// An empty path has no last segment, so it is rejected before Last() would throw.
				if (destinationFolder.Path.Count == 0) {
					return new FailureResult(500, "Cannot create a new folder at this level.");
				}
				string driveId;
				string itemId;

				// Do not allow for creating things on the top 2 levels (Sites > Site drives| Site drive items)
				string driveOrItem = destinationFolder.Path.Last();
				// A SITE| segment names a site, and folders can only be created inside a drive or
				// a folder.
				if (driveOrItem.StartsWith("SITE|")) {
					return new FailureResult(500, "Cannot create a new folder at this level.");
				} else {
					driveId = null;
					itemId = null;
					if (driveOrItem.StartsWith("DRIVE|")) {
						driveId = GetDriveId(destinationFolder);
						itemId = driveId;
					} else {
						(driveId, itemId) = GetDriveAndLastItemId(destinationFolder);
					}
				}

				// Make api call
				var graphClient = await graphClientProvider.GetGraphClient();

				// Update the cache
				itemCacheService.ClearCache(driveId, itemId);

				// Create request body
				DriveItem requestBody = new DriveItem {
					Name = name,
					Folder = new Microsoft.Graph.Models.Folder()
				};

				// Set conflict behavior
				requestBody.AdditionalData = new Dictionary<string, object>
				{
					{ "@microsoft.graph.conflictBehavior", "rename" }
				};

				// GetDriveId's result is copied into itemId for a DRIVE| target, so equal ids mean
				// the drive root; Children must then be posted under the root item's real id, not
				// the drive id.
				if (driveId == itemId) {
					// Parent is 'root'
					// The Graph API docs note that the 'children' function works with the returned item of the 'me/drive/root' method
					var rootItem = await graphClient.Drives[driveId].Root.GetAsync();
					itemId = rootItem.Id;
				}

				var newFolderItem = await graphClient.Drives[driveId].Items[itemId].Children.PostAsync(requestBody);

				// Return result: new folder as a FolderDetails object
				var folderDetails = new FolderDetails {
					Id = newFolderItem.Id,
					DisplayName = newFolderItem.Name,
					Locator = new ItemLocator(destinationFolder.Path.Concat(new string[] { newFolderItem.Id }).ToList()),
					Created = ToUnixTimeMs(newFolderItem.CreatedDateTime),
					Modified = ToUnixTimeMs(newFolderItem.LastModifiedDateTime),
					Children = new List<IItemLocator>(),
					CreatedByName = newFolderItem.CreatedBy?.User?.DisplayName ?? "Unknown",
					ModifiedByName = newFolderItem.LastModifiedBy?.User?.DisplayName ?? "Unknown",
				};

				return new SuccessResult(folderDetails);
			}
			catch (Exception ex) {
				// Every exception, service errors included, is turned into a 500 result carrying
				// only its message, so callers never see a throw.
				return new FailureResult(500, ex.Message);
			}
		}

		/// <summary>
		/// Deletes an item
		/// </summary>
		/// <param name="locator">The item's location</param>
		/// <returns>Nothing for success</returns>
		public async Task<IFileManagerResult> Delete(IItemLocator locator) {
			Log.Info($"Deleting item in {string.Join("/", locator.Path)}");
			try {
				// Guard clause
				// Do not allow for deletion on the top 2 levels (Sites > Site drives| Site drive items)
				if (!CanDelete(locator)) {
					return new FailureResult(500, "Cannot delete this item.");
				}
				(string driveId, string itemId) = GetDriveAndLastItemId(locator);
				// Equal ids mean the locator resolves to the drive itself, which must never be
				// deleted here, even if CanDelete allows it.
				if (driveId == itemId) {
					return new FailureResult(500, "Cannot delete this item.");
				}

				// Make api call
				var graphClient = await graphClientProvider.GetGraphClient();

				// With more than two segments the second-to-last one is a folder id whose cached
				// listing still holds this item; with two or fewer the parent is the drive level
				// and is not cleared here.
				if (locator.Path.Count > 2) {
					// Parent is a folder, can clear that now
					var parentId = locator.Path[locator.Path.Count - 2];
					itemCacheService.ClearCache(driveId, parentId);
				}
				// Both cache entries are cleared before DeleteAsync, so a failed delete still
				// forces a reload on the next listing.
				itemCacheService.ClearCache(driveId, itemId);

				await graphClient.Drives[driveId].Items[itemId].DeleteAsync();

				return new SuccessResult();
			}
			catch(Exception ex) {
				return new FailureResult(500, ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Performs a search query within a specified drive
		/// </summary>
		/// <param name="driveId">The drive to search in</param>
		/// <param name="query">The search query</param>
		/// <param name="isRootSearch">Whether the search is a root-level search, which limits the number of pages read</param>
		/// <returns>List of results</returns>
		private async Task<List<Microsoft.Graph.Models.DriveItem>> SearchWithinDrive(GraphServiceClient graphClient, string driveId, string query, bool isRootSearch) {
			const int maxPageLimit = 20;
			Log.Info($"Searching within drive {driveId} for query: {query}");
			var searchResults = new List<DriveItem>();

			var searchResponse = await graphClient.Drives[driveId].SearchWithQ(query).GetAsync();

			// Process first page
			int pageNumber = 0;
			while (searchResponse != null) {
				pageNumber++;
				Log.Info($"Processing page {pageNumber} of search results for drive {driveId}");

				// Safety check for root-level searches
				if (isRootSearch && pageNumber > maxPageLimit) {
					Log.Warn($"Reached maximum search page limit ({maxPageLimit}) for root-level search in drive {driveId}. Retrieved {searchResults.Count} items so far.");
					break;
				}

				// A page with a null Value adds nothing, and paging continues through its next
				// link.
				if (searchResponse.Value != null) {
					searchResults.AddRange(searchResponse.Value);
				}

				// Handle pagination
				if (searchResponse.OdataNextLink != null) {
					// The next link is a complete URL, so WithUrl replaces the built request and
					// the query is not applied a second time.
					searchResponse = await graphClient.Drives[driveId].SearchWithQ(query).WithUrl(searchResponse.OdataNextLink).GetAsync();
				} else {
					searchResponse = null;
				}
			}
			return searchResults;
		}

		/// <summary>
		/// Performs a search query within a specified folder of a drive
		/// </summary>
		/// <param name="driveId">The drive holding the folder</param>
		/// <param name="folderId">The folder to search in</param>
		/// <param name="query">The search query</param>
		/// <returns>List of results</returns>
		private async Task<List<Microsoft.Graph.Models.DriveItem>> SearchWithinFolder(GraphServiceClient graphClient, string driveId, string folderId, string query) {
			Log.Info($"Searching within folder {folderId} in drive {driveId} for query: {query}");
			var searchResults = new List<DriveItem>();

			var searchResponse = await graphClient.Drives[driveId].Items[folderId].SearchWithQ(query).GetAsync();

			int pageNumber = 0;
			while (searchResponse != null) {
				pageNumber++;
				Log.Info($"Processing page {pageNumber} of search results in folder {folderId}");

				if (searchResponse.Value != null) {
					searchResults.AddRange(searchResponse.Value);
				}

				// Handle pagination
				if (searchResponse.OdataNextLink != null) {
					// Folder searches have no page cap, so a broad query reads every page the
					// service returns.
					searchResponse = await graphClient.Drives[driveId].Items[folderId].SearchWithQ(query).WithUrl(searchResponse.OdataNextLink).GetAsync();
				} else {
					searchResponse = null;
				}
			}
			return searchResults;
		}
	}
}
