/*
 * Implements searching, folder creation and deletion for a file manager backed by drives reached
 * through the Microsoft Graph client. The two search helpers send one Graph search request, then
 * follow each OdataNextLink and gather every page's items into one list. CreateFolder and Delete
 * work out a drive id and item id from the locator's path and refuse levels that cannot be
 * changed. They then clear the ItemCache entries for the affected parent and item before calling
 * Graph. Failures inside their try blocks come back as a 500 failure result carrying the exception
 * message, not as a thrown exception.
 */
using System.Collections.Concurrent;
using System.Runtime.Caching;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Runs a search across a whole drive and follows next links page by page. When
        /// isRootLevelSearch is true, the loop stops as soon as a 21st page has been fetched, so at
        /// most 20 pages are kept. For example, if 25 pages are available, pages 1 to 20 are added
        /// and the 21st fetched page is thrown away. Otherwise it keeps going until Graph sends no
        /// further link.
        /// </summary>
        private static async Task<List<DriveItem>> SearchAllInDriveRootAsync(GraphServiceClient graphClient, string driveId, string searchQuery, bool isRootLevelSearch = false)
        {
            var items = new List<DriveItem>();

            // Search endpoint supports only GET method.
            Logger.Info("Searching within drive " + driveId + " for query: " + searchQuery);
            var result = await graphClient.Drives[driveId].SearchWithQ(searchQuery).GetAsync();

            int pageCount = 0;
            while (result != null)
            {
                pageCount++;
                Logger.Info($"Processing page {pageCount} of search results for drive {driveId}");

                // Check if we've hit the page limit for root-level searches to prevent infinite loops
                if (isRootLevelSearch && pageCount > 20)
                {
                    Logger.Warn($"Reached maximum search page limit ({20}) for root-level search in drive {driveId}. Retrieved {items.Count} items so far.");
                    break;
                }
                // A page may have a null Value; it is skipped and paging still continues from its
                // next link.
                if (result.Value != null)
                {
                    items.AddRange(result.Value);
                }

                // Setting the page to null ends the loop. Otherwise the next link is a full URL,
                // passed through WithUrl on the same search request builder.
                if (result.OdataNextLink == null)
                {
                    result = null;
                }
                else
                {
                    result = await graphClient.Drives[driveId].SearchWithQ(searchQuery).WithUrl(result.OdataNextLink).GetAsync();
                }
            }

            return items;
        }

        /// <summary>
        /// Uses the same paging as the drive-wide search, but the search is limited to one item,
        /// and there is no page limit, so every page Graph returns is read.
        /// </summary>
        private static async Task<List<DriveItem>> SearchAllInFolderAsync(GraphServiceClient graphClient, string driveId, string itemId, string searchQuery)
        {
            Logger.Info($"Searching within folder {itemId} in drive {driveId} for query: {searchQuery}");
            var result = new List<DriveItem>();

            var page = await graphClient.Drives[driveId].Items[itemId].SearchWithQ(searchQuery).GetAsync();

            int pageCount = 0;
            while (page != null)
            {
                pageCount++;
                Logger.Info($"Processing page {pageCount} of search results in folder {itemId}");

                if (page.Value != null)
                {
                    result.AddRange(page.Value);
                }

                if (page.OdataNextLink == null)
                {
                    page = null;
                }
                else
                {
                    page = await graphClient.Drives[driveId].Items[itemId].SearchWithQ(searchQuery).WithUrl(page.OdataNextLink).GetAsync();
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a folder under the location named by the locator's last path segment. An empty
        /// path, or a last segment starting with "SITE|", is refused with 500.
        /// </summary>
        public async Task<IFileManagerResult> CreateFolder(IItemLocator destinationFolder, string name)
        {
            Logger.Info("Creating folder in " + string.Join("/", destinationFolder.Path) + " with name: " + name);
            try
            {
                if (destinationFolder.Path.Count == 0)
                {
                    return new FailureResult(500, "Cannot create a new folder at this level.");
                }

                string lastSegment = destinationFolder.Path.Last();
                if (lastSegment.StartsWith("SITE|"))
                {
                    return new FailureResult(500, "Cannot create a new folder at this level.");
                }

                string? parentId = null;
                string? driveId = null;
                // A "DRIVE|" segment means the drive root. parentId is set equal to driveId here
                // as a marker, and it is replaced further down by the root item's real id.
                if (lastSegment.StartsWith("DRIVE|"))
                {
                    driveId = GetDriveIdFromLocator(destinationFolder);
                    parentId = driveId;
                }
                else
                {
                    (driveId, parentId) = GetDriveAndItemId(destinationFolder);
                }

                GraphServiceClient graphClient = await _graphClientProvider.GetGraphClient(false, false);
                // The cache is cleared with the parent id as resolved from the locator. For a
                // drive-root parent that is still the drive id, because root.Id is only fetched
                // afterwards.
                ItemCache.ClearCache(driveId, parentId);

                if (driveId == parentId)
                {
                    DriveItem? root = await graphClient.Drives[driveId].Root.GetAsync();
                    parentId = root.Id;
                }

                // The "rename" conflict behaviour makes Graph choose a different name instead of
                // failing when a sibling with the same name already exists.
                var newFolder = new DriveItem
                {
                    Name = name,
                    Folder = new Folder(),
                    AdditionalData = new Dictionary<string, object>
                    {
                        { "@microsoft.graph.conflictBehavior", "rename" }
                    }
                };
                DriveItem? created = await graphClient.Drives[driveId].Items[parentId].Children.PostAsync(newFolder);

                // The new folder's locator is the destination path with the created item's id
                // added as the last segment.
                var details = new FolderDetails
                {
                    Id = created.Id,
                    DisplayName = created.Name,
                    Locator = new ItemLocator(destinationFolder.Path.Concat(created.Id).ToList(), null),
                    Created = ToDateTime(created.CreatedDateTime),
                    Modified = ToDateTime(created.LastModifiedDateTime),
                    Children = new List<IItemLocator>(),
                    CreatedByName = created.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = created.LastModifiedBy?.User?.DisplayName ?? "Unknown"
                };
                return new SuccessResult(details);
            }
            catch (Exception ex)
            {
                return new FailureResult(500, ex.Message);
            }
        }

        /// <summary>
        /// Refuses items that CanDeleteItem rejects. It also refuses items whose resolved item id
        /// equals the drive id, which marks the drive root.
        /// </summary>
        public async Task<IFileManagerResult> Delete(IItemLocator locator)
        {
            Logger.Info("Deleting item in " + string.Join("/", locator.Path));
            try
            {
                if (!CanDeleteItem(locator))
                {
                    return new FailureResult(500, "Cannot delete this item.");
                }

                (string driveId, string itemId) = GetDriveAndItemId(locator);
                if (driveId == itemId)
                {
                    return new FailureResult(500, "Cannot delete this item.");
                }

                GraphServiceClient graphClient = await _graphClientProvider.GetGraphClient(false, false);
                // With more than two segments, the second-to-last segment is the parent. A
                // "DRIVE|" parent is mapped to the drive id, the same key CreateFolder uses for
                // drive-root caches. Both caches are cleared before the delete call, so they are
                // already cleared even if the delete then fails.
                if (locator.Path.Count > 2)
                {
                    string parentId = locator.Path[locator.Path.Count - 2];
                    if (parentId.StartsWith("DRIVE|"))
                    {
                        parentId = driveId;
                    }
                    ItemCache.ClearCache(driveId, parentId);
                }
                ItemCache.ClearCache(driveId, itemId);

                await graphClient.Drives[driveId].Items[itemId].DeleteAsync();
                return new SuccessResult(null);
            }
            catch (Exception ex)
            {
                return new FailureResult(500, ex.Message);
            }
        }

        /// <summary>
        /// The explicit interface member forwards to the class's own DelayedInitialize with the
        /// same arguments.
        /// </summary>
        IFileManagerFileProvider IFileManagerFileProvider.DelayedInitialize(IConfigParser config, string configFileDir)
        {
            return this.DelayedInitialize(config, configFileDir);
        }
    }
}
