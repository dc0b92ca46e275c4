/*
 * Gathers SharePoint listings through Microsoft Graph and turns a drive's root into folder details
 * for the file manager. Each listing method follows the same paging pattern: it requests a first
 * page, keeps its items, and follows OdataNextLink until a response is null or has no next link.
 * Every page request goes through RetryHelper.ExecuteWithRetryAsync with maxRetries 3 and
 * initialDelay 1000. GetDriveFolderDetails relies on the drive-children listing and records those
 * children in DriveItemCache before wrapping them as locators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint.Graph;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {
        #region Get to Folders and Archives

        /// <summary>
        /// Builds the folder view of a drive's root, reporting the drive's own name, dates and
        /// authors but listing the root folder's children as its contents.
        /// </summary>
        private static async Task<FolderDetails> GetDriveFolderDetails(IItemLocator driveLocator, Microsoft.Graph.GraphServiceClient graphClient)
        {
            var driveId = GetRealItemId(driveLocator);
            // The "DRIVE|" prefix marks this id as a drive root, and the same string is passed to
            // each child locator below as its parent id.
            var id = $"DRIVE|{driveId}";

            // Logging to help verify the exact Drive ID is being sent
            Log.Info($"Getting FolderDetails for drive {driveId}...");
            // This metadata request is not wrapped in RetryHelper, unlike the children listing on
            // the next line.
            var drive = await graphClient.Drives[driveId].GetAsync();
            var childItems = await GetDriveRootChildrenWithRetry(graphClient, driveId);
            // The cache is filled before any locator is built, so later lookups by driveId can
            // find these children without another Graph call.
            DriveItemCache.AddOrUpdateCache(childItems, driveId, null);
            var subfolderChildren = childItems.Select(item => new ElraVan.WebHost.FileManager.ItemLocator(item, id)).ToList<ElraVan.WebHost.IItemLocator>();
            
            Log.Info($"Returning drive folder details for {driveId} with {subfolderChildren.Count} children.");
            // ModificationRestricted is always true here, whatever the drive's contents, so the
            // drive root itself is presented as not changeable.
            return new FolderDetails
            {
                Id = id,
                DisplayName = drive.Name,
                Locator = driveLocator,
                Created = ToNullableDateTime(drive.CreatedDateTime),
                Modified = ToNullableDateTime(drive.LastModifiedDateTime),
                Children = subfolderChildren,
                CreatedByName = drive.CreatedBy?.User?.DisplayName,
                ModifiedByName = drive.LastModifiedBy?.User?.DisplayName,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.DriveRoot
            };
        }

        /// <summary>
        /// Lists the root folder by passing the literal item id "root" to the general children
        /// listing.
        /// </summary>
        private static async Task<List<DriveItem>> GetDriveRootChildrenWithRetry(Microsoft.Graph.GraphServiceClient graphClient, string driveId)
        {
            return await GetDriveItemChildrenWithRetry(graphClient, driveId, "root");
        }

        /// <summary>
        /// Returns every child of one drive item across all pages; an item with no children yields
        /// an empty list, not null.
        /// </summary>
        private static async Task<List<DriveItem>> GetDriveItemChildrenWithRetry(Microsoft.Graph.GraphServiceClient graphClient, string driveId, string itemId = "root")
        {
            var allChildren = new List<DriveItem>();
            int pageCount = 0;

            // Fetch first page
            var itemChildrenResponse = await RetryHelper.ExecuteWithRetryAsync<DriveItemCollectionResponse>(
                () => graphClient.Drives[driveId].Items[itemId].Children.GetAsync(),
                maxRetries: 3,
                initialDelay: 1000);

            // Continue fetching while there are more pages
            while (itemChildrenResponse != null)
            {
                // pageCount counts each response received, including pages whose Value is null,
                // and is used only in the summary log.
                pageCount++;

                if (itemChildrenResponse.Value != null)
                {
                    allChildren.AddRange(itemChildrenResponse.Value);
                }

                // An empty or missing next link is the only normal exit; a null response from the
                // retry helper also ends the loop.
                if (string.IsNullOrEmpty(itemChildrenResponse.OdataNextLink))
                {
                    break;
                }

                // The lambda reads itemChildrenResponse when it runs, and the variable is not
                // reassigned until this await finishes, so every retry uses the same next link.
                itemChildrenResponse = await RetryHelper.ExecuteWithRetryAsync<DriveItemCollectionResponse>(
                    () => graphClient.Drives[driveId].Items[itemId].Children.WithUrl(itemChildrenResponse.OdataNextLink).GetAsync(),
                    maxRetries: 3,
                    initialDelay: 1000);
            }

            Log.Info($"Retrieved {allChildren.Count} total children across {pageCount} pages for item {itemId}.");
            return allChildren;
        }

        #endregion

        #region Get Site Folders

        /// <summary>
        /// Gets all drives from a SharePoint site with retry logic for transient failures.
        /// </summary>
        private static async Task<List<Drive>> GetSiteDrivesWithRetry(Microsoft.Graph.GraphServiceClient graphClient, string siteId)
        {
            // Example: two pages of 200 and 37 drives give a list of 237 and a pageCount of 2.
            var allDrives = new List<Drive>();
            int pageCount = 0;

            // Fetch first page
            var drivesResponse = await RetryHelper.ExecuteWithRetryAsync<DriveCollectionResponse>(
                () => graphClient.Sites[siteId].Drives.GetAsync(),
                maxRetries: 3,
                initialDelay: 1000);

            // Continue fetching while there are more pages
            while (drivesResponse != null)
            {
                pageCount++;

                // A page with a null Value adds nothing, yet its next link is still followed.
                if (drivesResponse.Value != null)
                {
                    allDrives.AddRange(drivesResponse.Value);
                }

                if (string.IsNullOrEmpty(drivesResponse.OdataNextLink))
                {
                    break;
                }

                // As with drive children, the next page is requested with WithUrl on the same
                // builder, so the service's link decides which page comes back.
                drivesResponse = await RetryHelper.ExecuteWithRetryAsync<DriveCollectionResponse>(
                    () => graphClient.Sites[siteId].Drives.WithUrl(drivesResponse.OdataNextLink).GetAsync(),
                    maxRetries: 3,
                    initialDelay: 1000);
            }

            Log.Info($"Retrieved {allDrives.Count} total drives across {pageCount} pages for site {siteId}.");
            return allDrives;
        }

        /// <summary>
        /// Gets all sub-sites from a SharePoint site with retry logic for transient failures.
        /// </summary>
        private static async Task<List<Site>> GetSiteSubSitesWithRetry(Microsoft.Graph.GraphServiceClient graphClient, string siteId)
        {
            // Collects only the direct sub-sites of siteId; deeper levels need a separate call for
            // each sub-site.
            var allSubSites = new List<Site>();
            int pageCount = 0;

            // Fetch first page
            var subSitesResponse = await RetryHelper.ExecuteWithRetryAsync<SiteCollectionResponse>(
                () => graphClient.Sites[siteId].Sites.GetAsync(),
                maxRetries: 3,
                initialDelay: 1000);

            // Continue fetching while there are more pages
            while (subSitesResponse != null)
            {
                pageCount++;

                if (subSitesResponse.Value != null)
                {
                    allSubSites.AddRange(subSitesResponse.Value);
                }

                if (string.IsNullOrEmpty(subSitesResponse.OdataNextLink))
                {
                    break;
                }

                // The lambda captures subSitesResponse, which still holds the previous page during
                // retries because the assignment happens only after the await.
                subSitesResponse = await RetryHelper.ExecuteWithRetryAsync<SiteCollectionResponse>(
                    () => graphClient.Sites[siteId].Sites.WithUrl(subSitesResponse.OdataNextLink).GetAsync(),
                    maxRetries: 3,
                    initialDelay: 1000);
            }

            Log.Info($"Retrieved {allSubSites.Count} total sub-sites across {pageCount} pages for site {siteId}.");
            return allSubSites;
        }

        #endregion

        #region Get Top Sites

        /// <summary>
        /// Gets all root sites within a tenant with pagination support.
        /// Uses search with wildcard parameter to retrieve all sites (search is required for tenant root site enumeration).
        /// Each page request is retried on transient failures.
        /// Returns a list of all Site objects retrieved across all pages.
        /// </summary>
        private static async Task<List<Site>> GetAllRootSites(Microsoft.Graph.GraphServiceClient graphClient)
        {
            // Unlike the other listings, this one builds its request by hand so that a search
            // parameter can be added.
            Log.Info("Retrieving all root sites...");
            var allRootSites = new List<Site>();
            int pageCount = 0;
            // Stops after 1000 pages; at 100 sites per page that caps the result near 100,000
            // sites.
            const int maxPages = 1000; // Safety limit to prevent infinite loops
            int pageSize = 100;

            try
            {
                // IMPORTANT: The sites search API requires a search parameter to retrieve tenant root sites.
                // Using search="*" (wildcard) retrieves all root sites.
                // This is the standard workaround for enumerating tenant sites.

                // Fetch first page with search wildcard
                var requestInfo = graphClient.Sites.ToGetRequestInformation(config =>
                    config.QueryParameters.Top = pageSize);
                // Kiota's template names the parameter %24search, the encoded form of $search;
                // renaming it to search makes the value added next go out as a plain search query
                // parameter.
                requestInfo.UrlTemplate = requestInfo.UrlTemplate.Replace("%24search", "search");
                requestInfo.QueryParameters.Add("search", "*");

                SiteCollectionResponse? rootSites = null;
                string? nextLink = null;

                // The same RequestInformation object is reused for every page, so page-specific
                // changes are made to it before each send.
                while (true)
                {
                    pageCount++;
                    Log.Info($"Fetching page {pageCount} of root sites (page size: {pageSize})...");

                    // pageCount is increased before this check, so it exceeds maxPages only on the
                    // attempt after the 1000th page, and that attempt sends nothing.
                    if (pageCount > maxPages)
                    {
                        Log.Warn($"Reached maximum page limit ({maxPages}), stopping pagination. Retrieved {allRootSites.Count} sites so far.");
                        break;
                    }

                    // Set the next page URL if we have one
                    if (nextLink != null)
                    {
                        // Later pages go to the full next-link URL from the previous response
                        // rather than to the template with the first page's query.
                        requestInfo.URI = new Uri(nextLink);
                    }

                    // Sending through RequestAdapter with
                    // SiteCollectionResponse.CreateFromDiscriminatorValue parses each page into
                    // the same type that the typed Sites builder returns.
                    rootSites = await RetryHelper.ExecuteWithRetryAsync<SiteCollectionResponse>(
                        () => graphClient.RequestAdapter.SendAsync(requestInfo, SiteCollectionResponse.CreateFromDiscriminatorValue),
                        maxRetries: 3,
                        initialDelay: 1000);

                    // Log each page retrieved
                    if (rootSites?.Value != null && rootSites.Value.Any())
                    {
                        // Pages that are null or empty add nothing, yet the loop still checks
                        // their next link below.
                        allRootSites.AddRange(rootSites.Value);
                        Log.Info($"Retrieved {rootSites.Value.Count} sites in page {pageCount}. Total so far: {allRootSites.Count}");
                    }

                    // Check if there are more pages
                    nextLink = rootSites?.OdataNextLink;
                    // A null response gives a null nextLink, so it ends the loop the same way as a
                    // last page.
                    if (string.IsNullOrEmpty(nextLink))
                    {
                        break;
                    }
                }

                Log.Info($"Retrieved {allRootSites.Count} total root sites across {pageCount} pages.");
                return allRootSites;
            }
            catch (Exception ex)
            {
                // The error is logged here, and the bare throw then passes the original exception
                // on with its stack trace, so callers still see the failure.
                Log.Error($"Error retrieving root sites: {ex.Message}", ex);
                throw;
            }
        }

        #endregion
    }
}
