/*
 * Searches SharePoint content through Microsoft Graph, paging through sites, drives and drive
 * search results and filtering the hits by name or content. PerformSearchAllDrives first tries to
 * list the subsites of the given id, then hands off to PerformSearchAllSites. That method searches
 * every drive of each subsite through SearchFilesInSubSite, or, when no subsites come back,
 * searches the given site's own drives directly. GetDriveItems does the per-drive work; the site-
 * and drive-level fan-out runs concurrently with Task.WhenAll. All methods are static and share
 * the class's logger.
 */
using System;
using System.Diagnostics;
using System.Runtime;

using Microsoft.Kiota.Abstractions;

using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.FileManager;
using System.Threading.Tasks;

using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms.SharePoint.FileManager
{
    /// <summary>
    /// SharePoint File Provider
    /// </summary>
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {

        /// <summary>
        /// Gets tenant's sites
        /// </summary>
        /// <exception cref="ODataError"/>
        /// <returns>site collection response</returns>

        private static async Task<SiteCollectionResponse?> GetSiteCollections(GraphServiceClient graphServiceClient)
        {
            // The request is built by hand against the root site's subsites endpoint; only this
            // one response is returned, and its OdataNextLink is not followed here.
            var requestInformation = new RequestInformation()
            {
                HttpMethod = Method.GET,
                URI = new Uri("https://graph.microsoft.com/v1.0/sites/root/sites"),
                Headers = {
                    { "Connection", "keep-alive"}
                }
            };
            // The request adapter deserializes the body through the SiteCollectionResponse
            // discriminator factory.
            return await graphServiceClient.RequestAdapter.SendAsync(
                requestInformation,
                SiteCollectionResponse.CreateFromDiscriminatorValue
            );
        }

        private static IItemLocator GetItemLocator(IItemLocator locator, string identifier)
        {
            // A new List is built from the parent's PathList, so the parent locator is left
            // unchanged; for example, path ["a","b"] with identifier "c" gives ["a","b","c"].
            return new ElraVan.WebHost.FileManager.ItemLocator(
                new List<string>(locator.PathList) {identifier},
                null // versionIdentifier
            );
        }

        /// <summary>
        /// Gets drives with site id.
        /// </summary>
        /// <param name="graphServiceClient"></param>
        /// <param name="siteId">siteId</param>
        /// <exception cref="ODataError"/>
        /// <returns></returns>
        public static async Task<DriveCollectionResponse?> GetDrivesWIthSiteId(
            GraphServiceClient graphServiceClient,
            string siteId)
        {
            // Later pages are merged into this first response object, so the returned value's
            // Value holds every drive while its own OdataNextLink still carries the first page's
            // link.
            var drives = await graphServiceClient.Sites[siteId].Drives.GetAsync();
            var page = drives;
            // The loop stops when the first call returns null, when a page comes back null
            // (page?.OdataNextLink is then null), or when a page has no next link.
            while (drives != null && page?.OdataNextLink != null)
            {
                page = await graphServiceClient.Sites[siteId].Drives.WithUrl(page.OdataNextLink).GetAsync();
                if (page?.Value != null)
                {
                    // The first page may carry a null Value, so the list is created only when a
                    // later page actually has drives to add.
                    drives.Value ??= new List<Drive>();
                    drives.Value.AddRange(page.Value);
                }
            }
            return drives;
        }

        /// <summary>
        /// Gets sub sites with site id.
        /// </summary>
        /// <param name="graphServiceClient"></param>
        /// <param name="siteId">siteId</param>
        /// <exception cref="ODataError"/>
        /// <returns></returns>
        private static async Task<SiteCollectionResponse?> GetSubSitesWithSiteId(
            GraphServiceClient graphServiceClient,
            string siteId)
        {
            // Same paging pattern as GetDrivesWIthSiteId, applied to subsites: each next page's
            // sites are appended to the first response.
            var sites = await graphServiceClient.Sites[siteId].Sites.GetAsync();
            var page = sites;
            while (sites != null && page?.OdataNextLink != null)
            {
                page = await graphServiceClient.Sites[siteId].Sites.WithUrl(page.OdataNextLink).GetAsync();
                if (page?.Value != null)
                {
                    sites.Value ??= new List<Site>();
                    sites.Value.AddRange(page.Value);
                }
            }
            return sites;
        }

        /// <summary>
        /// Searches the items of a drive.
        /// </summary>
        /// <param name="graphServiceClient"></param>
        /// <param name="driveId"></param>
        /// <param name="search"></param>
        /// <param name="incName">Should include file with containing term eg if search == "amp"
        /// true results include "Amp1"</param>
        /// <param name="incContent">Should include file where any content contains the search term</param>
        /// <exception cref="ODataError"/>
        /// <returns></returns>
        public static async Task<List<DriveItem>> GetDriveItems(
            GraphServiceClient graphServiceClient,
            string driveId, String? search,
            Boolean incName = true,
            Boolean incContent = true
        )
        {
            try
            {
                List<DriveItem>? result = new();
                // A null search becomes an empty query so SearchWithQ always receives a string;
                // the filter below still checks the original search value.
                var query = search ?? "";
                var response = await graphServiceClient.Drives[driveId].SearchWithQ(query).GetAsync();
                var pageNumber = 0;
                // Each pass handles one page; the loop ends once a page has no OdataNextLink.
                // pageNumber is only incremented here.
                while (response != null)
                {
                    pageNumber++;
                    if (response.Value != null)
                    {
                        foreach (var item in response.Value)
                        {
                            // Without a search term every returned item is kept and the include
                            // flags are ignored.
                            if (search == null || search.Equals(""))
                            {
                                result.Add(item);
                            }
                            else if (incName && item.Name != null && item.Name.Contains(search, StringComparison.OrdinalIgnoreCase))
                            {
                                // The name test is case-insensitive: search "amp" keeps "Amp1".
                                result.Add(item);
                            }
                            else if (incContent)
                            {
                                // Any hit that failed the name test is kept as a content match
                                // when incContent is true. So with incName false and incContent
                                // true every hit is kept, and with both flags false and a
                                // non-empty term nothing is kept.
                                result.Add(item);
                            }
                        }
                    }
                    response = response.OdataNextLink == null
                        ? null
                        : await graphServiceClient.Drives[driveId].SearchWithQ(query).WithUrl(response.OdataNextLink).GetAsync();
                }

                logger.Info($"Drive items count: {result.Count}");
                return result;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                logger.Error(e.StackTrace);
                // The bare throw rethrows the same exception after logging, so callers still
                // receive the ODataError.
                throw;
            }
        }

        private static async Task<List<DriveItem>> SearchFilesInSubSite(
            GraphServiceClient graphServiceClient,
            string siteId, String? search,
            Boolean incName,
            Boolean incContent)
        {
            var result = new List<DriveItem>();
            logger.Info("Searching within site " + siteId + " for query: " + search);
            var drives = await graphServiceClient.Sites[siteId].Drives.GetAsync();
            var pageNumber = 0;
            while (drives != null)
            {
                pageNumber++;
                logger.Info($"Processing page {pageNumber} of drives for site {siteId}");
                if (drives.Value != null)
                {
                    // Drives within one page are searched concurrently and the per-drive lists are
                    // flattened in page order; drive pages themselves are fetched one after
                    // another.
                    var driveResults = await Task.WhenAll(drives.Value.Select(drive => GetDriveItems(
                        graphServiceClient,
                        drive.Id, search,
                        incName, incContent
                    )));
                    result.AddRange(driveResults.SelectMany(r => r));
                }
                // The next drive page is requested only after every search on the current page has
                // finished.
                drives = drives.OdataNextLink == null
                    ? null
                    : await graphServiceClient.Sites[siteId].Drives.WithUrl(drives.OdataNextLink).GetAsync();
            }
            return result;
        }


        private static async Task<List<DriveItem>> PerformSearchAllDrives(
            GraphServiceClient graphServiceClient,
            string folderId, String? search,
            Boolean incName,
            Boolean incContent)
        {
            MainError? failure = null;     
            SiteCollectionResponse? sites = null;
            try
            {
                logger.Info($"Getting sites");
                // A failure while listing subsites is swallowed and sites stays null, which makes
                // PerformSearchAllSites fall back to searching the site's own drives.
                sites = await GetSubSitesWithSiteId(graphServiceClient, folderId);
            }
            catch (Exception)
            {
                logger.Info($"Failed to get sites for {folderId}, trying to return drives and will fail later if there are none");
            }
            try
            {
                return await PerformSearchAllSites(
                    graphServiceClient,
                    folderId, search,
                    incName, incContent,
                    sites
                    );
            }
            catch (Exception e)
            {
                logger.Info($"Failed to get site drives for {folderId} with exception {e}");
                // Any exception from the search, including an ODataError raised for a single
                // drive, is only logged. It is replaced by an ODataError carrying
                // NotFoundException's code and a fixed message.
                failure = new Microsoft.Graph.Models.ODataErrors.MainError()
                {
                    Code = NotFoundException.ERROR_CODE,
                    Message = "Invalid sharepoint folder identifier.",
                };
                throw new ODataError()
                {
                    Error = failure
                };
            }
        }

        private static async Task<List<DriveItem>> PerformSearchAllSites(
            GraphServiceClient graphServiceClient,
            string folderId, String? search,
            Boolean incName,
            Boolean incContent,
            SiteCollectionResponse? sites
        )
        {

            SiteCollectionResponse? sitesToProcess = null;

            List<DriveItem>? result = new();
            logger.Info($"Searching in folder {folderId} for query {search} for name {incName} and content {incContent}");

            // Subsites are used only when the response has at least one entry; a null or empty
            // list leads to the drive search below.
            if (sites != null && sites.Value != null && sites.Value.Count > 0)
            {
                sitesToProcess = sites;
            }
            else
            {
                // Getting drives, because cant get sites. Can just search in drives.
                logger.Info($"There are no sites in folder {folderId} when doing search, checking drives");
                var drives = await GetDrivesWIthSiteId(graphServiceClient, folderId);
                // If the drive listing returns null or no Value, control falls out of this block,
                // sitesToProcess is still null, and an empty list is returned.
                if (drives != null && drives.Value != null)
                {
                    // Drive ids are collected only for the log line; drives with a null Id are
                    // left out of it but are still searched below.
                    var driveIds = new List<string>();
                    foreach (var drive in drives.Value)
                    {
                        if (drive.Id != null)
                        {
                            driveIds.Add(drive.Id);
                        }
                    }
                    logger.Info("Found drive ids: " + String.Join(", ", driveIds));
                    var allResults = await Task.WhenAll(drives.Value.Select(drive => GetDriveItems(
                        graphServiceClient,
                        drive.Id, search,
                        incName, incContent
                    )));

                    // This logs the number of per-drive result lists, one per drive, not the
                    // number of items.
                    logger.Info("Total drive items retrieved: " + allResults.Length);

                    foreach (var r in allResults)
                    {
                        result.AddRange(r);
                    }
                    // Returns straight away so the drive-only results skip the subsite branch.
                    return result;
                }
            };

            if (sitesToProcess != null && sitesToProcess.Value != null)
            {
                logger.Info("Looping site ids: " + String.Join(", ", sitesToProcess.Value.Select(s => s.Id)));

                // Each subsite is searched concurrently. Only the subsites' drives are searched in
                // this path; the parent site's own drives are not included.
                var allResults = await Task.WhenAll(sitesToProcess.Value.Select(site => SearchFilesInSubSite(
                    graphServiceClient,
                    site.Id, search,
                    incName, incContent
                )));
                           
                // totalCount grows once per subsite result list, so three subsites with ten hits
                // each log 3 rather than 30.
                var totalCount = 0;
                foreach (var r in allResults)
                {
                    result.AddRange(r);
                    ++totalCount;
                }
                logger.Info("Total items retrieved: " + totalCount);
            }

            return result;
        }
    }
}
