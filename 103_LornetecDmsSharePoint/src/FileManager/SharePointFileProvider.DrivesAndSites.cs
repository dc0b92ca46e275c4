/*
 * Reads Microsoft Graph to list a document library's root items, all drives of a site, root sites
 * found by a wildcard search, and the sub-sites of a site. Each listing method requests a first
 * page and then follows @odata.nextLink until none is returned. Every page request goes through
 * RetryHelper.ExecuteWithRetryAsync, and the results are gathered into one list.
 * GetDriveFolderDetailsAsync fetches a drive and loads its root children through the paginated
 * helper. It passes those items to the shared _cache under the drive id and builds child locators
 * under a "DRIVE|" key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using ElraVan.WebHost;
using ElraVan.WebHost.Common;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint.Enums;
using Lornetec.Dms.SharePoint.Services;
using File = System.IO.File;
using ElraVan.WebHost.FileTree;
using Lornetec.Dms.SharePoint.WebControls;
using Lornetec.Extensions;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Sites;
using Microsoft.Graph.Sites.Item.Lists;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Builds the folder details of a document library given its drive locator.
        /// </summary>
        /// <param name="driveLocator">The identifying locator of the drive.</param>
        /// <param name="graphClient">The Graph client to use.</param>
        /// <returns>Returns FolderDetails</returns>
        private static async Task<FolderDetails> GetDriveFolderDetailsAsync(IItemLocator driveLocator, GraphServiceClient graphClient)
        {
            // The parsed drive id is used both for the Graph calls and in the "DRIVE|{id}" key,
            // which becomes the folder's Id and the parent key given to every child locator.
            string driveId = ParseDriveId(driveLocator);
            string cacheKey = $"DRIVE|{driveId}";

            Log.Info($"Getting FolderDetails for drive {driveId}...");

            // 1) Fetch the drive itself for display name, created/modified, etc.
            Drive drive = await graphClient.Drives[driveId].GetAsync();

            // 2) Fetch the root children (paginated)
            var driveItems = await GetAllDriveChildrenAsync(graphClient, driveId);

            // The root children go to the shared cache under the drive id, with a null third
            // argument, before locators are built; this runs on every call, so repeating the
            // request hands the cache the freshly fetched items again.
            _cache.AddOrUpdateCache(driveItems, driveId, null);

            // Children keep the order in which Graph returned the pages; a drive with no items
            // gives an empty Children list rather than null.
            List<IItemLocator> children = driveItems
                .Select(item => CreateItemLocator(cacheKey, item))
                .ToList<IItemLocator>();

            Log.Info($"Returning drive folder details for {driveId} with {children.Count} children.");

            // 3) Build FolderDetails
            FolderDetails details = new FolderDetails
            {
                Id = cacheKey,
                DisplayName = drive.Name,
                Locator = driveLocator,

                Created = _ParseTimeStamp(drive.CreatedDateTime),
                Modified = _ParseTimeStamp(drive.LastModifiedDateTime),
                Children = children,

                CreatedByName = drive.CreatedBy?.User?.DisplayName,
                ModifiedByName = drive.LastModifiedBy?.User?.DisplayName,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.DocumentLibrary
            };

            return details;
        }

        /// <summary>
        /// Retrieve all DriveItem objects in the root of the drive.
        /// </summary>
        private static async Task<List<DriveItem>> GetAllDriveChildrenAsync(
            GraphServiceClient graphClient,
            string driveId)
        {
            // Passing "root" as the item id makes the general overload list the children of the
            // drive's root folder.
            return await GetAllDriveChildrenAsync(graphClient, driveId, "root");
        }

        /// <summary>
        /// Retrieve all DriveItem objects by paginating through
        /// /drives/{driveId}/items/{itemId}/children (with $top, etc.).
        /// </summary>
        private static async Task<List<DriveItem>> GetAllDriveChildrenAsync(
            GraphServiceClient graphClient,
            string driveId,
            string itemId)
        {
            var allChildren = new List<DriveItem>();
            var pageCount = 0;

            // The first page is requested without a next link, and each later page passes the
            // previous response's OdataNextLink. For example, three pages where only the third
            // lacks a next link give pageCount 3 before the loop stops.
            var result = await RetryHelper.ExecuteWithRetryAsync(() => GetDriveChildren(graphClient, driveId, itemId));

            // The loop ends when a page has no next link or when the retried call yields null. A
            // page whose Value is null is still counted but adds no items.
            while (result != null)
            {
                pageCount++;
                if (result.Value != null)
                    allChildren.AddRange(result.Value);

                if (!string.IsNullOrEmpty(result.OdataNextLink))
                {
                    // set new URL
                    result = await RetryHelper.ExecuteWithRetryAsync(() => GetDriveChildren(graphClient, driveId, itemId, result.OdataNextLink));
                }
                else
                {
                    result = null;
                }
            }

            Log.Info($"Retrieved {allChildren.Count} total children across {pageCount} pages for item {itemId}.");
            return allChildren;
        }

        /// <summary>
        /// Retrieve all Drives (document libraries) under /sites/{siteId}/drives,
        /// paginating with $top and @odata.nextLink.
        /// </summary>
        private static async Task<List<Drive>> GetAllDrivesAsync(
            GraphServiceClient graphClient,
            string siteId)
        {
            var allDrives = new List<Drive>();
            var pageCount = 0;

            // This follows the same paging pattern as the children listing, using the site's
            // drives in place of a folder's items.
            var result = await RetryHelper.ExecuteWithRetryAsync(() => GetSiteDrives(graphClient, siteId));;
            while (result != null)
            {
                pageCount++;
                if (result.Value != null)
                    allDrives.AddRange(result.Value);

                if (!string.IsNullOrEmpty(result.OdataNextLink))
                {
                    // As with drive children, a retry of this lambda still sees the previous
                    // page's next link, because result changes only after the await.
                    result = await RetryHelper.ExecuteWithRetryAsync(() => GetSiteDrives(graphClient, siteId, result.OdataNextLink));
                }
                else
                {
                    result = null;
                }
            }

            Log.Info($"Retrieved {allDrives.Count} total drives across {pageCount} pages for site {siteId}.");
            return allDrives;
        }
        
        /// <summary>
        /// Retrieve all root sites with paginated results.
        /// </summary>
        private static async Task<List<Site>> GetRootSitesAsync(GraphServiceClient graphClient)
        {
            Log.Info("Retrieving all root sites...");
            var allSites = new List<Site>();

            // Default page size, can be adjusted
            int pageSize = 100;
            // currentPage is incremented before the limit check, so at most 1000 pages are
            // fetched; on the 1001st pass the loop breaks and returns the sites gathered so far.
            int currentPage = 0;

            try
            {
                var requestInfo = graphClient.Sites.ToGetRequestInformation(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Top = pageSize;
                });

                // The escaped $search name in the generated URL template is replaced with plain
                // search. The value "*" is then added under that name, so the request carries a
                // wildcard search alongside $top.
                requestInfo.UrlTemplate = requestInfo.UrlTemplate.Replace(Uri.EscapeDataString("$search"), "search");
                requestInfo.QueryParameters.Add("search", "*");

                SiteCollectionResponse collection = null;
                string nextLinkUrl = null;

                do
                {
                    currentPage++;
                    Log.Info($"Fetching page {currentPage} of root sites (page size: {pageSize})...");

                    // Safety check to prevent infinite loops
                    if (currentPage > 1000)
                    {
                        Log.Warn($"Reached maximum page limit ({1000}), stopping pagination. Retrieved {allSites.Count} sites so far.");
                        break;
                    }

                    // If we have a nextLink from previous page, use that URL instead
                    if (nextLinkUrl != null)
                    {
                        // Create request with the nextLink URL
                        requestInfo.URI = new Uri(nextLinkUrl);
                    }

                    // The request goes through the raw request adapter because it was built by
                    // hand, and SiteCollectionResponse.CreateFromDiscriminatorValue deserializes
                    // the page.
                    collection = await RetryHelper.ExecuteWithRetryAsync(() => graphClient.RequestAdapter.SendAsync(
                        requestInfo,
                        SiteCollectionResponse.CreateFromDiscriminatorValue));

                    // A null or empty page adds nothing, but the loop still continues while a next
                    // link is present.
                    if (collection?.Value != null && collection.Value.Any())
                    {
                        allSites.AddRange(collection.Value);
                        Log.Info($"Retrieved {collection.Value.Count} sites in page {currentPage}. Total so far: {allSites.Count}");
                    }

                    // Get the next page URL
                    nextLinkUrl = collection?.OdataNextLink;
                }
                while (!string.IsNullOrEmpty(nextLinkUrl));

                Log.Info($"Retrieved {allSites.Count} total root sites across {currentPage} pages.");
                return allSites;
            }
            catch (Exception ex)
            {
                // Any failure, including one that persists through the retries, is logged and
                // rethrown unchanged, so callers never receive a partial list.
                Log.Error($"Error retrieving root sites: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieve all sub-sites with paginated results.
        /// </summary>
        private static async Task<List<Site>> GetAllSubSitesAsync(
            GraphServiceClient graphClient,
            string siteId)
        {
            var allSites = new List<Site>();
            var pageCount = 0;

            // The first page lists the direct sub-sites of siteId. Later pages reuse the same
            // request builder, pointed at the next link through WithUrl.
            var result = await RetryHelper.ExecuteWithRetryAsync(() => graphClient.Sites[siteId].Sites.GetAsync());
            while (result != null)
            {
                pageCount++;
                if (result.Value != null)
                    allSites.AddRange(result.Value);

                if (!string.IsNullOrEmpty(result.OdataNextLink))
                {
                    result = await RetryHelper.ExecuteWithRetryAsync(() => graphClient.Sites[siteId].Sites
                        .WithUrl(result.OdataNextLink)
                        .GetAsync());
                }
                else
                {
                    result = null;
                }
            }

            // The count covers all pages fetched; a site with no sub-sites returns an empty list
            // after one page.
            Log.Info($"Retrieved {allSites.Count} total sub-sites across {pageCount} pages for site {siteId}.");
            return allSites;
        }
    }
}
