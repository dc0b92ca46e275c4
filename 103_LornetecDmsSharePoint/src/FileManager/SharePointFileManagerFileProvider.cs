/*
 * Browses, searches and changes SharePoint and OneDrive content through Microsoft Graph, using
 * locator paths built from elements such as "SITE|id", "DRIVE|id", "MISSING|value" and bare item
 * ids. GetItemDetails is the main entry point. Single-element paths go to a site's drive list, a
 * drive's root listing, or a search. Longer paths are completed with site and drive elements taken
 * from _lastLocation, which callers set through SetLastLocation, before the folder's children are
 * listed. Search goes through GetSearchItemDetails, which picks an all-sites, per-site or
 * per-drive search and waits at most 15 seconds for it. Child listings and per-site drive lists go
 * through the static DriveItemCache, which every instance shares; mutations go through the Graph
 * client or ISharePointService.
 */
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint.Adapters;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using System.Web;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Service used for uploads, for resolving drive ids to input files, for item path details
        /// and for the cache of known parent folder paths; the constructor stores it without a null
        /// check.
        /// </summary>
        private readonly ISharePointService _sharePointService;
        /// <summary>
        /// One logger for the whole class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Locator last passed to SetLastLocation, or null until then. GetItemDetails and the
        /// search code read it to fill in SITE and DRIVE elements that a shorter locator lacks.
        /// </summary>
        private ItemLocator _lastLocation;
        /// <summary>
        /// Only read in GetParentLocator, where it is passed to GetRootFolderDetails.
        /// </summary>
        private bool _heavyUsageModeEnabled;
        /// <summary>
        /// Static, so every provider instance shares it. Child listings are stored under
        /// "driveId:itemId", list-based listings under the bare drive id, and site drive lists
        /// under the site id.
        /// </summary>
        private static readonly DriveItemCacheService DriveItemCache = new DriveItemCacheService();

        /// <summary>
        /// Helper to add an element to the item locator.
        /// </summary>
        private static IItemLocator AddElementToLocator(IItemLocator d, string element)
        {
            // Concat plus ToList builds a new list, so the path of the locator passed in is not
            // modified; for example [DRIVE|d] with "x" gives [DRIVE|d, x].
            return new ItemLocator(d.Path.Concat(new[] { element }).ToList());
        }

        /// <summary>
        /// Helper to create a new locator with a different type.
        /// </summary>
        private static IItemLocator WithType(IItemLocator d, string type)
        {
            return new ItemLocator(d.Path, type);
        }

        /// <summary>
        /// Helper to create a new locator without type.
        /// </summary>
        private static IItemLocator WithoutType(IItemLocator d)
        {
            return new ItemLocator(d.Path);
        }

        /// <summary>
        /// Formats a DateTimeOffset to ISO 8601 string, or empty string if null.
        /// </summary>
        private static string FormatDateTime(DateTimeOffset? dt)
        {
            // The "o" round-trip format keeps fractional seconds and the UTC offset; a null value
            // gives an empty string rather than null.
            return dt.HasValue ? dt.Value.ToString("o") : "";
        }

        public SharePointFileManagerFileProvider(ISharePointService sharePointService)
        {
            this._sharePointService = sharePointService;
        }

        /// <summary>
        /// Gets the ids of the SharePoint sites that have at least one drive whose root content the current user can list.
        /// Returns a list of site IDs suitable for use with __STARTLOCATION__.
        /// </summary>
        public static async Task<List<string>> GetRecentSitesAsync(GraphServiceClient graphClient)
        {
            // Searching with "*" asks Graph for sites matching a wildcard. Only the page returned
            // by this call is walked here; unlike GetAllSitesAsync, no next link is followed.
            var sites = await graphClient.Sites
                    .GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.QueryParameters.Search = "*";
                    }).ConfigureAwait(false);

            // A HashSet keeps each site id once; the order of the returned list is not defined by
            // the set.
            var recentAccessibleSites = new HashSet<string>(); // Store unique site IDs

            if (sites?.Value != null)
            {
                foreach (var site in sites.Value)
                {
                    var siteId = site.Id;
                    if (string.IsNullOrEmpty(siteId))
                        continue;

                    // Check if we have permissions for drives
                    var drives = await graphClient.Sites[siteId].Drives.GetAsync().ConfigureAwait(false);

                    if (drives?.Value != null)
                    {
                        foreach (var drive in drives.Value)
                        {
                            var driveId = drive.Id;
                            if (string.IsNullOrEmpty(driveId))
                                continue;

                            // As some drives in teams have restricted access, we try to get the root drive header and if it fails, we skip this drive
                            try
                            {
                                // Cheap probe that selects a single field: if reading the drive
                                // itself fails, the drive is logged and skipped before its
                                // contents are requested.
                                await graphClient.Drives[driveId].GetAsync(requestConfiguration =>
                                {
                                    requestConfiguration.QueryParameters.Select = ["lastModifiedDateTime"];
                                }).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorFormat("Error getting root drive header for site {0}: {1}", siteId, ex.Message);
                                continue;
                            }

                            // Only ids are selected, because the call just tests whether the root
                            // can be listed. A response with a non-null value list counts as
                            // accessible even when the list is empty.
                            var items = await graphClient.Drives[driveId].Items["root"].Children.GetAsync(requestConfiguration =>
                            {
                                requestConfiguration.QueryParameters.Select = ["id"];
                            }).ConfigureAwait(false);

                            if (items?.Value != null)
                            { 
                                // One accessible drive is enough for the site, so the break stops
                                // any further drive calls for it.
                                recentAccessibleSites.Add(siteId);
                                break;
                            }
                        }
                    }
                }
            }

            return recentAccessibleSites.ToList();
        }

        /// <summary>
        /// Determines whether a drive item contains edit permissions (write or owner access).
        /// </summary>
        private static bool HasEditPermissions(List<Microsoft.Graph.Models.Permission> permissions)
        {
            // Permissions whose Roles is null are ignored, and one permission holding "write" or
            // "owner" is enough. An empty list gives false; a null list would throw from Any.
            return permissions.Any(permission => permission.Roles != null && (permission.Roles.Contains("write") || permission.Roles.Contains("owner")));
        }

        private static async Task<List<Microsoft.Graph.Models.DriveItem>> GetChildrenFromDriveAsync(GraphServiceClient graphClient, string driveId, string itemId)
        {
            // Key format "driveId:itemId"; for example drive "d" and item "root" give "d:root",
            // which differs from the bare drive-id key used by GetChildrenFromListAsync.
            var cacheKey = $"{driveId}:{itemId}";

            // The delegate below is handed to DriveItemCache together with the key. It pages
            // through every child of the item and returns them as one list.
            return await DriveItemCache.GetOrLoadChildrenAsync(cacheKey, async () =>
            {
                var allItems = new List<Microsoft.Graph.Models.DriveItem>();
                Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder requestBuilder;

                try
                {
                    // If building the request fails, the error is logged and an empty list is
                    // returned instead of an exception.
                    requestBuilder = graphClient.Drives[driveId].Items[itemId].Children;
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Failed to create request to retrieve children for object {0} in drive {1}. Exception: {2}.", itemId, driveId, ex);
                    return allItems;
                }

                var hasNext = true;
                while (hasNext)
                {
                    // Only id, name, size and lastModifiedDateTime are requested, so other
                    // DriveItem properties of these children are not filled from this response.
                    var response = await requestBuilder.GetAsync(res =>
                        res.QueryParameters.Select = ["id", "name", "size", "lastModifiedDateTime"]).ConfigureAwait(false);

                    allItems.AddRange(response.Value);
                    // Graph signals more pages through OdataNextLink. The loop ends on the first
                    // response without one.
                    hasNext = response.OdataNextLink != null;
                    if (hasNext)
                    {
                        // The next-page URL already carries the query, so a builder is created
                        // directly from it on the same request adapter.
                        requestBuilder = new Microsoft.Graph.Drives.Item.Items.Item.Children.ChildrenRequestBuilder(response.OdataNextLink,
                            graphClient.RequestAdapter);
                    }
                }
                return allItems;
            }).ConfigureAwait(false);
        }

        private static async Task<List<Microsoft.Graph.Models.DriveItem>> GetChildrenFromListAsync(GraphServiceClient graphClient, string driveId)
        {
            // Keyed by the drive id alone, which cannot collide with the "drive:item" keys of
            // child listings.
            var cacheKey = driveId;

            return await DriveItemCache.GetOrLoadChildrenAsync(cacheKey, async () =>
            {
                var allItems = new List<Microsoft.Graph.Models.DriveItem>();
                Microsoft.Graph.Drives.Item.List.Items.ItemsRequestBuilder requestBuilder;

                try
                {
                    requestBuilder = graphClient.Drives[driveId].List.Items;
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Failed to create request to retrieve items for drive {0}. Exception: {1}.", driveId, ex);
                    return allItems;
                }

                var hasNext = true;
                while (hasNext)
                {
                    // Expanding driveItem makes each list item carry its drive item. Items without
                    // one are dropped below, and a page with a null Value adds nothing.
                    var response = await requestBuilder.GetAsync(res =>
                        res.QueryParameters.Expand = ["driveItem"]).ConfigureAwait(false);

                    if (response.Value != null)
                    {   
                        allItems.AddRange(response.Value.Where(item => item?.DriveItem != null).Select(item => item.DriveItem));
                    }

                    hasNext = response.OdataNextLink != null;
                    if (hasNext)
                    {
                        requestBuilder = new Microsoft.Graph.Drives.Item.List.Items.ItemsRequestBuilder(response.OdataNextLink,
                            graphClient.RequestAdapter);
                    }
                }
                
                return allItems;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike GetRecentSitesAsync, this follows every next link, so the result holds all
        /// wildcard-matched sites across pages.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.Site>> GetAllSitesAsync(GraphServiceClient graphClient)
        {
            var allSites = new List<Microsoft.Graph.Models.Site>();
            var allSitesResp = await graphClient.Sites.GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Search = "*";
            }).ConfigureAwait(false);

            if (allSitesResp?.Value != null)
            {
                allSites.AddRange(allSitesResp.Value);

                // The null-conditional check also ends the loop when a later page request returns
                // null; the "*" search is set again on each page request.
                while(allSitesResp?.OdataNextLink != null)
                {
                    allSitesResp = await new Microsoft.Graph.Sites.SitesRequestBuilder(allSitesResp.OdataNextLink, graphClient.RequestAdapter).GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.QueryParameters.Search = "*";
                    }).ConfigureAwait(false);

                    if (allSitesResp?.Value != null)
                    {
                        allSites.AddRange(allSitesResp.Value);
                    }
                }
            }

            return allSites;
        }

        /// <summary>
        /// Chooses one of three search scopes from the locator and from _lastLocation, runs it
        /// under a 15-second timeout, and wraps the hits in a query result. A failed search falls
        /// back to browsing the locator as a folder.
        /// </summary>
        public async Task<IFileManagerResult> GetSearchItemDetails(GraphServiceClient graphClient, IItemLocator locator)
        {
            // Check if we should switch to item-specific search
            if (GetDriveAndItemIds(locator).Item2 == GetLastSearchItemIdIfAny(_lastLocation))
                locator = _lastLocation;

            // The query is the text after the first '|' of the last element, so "MISSING|report"
            // gives "report". An element without '|' throws IndexOutOfRangeException.
            string searchQuery = locator.Path.LastOrDefault()?.Split('|')[1];
            // The last two elements are taken as the parent pair; [SITE|s, DRIVE|d, MISSING|x]
            // gives [DRIVE|d, MISSING|x], and a single-element path gives null.
            IItemLocator parentDriveLocator = locator.Path.Count >= 2 ? new ItemLocator(locator.Path.GetRange(locator.Path.Count - 2, 2)) : null;
            Task<List<DriveItem>> searchTask;
            IFileManagerResult itemDetails;
            var isRootLevelSearch = false;

            // Either
            // 1. SearchInSharePointAsync across all sites
            // 2. SearchInSiteItems across the site of the parent drive
            // 3. SearchItemsInSiteHierarchy across the parent drive in which case we search all subfolders

            // we can use the last drive item, if it has parents as the user is already interacting with that parent
            if (locator.VersionIdentifier != null)
            {
                // A locator carrying a version identifier always searches across every accessible
                // site.
                searchTask = SearchInSharePointAsync(graphClient, searchQuery);
            }
            else if (parentDriveLocator != null && (GetSiteIdFromLocator(_lastLocation) != null || IsDriveItemReachableWithLastLocation(locator)))
            {
                // When _lastLocation has no SITE element, the site is derived from its first
                // element: a DRIVE element costs one Graph lookup for the drive's SharePoint site
                // id, while a SITE element is used directly.
                string siteId = GetSiteIdFromLocator(_lastLocation);
                if (siteId == null)
                {
                    // We know the parent is a drive, so we can use the last locations parent site id
                    var firstPathElementLastLocation = _lastLocation.Path.First().Split('|');
                    var type = firstPathElementLastLocation[0];
                    var id = firstPathElementLastLocation[1];
                    if (type == "DRIVE")
                    {
                        // Only id and sharepointIds are selected, because only
                        // SharepointIds.SiteId is needed from the drive.
                        var drive = await graphClient.Drives[id].GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.QueryParameters.Select = ["id", "sharepointIds"];
                        }).ConfigureAwait(false);
                        if (drive == null)
                        {
                            return new FileManagerFailureResult("Unable to find drive");
                        }

                        siteId = drive.SharepointIds?.SiteId;
                        if (siteId == null)
                        {
                            return new FileManagerFailureResult("Unable to determine parent site of drive");
                        }
                    }
                    else if (type == "SITE")
                    {
                        siteId = id;
                    }
                }

                // For the pair [DRIVE|d, MISSING|x], these give the drive id "d" and the folder
                // item id "MISSING|x", the whole element including its prefix.
                var parentDriveId = GetDriveIdFromLocator(parentDriveLocator);
                var folderItemId = GetDriveAndItemIds(parentDriveLocator).Item2;

                // A MISSING-prefixed folder id selects a site-wide search. The site id is
                // recomputed from the first element of _lastLocation and overwrites the value
                // found above, unless that element is neither DRIVE nor SITE.
                if (!string.IsNullOrEmpty(parentDriveId) && !string.IsNullOrEmpty(folderItemId) && IsItemASite(folderItemId))
                {
                    // We know the parent is a drive, so we can use the last locations parent site id
                    var firstPathElementLastLocation = _lastLocation.Path.First().Split('|');
                    var type = firstPathElementLastLocation[0];
                    var id = firstPathElementLastLocation[1];

                    if (type == "DRIVE")
                    {
                        var drive = await graphClient.Drives[id].GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.QueryParameters.Select = ["id", "sharepointIds"];
                        }).ConfigureAwait(false);
                        if (drive == null)
                        {
                            return new FileManagerFailureResult("Unable to find drive");
                        }

                        siteId = drive.SharepointIds?.SiteId;
                        if (siteId == null)
                        {
                            return new FileManagerFailureResult("Unable to determine parent site of drive");
                        }
                    }
                    else if (type == "SITE")
                    {
                        siteId = id;
                    }

                    // Searches the site's default drive recursively from its root. ignoreErrors
                    // makes a failing site return null instead of throwing.
                    searchTask = SearchInSiteItems(graphClient, siteId, searchQuery, ignoreErrors: true);
                }
                else if (!string.IsNullOrEmpty(parentDriveId) && IsItemADrive(folderItemId))
                {
                    // Walks the whole parent drive from its root, matching names in every
                    // subfolder.
                    searchTask = SearchItemsInSiteHierarchy(graphClient, parentDriveId, "root", searchQuery);
                }
                else
                {
                    // When the parent pair gives no usable drive and folder, the search falls back
                    // to all sites.
                    searchTask = SearchInSharePointAsync(graphClient, searchQuery);
                }
            }
            else if (GetSiteIdFromLocator(_lastLocation) != null)
            {
                // With only a site known, the search stays within the root folder of that site's
                // default drive and does not recurse.
                searchTask = SearchInSiteItems(graphClient, GetSiteIdFromLocator(_lastLocation), searchQuery, ignoreErrors: true, isRootLevelSearch: true);
            }
            else
            {
                // If search query has no forward slashes, search at root level
                if (!searchQuery.Contains("/"))
                {
                    // Without a '/', the hits are not tied to a path: the result below is built
                    // with a null list and only the name query.
                    isRootLevelSearch = true;
                }
                
                // The all-sites search collects hits from every site that GetRecentSitesAsync
                // reports as accessible.
                searchTask = SearchInSharePointAsync(graphClient, searchQuery);
            }

            // Add timeout load the initial item
            var delayTask = Task.Delay(TimeSpan.FromSeconds(15));
            var completedTask = await Task.WhenAny(searchTask, delayTask).ConfigureAwait(false);

            if (completedTask == searchTask)
            {
                List<Microsoft.Graph.Models.DriveItem> searchResult;
                try
                {
                    // Awaiting the finished task rethrows any exception it holds. That failure
                    // leads to the folder-style browse below rather than to a failure result.
                    searchResult = await searchTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Handle search task exceptions when awaiting
                    Log.ErrorFormat("Search task failed: {0}. Falling back to browsing mode.", ex.Message);
                    return await GetSearchItemDetailsAsFolder(graphClient, locator).ConfigureAwait(false);
                }

                if (searchResult != null)
                {
                    // Skip the first portion of the path if the results are site items with a site type first.
                    int portionLengthToSkip = 1 + (locator.Path[0].StartsWith("SITE|") && locator.Path[1].StartsWith("DRIVE|") ? 1 : 0);

                    // Check for version string
                    IItemLocator backupLocator = null;
                    // A URL-decoded query with exactly one '#' is split into a name and a version,
                    // for example "report.docx%23v3" into "report.docx" and "v3", and both build
                    // the backup locator. Any other '#' count leaves the query as it was, still
                    // undecoded.
                    var splitIdAndVersion = HttpUtility.UrlDecode(searchQuery).Split('#');
                    if (splitIdAndVersion.Length == 2)
                    {
                        backupLocator = new ItemLocator(splitIdAndVersion[0], splitIdAndVersion[1]);
                        searchQuery = splitIdAndVersion[0];
                    }

                    if (isRootLevelSearch)
                    {
                        // We searched at the root level of all sites, return None as path since path does not matter in this case
                        itemDetails = new SharePointFileManagerQueryResult(null, nameQuery: searchQuery, backupLocator: backupLocator);
                    }
                    else
                    {
                        // Hits are passed with the skip count so the result can drop the leading
                        // path elements computed above.
                        itemDetails = new SharePointFileManagerQueryResult(searchResult,
                            portionLengthToSkip: portionLengthToSkip, nameQuery: searchQuery, backupLocator);
                    }
                }
                else
                {
                    // Reached only when the search returned null. Failures caught inside the
                    // search methods come back as empty or partial lists, not null.
                    return new FileManagerFailureResult("Search failed");
                }
            }
            else
            {
                // Returned once the 15-second delay finishes first.
                return new FileManagerFailureResult("Search timed out");
            }

            return itemDetails;
        }

        /// <summary>
        /// Browses the locator instead of searching. A SITE element lists that site's drives; a
        /// drive plus an item lists the drive root or the item's children; anything else lists
        /// sites, filtered by id prefix once a last location exists.
        /// </summary>
        private async Task<IFileManagerResult> GetSearchItemDetailsAsFolder(GraphServiceClient graphClient, IItemLocator locator)
        {
            {
                string siteId = GetSiteIdFromLocator(locator);

                string driveId = GetDriveIdFromLocator(locator);
                
                // The item id is the last element, or the drive id itself when the DRIVE element
                // comes last.
                string itemId = GetDriveAndItemIds(locator).Item2;

                SharePointFileManagerResult itemDetails;
                if (siteId != null)
                {
                    // Failure results are returned unchanged; only success results are cast to
                    // SharePointFileManagerResult.
                    var result = await GetSiteAndDrivesDetails(graphClient, siteId).ConfigureAwait(false);
                    if (result.IsSuccess == false)
                    {
                        return result;
                    }
                    itemDetails = (SharePointFileManagerResult)result;   
                }
                else if (driveId != null && itemId != null)
                {
                    if (IsItemASite(itemId))
                    {
                        // The MISSING item is taken as a site entry, so the drive root is listed
                        // with that element's value prefixed by SITE.
                        var result = await GetDriveDetails(graphClient, driveId, "SITE|" + itemId.Substring("MISSING|".Length)).ConfigureAwait(false);
                        if (result.IsSuccess == false)
                        {
                            return result;
                        }

                        itemDetails = (SharePointFileManagerResult)result;
                    }
                    else
                    {
                        // A bare item id lists the children of that item within the drive.
                        var result = await GetDriveItemDetails(graphClient, driveId, itemId).ConfigureAwait(false);
                        if (result.IsSuccess == false)
                        {
                            return result;
                        }

                        itemDetails = (SharePointFileManagerResult)result;
                    }
                }
                else
                {
                    // Same query extraction as in GetSearchItemDetails: the text after the first
                    // '|' of the last element.
                    string searchQuery = locator.Path.LastOrDefault()?.Split('|')[1];

                    if (_lastLocation == null)
                    {
                        // With no stored location, the default "*" query lists every site.
                        var result = await GetSharePointEntryAndSitesChoice(graphClient).ConfigureAwait(false);
                        if (result.IsSuccess == false)
                        {
                            return result;
                        }

                        itemDetails = (SharePointFileManagerResult)result;  
                    }
                    else
                    {
                        // With a stored location, only sites whose id starts with the query
                        // (ignoring case) are listed.
                        var result = await GetSharePointEntryAndSitesChoice(graphClient, searchQuery).ConfigureAwait(false);
                        if (result.IsSuccess == false)
                        {
                            return result;
                        }

                        itemDetails = (SharePointFileManagerResult)result;   
                    }

                    // Rewraps the site listing as a query result that drops the first element of
                    // the known path and carries the search text.
                    itemDetails = new SharePointFileManagerQueryResult(itemDetails.KnownPath.Skip(1), (string)searchQuery);
                }

                return itemDetails;
            }
        }

        /// <summary>
        /// Builds a [SITE|siteId, DRIVE|driveId] locator labelled with the drive name for each
        /// document-library drive of each given site. Sites are visited one after another, each
        /// with a newly created Graph client.
        /// </summary>
        private static async Task<List<ItemLocator>> SearchInSitesAndGetSubdirectories(List<Microsoft.Graph.Models.Site> sites, string searchQuery)
        {
            var itemLocators = new List<ItemLocator>();
            
            foreach (var site in sites)
            {
                var graphClient = GraphProvider.CreateServiceClient();
                var children = await graphClient.Sites[site.Id].Drives.GetAsync().ConfigureAwait(false);

                if (children?.Value != null)
                {
                    var drives = children.Value;

                    foreach (var drive in drives)
                    {
                        // Only drives whose DriveType is "documentLibrary" are kept; other drive
                        // types are skipped.
                        if (drive.DriveType == "documentLibrary")
                        {
                            itemLocators.Add(new ItemLocator([$"SITE|{site.Id}", $"DRIVE|{drive.Id}"],
                                drive.Name));
                        }
                    }
                }
            }

            return itemLocators;
        }

        /// <summary>
        /// Only the first page of the wildcard site search is used. A null response gives null
        /// rather than an empty list.
        /// </summary>
        private static async Task<List<ItemLocator>> SearchInSitesItems(GraphServiceClient graphClient, string searchQuery)
        {
            var allSitesResp = await graphClient.Sites.GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Search = "*";
            }).ConfigureAwait(false);

            if (allSitesResp != null)
            {
                var allSites = allSitesResp.Value ?? [];

                return await SearchInSitesAndGetSubdirectories(allSites, searchQuery).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Collects hits from every site GetRecentSitesAsync reports, searching them concurrently.
        /// Any exception, including one from finding the sites, is logged and leaves the returned
        /// list empty.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.DriveItem>> SearchInSharePointAsync(GraphServiceClient graphClient,
            string searchQuery)
        {
            var allItems = new List<Microsoft.Graph.Models.DriveItem>();

            try
            {
                // Get all sites where files are accessible
                var recentSites = await GetRecentSitesAsync(graphClient).ConfigureAwait(false);
                if (recentSites == null || recentSites.Count == 0)
                {
                    Log.Error("No recent SharePoint sites found with accessible files.");
                    return allItems;
                }

                // ToList starts every per-site search immediately, so the searches run
                // concurrently and WhenAll waits for all of them.
                var tasks = recentSites.Select(siteId => 
                    SearchInSiteItems(graphClient, siteId, searchQuery, ignoreErrors: true))
                    .ToList();
                var results = await Task.WhenAll(tasks).ConfigureAwait(false);
                foreach (var result in results)
                {
                    // A site search that swallowed an error returns null, so that site adds
                    // nothing.
                    if (result != null)
                    {
                        allItems.AddRange(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"SearchInSharePointAsync failed: {ex.InnerException?.Message ?? ex.Message}");
            }

            return allItems;
        }

        /// <summary>
        /// Depth-first walk from the given folder that keeps every child whose name contains the
        /// query, ignoring case. For example "Plan" matches "project plan.docx". Matching folders
        /// are still searched into, and each folder costs one child listing unless it is cached.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.DriveItem>> SearchItemsInSiteHierarchy(GraphServiceClient graphClient,
            string driveId,
            string folderDriveItemId,
            string searchQuery,
            bool ignoreErrors = false)
        {
            var allItems = new List<Microsoft.Graph.Models.DriveItem>();

            try
            {
                // Get directory data
                var children = await GetChildrenFromDriveAsync(graphClient, driveId, folderDriveItemId).ConfigureAwait(false);

                foreach (var child in children)
                {
                    if (child.Name.ToLower().Contains(searchQuery.ToLower()))
                    {
                        allItems.Add(child);
                    }

                    if (child.Folder != null)
                    {
                        // ignoreErrors is passed down, so a failing subfolder is logged and
                        // skipped while the hits found elsewhere are kept.
                        allItems.AddRange(await SearchItemsInSiteHierarchy(graphClient, driveId, child.Id, searchQuery, ignoreErrors).ConfigureAwait(false));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ignoreErrors)
                {
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }

                Log.Error($"Error getting files in folder {folderDriveItemId}. Skipping this folder: {ex.Message}", ex);
            }

            return allItems;
        }

        /// <summary>
        /// Finds the site's default drive through Sites[id].Drive, then searches it either at root
        /// level or through the whole folder tree.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.DriveItem>> SearchInSiteItems(GraphServiceClient graphClient, string siteId, string searchQuery,
            bool ignoreErrors = false, bool isRootLevelSearch = false)
        {
            try
            {
                var allItems = new List<Microsoft.Graph.Models.DriveItem>();
                // Get the root drive for the site
                var rootDrive = await graphClient.Sites[siteId].Drive.GetAsync(requestConfiguration =>
                {
                    // Only the id is needed to address the drive afterwards.
                    requestConfiguration.QueryParameters.Select = ["id"];
                }).ConfigureAwait(false);
                if (rootDrive != null)
                {
                    var rootDriveId = rootDrive.Id;
                    if (isRootLevelSearch)
                    {
                        allItems.AddRange(await SearchRootLevel(graphClient, rootDriveId, searchQuery, ignoreErrors) .ConfigureAwait(false));
                    }
                    else
                    {
                        allItems.AddRange(await SearchItemsInSiteHierarchy(graphClient, rootDriveId, "root", searchQuery, ignoreErrors).ConfigureAwait(false));
                    }
                }

                return allItems;
            }
            catch (Exception ex)
            {
                if (!ignoreErrors)
                {
                    throw;
                }

                Log.Error($"Error getting items for site {siteId}. Skipping this site: {ex.Message}", ex);
            }

            // Null, not an empty list, marks a site whose failure was ignored; callers skip null
            // results.
            return null;
        }

        /// <summary>
        /// Compares the query against the drive root's direct children only, ignoring case.
        /// Failures from the child listing propagate to the caller.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.DriveItem>> SearchRootLevel(GraphServiceClient graphClient, string driveId, string searchQuery, bool ignoreErrors = false)
        {
            var allItems = new List<Microsoft.Graph.Models.DriveItem>();
            var children = await GetChildrenFromDriveAsync(graphClient, driveId, "root").ConfigureAwait(false);

            foreach (var child in children)
            {
                if (child.Name.ToLower().Contains(searchQuery.ToLower()))
                {
                    allItems.Add(child);
                }
            }

            return allItems;

        }

        /// <summary>
        /// Uses Graph's own search endpoint from the drive root. Later pages are appended to the
        /// list of the first page; the Select fields are set on the first request only.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.DriveItem>> SearchInDriveItems(GraphServiceClient graphClient, string driveId, string searchQuery, 
            bool ignoreErrors = false, bool isRootLevelSearch = false)
        {
            var results = await graphClient.Drives[driveId].Items["root"].SearchWithQ(searchQuery).GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Select = new[]
                {
                    "id",
                    "sharepointIds",
                    "lastModifiedDateTime",
                    "name",
                    "parentReference",
                    "size"
                };
            }).ConfigureAwait(false);

            var items = results?.Value;
            // A first response without a value list skips paging and returns null.
            while (items != null && !string.IsNullOrEmpty(results!.OdataNextLink))
            {
                results = await graphClient.Drives[driveId].Items["root"].SearchWithQ(searchQuery)
                    .WithUrl(results.OdataNextLink).GetAsync().ConfigureAwait(false);
                items.AddRange(results?.Value ?? new List<Microsoft.Graph.Models.DriveItem>());
            }

            return items;
        }
        
        /// <summary>
        /// Lists a site's drives as directory entries with no size. Each entry's locator is
        /// [SITE|siteId, DRIVE|driveId], which GetItemDetails can open later.
        /// </summary>
        private async Task<IFileManagerResult> GetSiteAndDrivesDetails(GraphServiceClient graphClient, string siteId)
        {
            var drives = await GetSiteDrivesAsync(graphClient, siteId).ConfigureAwait(false);

            return new SharePointFileManagerResult(drives.Select(s => (
                label: s.Name,
                subDetailsWithPath: (ItemLocator) new ItemLocator(new List<string>
                {
                    "SITE|" + siteId,
                    "DRIVE|" + s.Id
                }, null),
                dateModified: s.LastModifiedDateTime,
                dateModifiedSource: null,
                size: null,
                sizeSource: FileSizeSource.FileDoesNotExist,
                type: "Cloud Drive",
                isDirectory: true
            )).ToList());
        }

        /// <summary>
        /// Lists the drive root. Each child path starts with the given prefix, so the prefix
        /// "SITE|abc" gives [SITE|abc, DRIVE|d, childId].
        /// </summary>
        private async Task<IFileManagerResult> GetDriveDetails(GraphServiceClient graphClient, 
            string driveId, 
            string pathPrefix)
        {
            var childItems = await GetChildrenFromDriveAsync(graphClient, driveId, "root").ConfigureAwait(false);

            if (childItems == null)
            {
                return new FileManagerFailureResult($"Failed to get drive items for site drive {driveId}", HttpStatusCode.InternalServerError);
            }

            return new SharePointFileManagerResult(childItems.Select(c => (
                    label: c.Name,
                    subDetailsWithPath: (ItemLocator)new ItemLocator(new List<string>
                    {
                        pathPrefix,
                        "DRIVE|" + driveId,
                        c.Id
                    }, null),
                    dateModified: c.LastModifiedDateTime,
                    dateModifiedSource: null,
                    size: (long?)c.Size,
                    sizeSource: FileSizeSource.FileLocatorRequired,
                    type: "Drive Item",
                    isDirectory: c.Folder != null || c.Package != null,
                    isOneNote: c.Package != null && c.Package.Type == "oneNote"
                )).ToList());
        }

        /// <summary>
        /// Lists the children of one item, with child paths [DRIVE|driveId, childId] and no site
        /// element. Graph errors are mapped to HTTP-style failure results.
        /// </summary>
        private async Task<IFileManagerResult> GetDriveItemDetails(GraphServiceClient graphClient, string driveId, string itemId)
        {
            try
            {
                var childItems = await GetChildrenFromDriveAsync(graphClient, driveId, itemId).ConfigureAwait(false);

                if (childItems == null)
                {
                    return new FileManagerFailureResult($"Failed to get drive items for site drive {driveId}", HttpStatusCode.InternalServerError);
                }

                return new SharePointFileManagerResult(childItems.Select(c => (
                        label: c.Name,
                        subDetailsWithPath: (ItemLocator) new ItemLocator(new List<string>
                        {
                            "DRIVE|" + driveId,
                            c.Id
                        }, null),
                        dateModified: c.LastModifiedDateTime,
                        dateModifiedSource: null,
                        size: (long?) c.Size,
                        sizeSource: FileSizeSource.FileLocatorRequired,
                        type: "Drive Item",
                        isDirectory: c.Folder != null || c.Package != null,
                        isOneNote: c.Package != null && c.Package.Type == "oneNote"
                    )).ToList());
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError graphEx)
            {
                // 404 and 403 keep their status code and the Graph message; every other Graph
                // error becomes a generic 500 failure.
                if (graphEx.ResponseStatusCode != null && (graphEx.ResponseStatusCode == (int)System.Net.HttpStatusCode.NotFound))
                {
                    return new FileManagerFailureResult($"File not found: {graphEx.Message}", HttpStatusCode.NotFound);
                }
                else if (graphEx.ResponseStatusCode != null && (graphEx.ResponseStatusCode == (int)System.Net.HttpStatusCode.Forbidden))
                {
                    return new FileManagerFailureResult($"Access denied: {graphEx.Message}", HttpStatusCode.Forbidden);
                }

                return new FileManagerFailureResult($"Failed to get drive items for site drive {driveId}", HttpStatusCode.InternalServerError);
            }
            catch (Exception ex)
            {
                // Handle general exceptions
                Log.Error($"Error retrieving drive items for site drive {driveId}: {ex.Message}");
                return new FileManagerFailureResult($"Failed to get drive items for site drive {driveId}", HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Loads every site across all pages, sorts them by id, keeps those matching the query, and
        /// attaches each kept site's drive list through the shared cache.
        /// </summary>
        private static async Task<List<Microsoft.Graph.Models.Site>> GetAllSitesStartingWithAsync(GraphServiceClient graphClient, string searchQuery)
        {
            var allSites = await GetAllSitesAsync(graphClient).ConfigureAwait(false);

            var filteredSites = new List<Microsoft.Graph.Models.Site>();

            if (allSites?.Any() == true)
            {
                // sort by id
                allSites.Sort((a, b) => a.Id.CompareTo(b.Id));

                // "*" keeps everything; otherwise the id must start with the query, ignoring case,
                // so "ab" keeps "ABx" and "abY".
                filteredSites.AddRange(allSites.Where(s => searchQuery == "*" || s.Id.StartsWith(searchQuery, StringComparison.OrdinalIgnoreCase)));

                // pre-fill drives if cheap
                foreach (var s in filteredSites)
                {
                    // Sites are handled one at a time, so each uncached site adds one sequential
                    // Graph call. A failed drive lookup gives that site an empty drive list
                    // instead of an error.
                    s.Drives = await DriveItemCache.GetOrLoadDrivesAsync(s.Id, async () =>
                    {
                        try
                        {
                            var drivesResp = await graphClient.Sites[s.Id].Drives.GetAsync().ConfigureAwait(false);
                            return drivesResp?.Value?.ToList() ?? [];
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Failed to retrieve drives for site {s.Id}: {ex.Message}", ex);
                            return [];
                        }
                    }).ConfigureAwait(false);
                }
            }
            return filteredSites;
        }

        /// <summary>
        /// Turns the filtered sites into at most 1000 directory entries, each with a single-element
        /// [SITE|id] locator. Any exception becomes a failure result that carries the message.
        /// </summary>
        private async Task<IFileManagerResult> GetSharePointEntryAndSitesChoice(GraphServiceClient graphClient, string searchQuery = "*", bool ignoreErrors = false)
        {
            try
            {
                var allSites = await GetAllSitesStartingWithAsync(graphClient, searchQuery).ConfigureAwait(false);
                // The log records the full site count next to the count actually returned after
                // the 1000 cap.
                Log.Info($"Fetched list of site with no search query, got {allSites.Count} normal results, returning {allSites.Take(1000).ToList().Count}");

                return new SharePointFileManagerResult(allSites.Take(1000).Select(s => (
                    label: s.DisplayName ?? s.Name ?? s.Id,
                    subDetailsWithPath: (ItemLocator)new ItemLocator(new List<string> { "SITE|" + s.Id }, null),
                    dateModified: DateTime.UtcNow,
                    dateModifiedSource: null,
                    size: null,
                    sizeSource: FileSizeSource.FileDoesNotExist,
                    type: "SharePoint Cloud Drive",
                    isDirectory: true
                )).ToList());
            }
            catch (Exception ex)
            {
                Log.Error($"Error while fetching all sites: {ex.Message}", ex);
                return new FileManagerFailureResult($"Failed to list all sites: {ex.Message}");
            }
        }

        /// <summary>
        /// Lists a drive root with child paths [DRIVE|driveId, childId]. Every exception is logged
        /// and turned into a failure result that carries its message.
        /// </summary>
        private async Task<IFileManagerResult> GetDrive(GraphServiceClient graphClient,
            string driveId)
        {
            IList<Microsoft.Graph.Models.DriveItem> childItems = null;
            try
            {
                childItems = await GetChildrenFromDriveAsync(graphClient, driveId, "root").ConfigureAwait(false);

                if (childItems == null)
                {
                    return new FileManagerFailureResult($"Failed to get drive items for site drive {driveId}", HttpStatusCode.InternalServerError);
                }

                return new SharePointFileManagerResult(childItems.Select(c => (
                    label: c.Name,
                    subDetailsWithPath: (ItemLocator) new ItemLocator(new List<string>
                    {
                        "DRIVE|" + driveId,
                        c.Id
                    }, null),
                    dateModified: c.LastModifiedDateTime,
                    dateModifiedSource: null,
                    size: (long?)c.Size,
                    sizeSource: FileSizeSource.FileLocatorRequired,
                    type: "Drive Item",
                    isDirectory: c.Folder != null || c.Package != null,
                    isOneNote: c.Package != null && c.Package.Type == "oneNote"
                )).ToList());
                }
            catch (Exception ex)
            {
                Log.Error($"Error getting root selection all sites: {ex.Message}", ex);
                return new FileManagerFailureResult($"Failed to get root selection all sites. {ex.Message}");
            }
        }

        /// <summary>
        /// Dispatches on the shape of the locator path. One element opens a site, a drive, a
        /// MISSING entry or a search. A longer path is first completed from _lastLocation and then
        /// listed as a folder, with a synthetic hierarchy entry added when a site is known.
        /// </summary>
        public async Task<IFileManagerResult> GetItemDetails(IItemLocator locator)
        {
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            // Logs whether the call runs on the WPF dispatcher thread; without a current
            // Application the value is false.
            bool isDispatcherThread = System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? false;
            Log.Info($"[ENTER] GetItemDetails - Locator: {locator}, VersionIdentifier: '{locator.VersionIdentifier}', ThreadId={threadId}, IsDispatcherThread={isDispatcherThread}");

            if (locator == null)
            {
                throw new ArgumentNullException(nameof(locator));
            }

            try
            {
                // The Graph client is created with the locator's version identifier, which is null
                // for ordinary locators.
                var graphClient = GraphProvider.CreateServiceClient(locator.VersionIdentifier);

                if (locator.Path.Count == 1)
                {
                    if (locator.Path[0].StartsWith("SITE|"))
                    {
                        string siteId = GetSiteIdFromLocator(locator);

                        if (siteId == null)
                        {
                            return new FileManagerFailureResult("Site Id not valid");
                        }

                        // A path of only [SITE|id] lists that site's drives.
                        return await GetSiteAndDrivesDetails(graphClient, siteId).ConfigureAwait(false);
                    }

                    if (locator.Path[0].StartsWith("DRIVE|"))
                    {
                        string driveId = GetDriveIdFromLocator(locator);

                        if (driveId == null)
                        {
                            return new FileManagerFailureResult("Drive Id not valid");
                        }

                        // A path of only [DRIVE|id] lists that drive's root.
                        return await GetDrive(graphClient, driveId).ConfigureAwait(false);
                    }

                    // Search
                    if (locator.Path[0].StartsWith("MISSING|"))
                    {
                        string missingPath = locator.Path[0].Split('|')[1];

                        // A MISSING value beginning with "b!" in any case is taken as a drive id,
                        // and that drive's root is listed directly.
                        bool isDriveId = missingPath.StartsWith("b!", StringComparison.OrdinalIgnoreCase);
                        if (isDriveId)
                        {
                            var driveResult = await GetDrive(graphClient, missingPath).ConfigureAwait(false);
                            return driveResult;
                        }
                        else
                        {
                            // Any other MISSING value is browsed through the folder fallback,
                            // using a locator rebuilt from just that element.
                            var parsedLocator = new ItemLocator(new List<string> { locator.Path[0] }, null);
                            var list = await GetSearchItemDetailsAsFolder(graphClient, parsedLocator).ConfigureAwait(false);
                            return list;
                        }
                    }

                    // A single element of any other form is treated as a search query.
                    return await GetSearchItemDetails(graphClient, locator).ConfigureAwait(false);
                }

                // We know that the second element of the path is the drive id
                string secondFolderDriveId = GetDriveIdFromLocator(locator);

                // If the last location has no parent information, we add the major parent information (SITE + DRIVE)
                if (_lastLocation != null && ((_lastLocation.Path.Count > 0 && !PointsToItem(locator)) || IsDriveItemReachableWithLastLocation(locator)))
                {
                    // Extract the last location especially the site id
                    string siteId = GetSiteIdFromLocator(_lastLocation);
                    // secondFolderDriveId comes from the last DRIVE element, read before the
                    // locator is rebuilt, and it drives the listing below. This block runs when a
                    // last location exists and either the locator ends in a SITE or DRIVE element,
                    // or it is too short or lacks a drive id. The site falls back to the first
                    // element of the last location.
                    if (siteId == null)
                    {
                        // We know the parent is a drive, so we can use the last locations parent site id
                        var firstPathElementLastLocation = _lastLocation.Path.First().Split('|');
                        var type = firstPathElementLastLocation[0];
                        var id = firstPathElementLastLocation[1];
                        if (type == "DRIVE")
                        {
                            var drive = await graphClient.Drives[id].GetAsync(requestConfiguration =>
                            {
                                requestConfiguration.QueryParameters.Select = ["id", "sharepointIds"];
                            }).ConfigureAwait(false);

                            if (drive == null)
                            {
                                return new FileManagerFailureResult(
                                    "The Drive of the parent of this item could not be determined.");
                            }

                            siteId = drive.SharepointIds?.SiteId;
                            if (siteId == null)
                            {
                                return new FileManagerFailureResult("Unable to determine parent site of drive");
                            }
                        }
                        else if (type == "SITE")
                        {
                            siteId = id;
                        }
                    }

                    // For example [DRIVE|d, x] with site s becomes [SITE|s, DRIVE|d, x].
                    if (siteId != null && locator.Path.Count == 2)
                    {
                        // Add the missing site information
                        locator = new ItemLocator(new List<string>
                        {
                            "SITE|" + siteId
                        }.Concat(locator.Path).ToList(), null);
                    }
                    else if (siteId != null && locator.Path.Count >= 3 && PointsToItem(locator))
                    {
                        // Add the missing site and drive information
                        var driveId = GetDriveIdFromLocator(locator);
                        // The first two elements are replaced; for example [DRIVE|d, MISSING, x]
                        // with site s becomes [SITE|s, DRIVE|d, x]. The drive id is taken from the
                        // last DRIVE element.
                        locator = new ItemLocator(new List<string>
                        {
                            "SITE|" + siteId,
                            "DRIVE|" + driveId
                        }.Concat(locator.Path.GetRange(2, locator.Path.Count - 2)).ToList(), null);
                    }
                    else if (IsDriveItemReachableWithLastLocation(locator))
                    {
                        // Add the missing drive information
                        var output = await ResolveMissingElementsOfLocatorPath(locator).ConfigureAwait(false);
                        // The cast holds because ResolveMissingElementsOfLocatorPath returns
                        // either a new ItemLocator or the locator it was given.
                        locator = (ItemLocator)output;
                    }
                }

                // Verify that our items are now built like SITE|<site-id> | DRIVE|<drive-id> | <folder-item-id>
                var folderItemId = GetDriveAndItemIds(locator).Item2;
                // The folder id is the last element of the possibly rebuilt locator, or the drive
                // id itself when the DRIVE element comes last; the drive id is the value read
                // before the rebuild.
                var childItems = await GetChildrenFromDriveAsync(graphClient, secondFolderDriveId, folderItemId).ConfigureAwait(false);

                string siteIdForPath = GetSiteIdFromLocator(locator);

                // No SITE element anywhere means the children get drive-only paths.
                var onlyOnedrive = siteIdForPath == null;
                if (onlyOnedrive)
                {
                    // Each child maps to [DRIVE|driveId, childId]; the folder's own path is copied
                    // into a fresh locator, and the third locator labels the listing after the
                    // first path element.
                    return new SharePointFileManagerResult(childItems.Select((ApiMapper.MapDriveItemToCloudDriveItem(
                        subDetails: (ii) => new ItemLocator(new List<string>
                        {
                            "DRIVE|" + secondFolderDriveId,
                            ii.Id
                        })))).ToArray(),
                        new ItemLocator(locator.Path, null),
                        new ItemLocator($"Cloud Drive {locator.Path[0]}"));
                }

                // Appends a synthetic folder entry whose id joins site, drive and folder with '/'.
                // For example s, d and f give "s/d/f", named "f.Sharepoint Hierarchy".
                childItems.Add(new DriveItem()
                {
                    Id = siteIdForPath + "/" + secondFolderDriveId + "/" + folderItemId,
                    Folder = new Folder(),
                    Name = folderItemId + ".Sharepoint Hierarchy"
                });

                // With a site known, every child path carries three elements: [SITE|siteId,
                // DRIVE|driveId, childId].
                return new SharePointFileManagerResult(childItems.Select((ApiMapper.MapDriveItemToCloudDriveItem(
                        subDetails: (ii) => new ItemLocator(new List<string>
                        {
                            "SITE|" + siteIdForPath,
                            "DRIVE|" + secondFolderDriveId,
                            ii.Id
                        })))).ToArray(),
                    new ItemLocator(locator.Path, null),
                    new ItemLocator($"Cloud Drive {locator.Path[0]}"));
            }
            catch (Exception e)
            {
                // Only an ODataError wrapped as the inner exception is mapped to 404 or 403; any
                // other failure becomes a generic failure result.
                if (e.InnerException is ODataError odataException)
                {
                    if (odataException.ResponseStatusCode != null && odataException.ResponseStatusCode == (int)System.Net.HttpStatusCode.NotFound)
                    {
                        return new FileManagerFailureResult($"File not found: {odataException.Message}", HttpStatusCode.NotFound);
                    }

                    if (odataException.ResponseStatusCode != null && odataException.ResponseStatusCode == (int)System.Net.HttpStatusCode.Forbidden)
                    {
                        return new FileManagerFailureResult($"Access denied: {odataException.Message}", HttpStatusCode.Forbidden);
                    }
                }

                // The logged path is the locator as rebuilt above, if the rebuild finished before
                // the failure.
                Log.Error($"Failed to list Sharepoint drive item with path:\n{string.Join("\n", locator.Path)}", e);

                Log.Info($"[EXIT] GetItemDetails failed with exception: {e.Message}");
                return new FileManagerFailureResult($"Failed to get drive items for {string.Join("/", locator.Path)}");
            }
            finally
            {
                // Runs after every return and every caught failure, so each ENTER log line has a
                // matching completion line.
                Log.Info($"[EXIT] GetItemDetails completed");
            }
        }

        /// <summary>
        /// Uploads synchronously by blocking on the service call. A SharePointFailure result is
        /// logged and rethrown as a plain Exception that carries the same message.
        /// </summary>
        public void SaveFile(IItemLocator destinationFolder, string localPath, string name)
        {
            Log.Info($"Saving file to {string.Join("/", destinationFolder.Path)} with name: {name}");
            // When the DRIVE element comes last, the drive id doubles as the folder id, so the
            // upload targets that value.
            var folderItemId = GetDriveAndItemIds(destinationFolder).Item2;
            var folderDriveId = GetDriveIdFromLocator(destinationFolder);

            var driveItem = _sharePointService.UploadFile(folderDriveId, folderItemId, localPath, name).ConfigureAwait(false).GetAwaiter().GetResult();

            if (driveItem is SharePointFailure failure)
            {
                Log.Error($"Error saving file: {failure.ErrorMessage}");
                throw new Exception(failure.ErrorMessage);
            }
        }

        public Dms.InputFile.IInputFile MapLocatorToInputFile(IItemLocator locator)
        {
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            bool isDispatcherThread = System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? false;
            Log.Info($"[ENTER] MapLocatorToInputFile for locator: {string.Join("/", locator.Path)}, ThreadId={threadId}, IsDispatcherThread={isDispatcherThread}");

            var folderItemId = GetDriveAndItemIds(locator).Item2;
            var folderDriveId = GetDriveIdFromLocator(locator);

            Log.Info($"Calling ResolveFromDriveIds for drive={folderDriveId}, item={folderItemId}, ThreadId={threadId}");
            // Blocks the calling thread until the service resolves the item. The locator's version
            // identifier is passed through, so a versioned locator maps to that version.
            var file = _sharePointService.ResolveFromDriveIds(folderDriveId, folderItemId, locator.VersionIdentifier).ConfigureAwait(false).GetAwaiter().GetResult();

            Log.Info($"[EXIT] MapLocatorToInputFile completed successfully, ThreadId={threadId}");
            return file;
        }

        public IItemLocator MapInputFileToLocator(Dms.InputFile.IInputFile inputFile)
        {
            Log.Info($"Mapping input file to locator for file from source: {inputFile.Source}");

            // Only SharePoint-sourced files are accepted, which makes the cast below valid for
            // files that report that source.
            if (inputFile.Source != FileSource.SharePoint)
            {
                throw new InvalidOperationException("Input file is not from SharePoint.");
            }

            // Direct cast since we've verified the type
            var sharepointFile = (SharePointFileDescriptor)inputFile;
            // The tuple is read as optional site id, drive id and item id; the path becomes
            // [SITE|s, DRIVE|d, MISSING, i], or [DRIVE|d, MISSING, i] when the site id is null.
            var itemDetails = _sharePointService.GetDriveItemPathDetails(sharepointFile).ConfigureAwait(false).GetAwaiter().GetResult();

            var pathList = new List<string>();
            if (itemDetails.Item1 != null)
            {
                pathList.Add("SITE|" + itemDetails.Item1);
            }

            pathList.Add("DRIVE|" + itemDetails.Item2);
            // This element is the plain word "MISSING" with no '|' suffix, unlike the
            // "MISSING|value" elements used elsewhere.
            pathList.Add("MISSING");
            pathList.Add(itemDetails.Item3);

            var locator = new ItemLocator(pathList);
            return locator;
        }

        public IItemLocator GetLastLocation()
        {
            return _lastLocation;
        }

        public void SetLastLocation(IItemLocator locator)
        {
            // The cast requires an ItemLocator; any other IItemLocator implementation throws
            // InvalidCastException.
            _lastLocation = (ItemLocator)locator;
        }

        public void SetHeavyUsageModeEnabled(bool enabled)
        {
            _heavyUsageModeEnabled = enabled;
        }
        
        /// <summary>
        /// Posts a new folder under the destination item, which is the drive id itself when the
        /// DRIVE element comes last. Any exception is logged and returns a failure result without
        /// details.
        /// </summary>
        public async Task<IFileManagerResult> CreateFolderItem(IItemLocator destinationFolder, string name)
        {
            try
            {
                var graphClient = GraphProvider.CreateServiceClient();
                string driveId = GetDriveIdFromLocator(destinationFolder);
                var itemId = GetDriveAndItemIds(destinationFolder).Item2;

                var result = await graphClient.Drives[driveId].Items[itemId]
                    .Children.PostAsync(new Microsoft.Graph.Models.DriveItem { Folder = new Microsoft.Graph.Models.Folder(), Name = name }).ConfigureAwait(false);

                return new SharePointFileManagerMutationResult();
            }
            catch (Exception ex)
            {
                Log.Error($"Error creating folder: {ex.Message}", ex);
                return new FileManagerFailureResult();
            }
        }
        
        /// <summary>
        /// Resolves the file before renaming it, so the descriptor's local name is the one read
        /// before the rename. Unless that name is the untitled identifier, the item ids are then
        /// associated with that local file.
        /// </summary>
        public async Task<IFileManagerResult> RenameItem(IItemLocator locator, string name)
        {
            try
            {
                var graphClient = GraphProvider.CreateServiceClient();
                var (driveId, itemId) = GetDriveAndItemIds(locator);
                var file = _sharePointService.ResolveFromDriveIds(driveId, itemId, null).ConfigureAwait(false).GetAwaiter().GetResult();

                var result = await graphClient.Drives[driveId].Items[itemId].PatchAsync(new Microsoft.Graph.Models.DriveItem { Name = name }).ConfigureAwait(false);

                if (file.GetLocalDescriptorName() != AppConstants.UntitledFileNameIdentifier)
                {
                    _sharePointService.AssociateNewCloudFileWithSavedFile(file.GetLocalDescriptorName(), driveId, itemId);
                }

                return new SharePointFileManagerMutationResult();
            }
            catch (Exception ex)
            {
                Log.Error($"Error renaming item: {ex.Message}", ex);
                return new FileManagerFailureResult();
            }
        }
        
        public async Task<IFileManagerResult> DeleteItem(IItemLocator locator)
        {
            try
            {
                var graphClient = GraphProvider.CreateServiceClient();
                string driveId = GetDriveIdFromLocator(locator);
                var itemId = GetDriveAndItemIds(locator).Item2;
                
                // Resolved before the delete, so a failure to resolve the item ends in the catch
                // block and the delete is never sent.
                var result = _sharePointService.ResolveFromDriveIds(driveId, itemId, null).ConfigureAwait(false).GetAwaiter().GetResult();

                await graphClient.Drives[driveId].Items[itemId].DeleteAsync().ConfigureAwait(false);
                return new SharePointFileManagerMutationResult();
            }
            catch (Exception ex)
            {
                Log.Error($"Error deleting item: {ex.Message}", ex);
                return new FileManagerFailureResult();
            }
        }
        
        /// <summary>
        /// Computes the parent to navigate to. A MISSING item id gives the drive's [SITE|site,
        /// DRIVE|drive] pair; a drive that its site does not list gives [SITE|site]; anything else,
        /// including a failed drive lookup, falls back to the root folder details.
        /// </summary>
        public async Task<IFileManagerResult> GetParentLocator(IItemLocator locator)
        {
            var graphClient = GraphProvider.CreateServiceClient();
            string driveId = GetDriveIdFromLocator(locator);
            var itemId = GetDriveAndItemIds(locator).Item2;
            if (driveId != null && IsItemADrive(itemId))
            {
                try
                {
                    var drive = await graphClient.Drives[driveId].GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.QueryParameters.Select = ["id", "sharepointIds"];
                    }).ConfigureAwait(false);

                    // A null SharepointIds produces the element "SITE|" with an empty id.
                    return new SharePointFileManagerMutationResult(new ItemLocator(new List<string>
                    {
                       "SITE|" + drive.SharepointIds?.SiteId,
                       "DRIVE|" + driveId
                    }));
                }
                catch (Exception ex)
                {
                    // The failure is logged only at debug level, and control falls through to the
                    // root fallback.
                    Log.Debug(ex.Message);
                }
            }
            else if (driveId != null && GetSiteIdFromLocator(locator) != null)
            {
                var driveIds = await GetSiteDrivesAsync(graphClient, GetSiteIdFromLocator(locator)).ConfigureAwait(false);

                var containsDrive = driveIds.Any(d => d.Id == driveId);

                // When the site lists the drive, no parent is returned here and the root fallback
                // below is used instead.
                if (!containsDrive)
                {
                    return new SharePointFileManagerMutationResult(new ItemLocator(new List<string>
                    {
                        "SITE|" + GetSiteIdFromLocator(locator)
                    })); 
                }
            }

            var result = await GetRootFolderDetails(graphClient, _heavyUsageModeEnabled).ConfigureAwait(false);

            // Requires GetRootFolderDetails to return a SharePointFileManagerResult whose
            // KnownPath is an ItemLocator.
            return new SharePointFileManagerMutationResult((ItemLocator)((SharePointFileManagerResult)result).KnownPath);
        }

        /// <summary>
        /// Resolves the missing elements of the given locator, e.g
        /// 1. missing site/drive
        /// 2. Drive id to missing drive
        /// if the missing path has been cached.
        /// If no information is available the given locator is returned.
        /// </summary>
        public async Task<IItemLocator> ResolveMissingElementsOfLocatorPath(IItemLocator locator)
        {
            if (locator.Path.Count >= 2)
            {
                // The last two elements are used as the parent pair, as in GetSearchItemDetails;
                // [MISSING|a, DRIVE|d, x] gives [DRIVE|d, x].
                var parentDriveLocator = new ItemLocator(locator.Path.GetRange(locator.Path.Count - 2, 2));
                var parentDriveId = GetDriveIdFromLocator(parentDriveLocator);
                var folderItemId = GetDriveAndItemIds(parentDriveLocator).Item2;

                if (!string.IsNullOrEmpty(parentDriveId) && !string.IsNullOrEmpty(folderItemId))
                {
                    // The item is fetched for its ParentReference, which supplies the site and
                    // drive ids of the rebuilt path.
                    var itemDetails = await _sharePointService.GetDriveItemAsync(parentDriveId, folderItemId, null).ConfigureAwait(false);
                    // Get or update cache
                    var parentPaths = _sharePointService.GetKnownCachedParentFolderPaths(locator.Path);

                    var selectedPath = parentPaths?.Select(d => d.Value).FirstOrDefault();
                    // Only the first cached path is used. Without a cached path, or when the first
                    // element is not MISSING-prefixed, every MISSING element is dropped and the
                    // rest is returned.
                    if (selectedPath != null)
                    {
                        var pathList = new List<string>();
                        if (itemDetails.ParentReference.SiteId != null)
                        {
                            pathList.Add("SITE|" + itemDetails.ParentReference.SiteId);
                        }

                        pathList.Add("DRIVE|" + itemDetails.ParentReference.DriveId);

                        if (locator.Path[0].StartsWith("MISSING|"))
                        {
                            var filteredElements = locator.Path.Where(p => p.StartsWith("MISSING|") == false).ToList();
                            // The first cached path segment is dropped and each remaining segment
                            // becomes a MISSING element; for example "root/a/b" gives MISSING|a
                            // and MISSING|b after the kept elements.
                            filteredElements.AddRange(selectedPath.Split('/').Skip(1).Select(id => "MISSING|" + id));

                            return new ItemLocator(pathList.Concat(filteredElements).ToList());
                        }
                    }

                    // We know the parent of our locator now, drop the missing only directory elements
                    return new ItemLocator(locator.Path.Where(p => p.StartsWith("MISSING|") == false).ToList());
                }
            }

            return locator;
        }

        private static bool IsItemASite(string itemId)
        {
            // A prefix test on the whole element; null throws.
            return itemId.StartsWith("MISSING|");
        }

        private static bool IsItemADrive(string itemId)
        {
            // Uses the same prefix test as IsItemASite.
            return itemId.StartsWith("MISSING|");
        }

        private bool IsDriveItemReachableWithLastLocation(IItemLocator locator)
        {
            // True when a last location exists and the locator either has fewer than two elements
            // or has no DRIVE id. For example [MISSING|x] gives true, while [DRIVE|d, x] gives
            // false.
            return _lastLocation != null && !(locator.Path.Count >= 2 && string.IsNullOrEmpty(GetDriveIdFromLocator(locator)) == false);
        }

        private static string GetLastSearchItemIdIfAny(IItemLocator lastLocator)
        {
            // Returns the text after the first '|' of the last MISSING element, so "MISSING|abc"
            // gives "abc". Without a locator or such an element it returns null.
            return lastLocator?.Path?.LastOrDefault(p => p.StartsWith("MISSING|"))?.Split('|')[1];
        }

        /// <summary>
        /// Uses the last SITE element when there are several. A null locator or path gives null.
        /// </summary>
        private static string GetSiteIdFromLocator(IItemLocator locator) => locator?.Path?.LastOrDefault(p => p.StartsWith("SITE|"))?.Split('|')[1];

        /// <summary>
        /// Uses the last DRIVE element. A null locator or path gives null.
        /// </summary>
        private static string GetDriveIdFromLocator(IItemLocator locator) => locator?.Path?.LastOrDefault(p => p.StartsWith("DRIVE|"))?.Split('|')[1];

        private static (string, string) GetDriveAndItemIds(IItemLocator locator)
        {
            var driveElement = locator.Path.LastOrDefault(d => d.StartsWith("DRIVE|"));
            var lastElement = locator.Path.LastOrDefault();
            var driveId = driveElement?.Split('|')[1];

            // [SITE|s, DRIVE|d] gives (d, d); [DRIVE|d, abc] gives (d, "abc"); [MISSING|x] gives
            // (null, "MISSING|x"), keeping the prefix; an empty path gives (null, null).
            if (driveElement == lastElement)
                return (driveId, driveId);

            return (driveId, lastElement);
        }

        private static bool PointsToItem(IItemLocator locator)
        {
            // An empty path counts as pointing to an item, because the empty string matches
            // neither prefix.
            var lastElement = locator.Path.LastOrDefault() ?? string.Empty;
            return !lastElement.StartsWith("SITE|") && !lastElement.StartsWith("DRIVE|");
        }
    }
}
