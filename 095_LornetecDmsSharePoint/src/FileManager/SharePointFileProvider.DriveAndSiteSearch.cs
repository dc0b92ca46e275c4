using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Lornetec.FileManager;
using Lornetec.Dms.SharePoint.Graph;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Searches a drive from its root. Under ignoreErrors a drive that answers 403 or 404 gives
        /// no results, so one denied library does not fail the batch it is searched with.
        /// </summary>
        private static async Task<List<DriveItem>> SearchDriveRootAsync(
            string driveId,
            string searchQuery,
            GraphServiceClient graphClient,
            bool ignoreErrors)
        {
            try
            {
                return await SearchWithinFolderAsync("root", driveId, searchQuery, graphClient, ignoreErrors);
            }
            catch (ODataError ex) when (ignoreErrors && (ex.ResponseStatusCode == 403 || ex.ResponseStatusCode == 404))
            {
                log.Info($"Skipping drive {driveId} ({ex.ResponseStatusCode}): {ex.Message}");
                return new List<DriveItem>();
            }
        }

        /// <summary>
        /// Searches for items within a folder.
        /// </summary>
        private static async Task<List<DriveItem>> SearchWithinFolderAsync(
            string folderDriveItemId,
            string driveId,
            string searchQuery,
            GraphServiceClient graphClient,
            bool ignoreErrors)
        {
            var results = new List<DriveItem>();

            try
            {
                // Results are appended inside the retried delegate, so the list is cleared at the
                // start of each attempt.
                await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
                {
                    results.Clear();
                    var search = graphClient.Drives[driveId]
                        .Items[folderDriveItemId]
                        .SearchWithQ(q: searchQuery);

                    // Every result page is read, following each page's next link.
                    await foreach (var item in PagedAsyncEnumerable.EnumerateAsync(
                                       (nextLink, cancellationToken) => (nextLink == null ? search : search.WithUrl(nextLink)).GetAsync(cancellationToken: cancellationToken),
                                       page => page.Value,
                                       page => page.OdataNextLink))
                    {
                        results.Add(item);
                    }

                    return null;
                }, maxAttempts: ignoreErrors ? 1 : 2);
            }
            catch (Exception ex)
            {
                log.Error($"Error searching within folder {folderDriveItemId} in drive {driveId}: {ex.Message}");
                throw; // Always throw errors when searching within a specific folder
            }

            return results;
        }

        /// <summary>
        /// Searches for items across all sites and drives, five at a time.
        /// </summary>
        private static async Task<List<DriveItem>> SearchWithinRootAsync(
            GraphServiceClient graphClient,
            string searchQuery)
        {
            log.Info("Searching within root for query: " + searchQuery);

            var sites = await GetAllRootSitesAsync(graphClient);

            var siteItems = new List<DriveItem>();
            // Sites are searched five at a time to limit how many Graph calls run at once. The
            // next batch starts only after every search in the current batch finishes.
            for (var index = 0; index < sites.Count; index += 5)
            {
                // Site searches here ignore 403 and 404, but any other failure faults Task.WhenAll
                // and aborts the whole root search.
                var siteResults = await Task.WhenAll(sites.Skip(index).Take(5)
                    .Select(site => SearchOnSiteAsync(site.Id, searchQuery, graphClient, true, true)));
                siteItems.AddRange(siteResults.SelectMany(items => items));
            }

            var drives = new List<Drive>();
            await foreach (var drive in PagedAsyncEnumerable.EnumerateAsync<DriveCollectionResponse, Drive>(
                (nextLink, cancellationToken) => string.IsNullOrEmpty(nextLink)
                    ? graphClient.Drives.GetAsync(cancellationToken: cancellationToken)
                    : graphClient.Drives.WithUrl(nextLink).GetAsync(cancellationToken: cancellationToken),
                page => page.Value,
                page => page.OdataNextLink,
                default).ConfigureAwait(false))
            {
                drives.Add(drive);
            }

            var driveItems = new List<DriveItem>();
            // The five-per-batch limit applies to drive searches as well. These use ignoreErrors,
            // which only lowers the retry count, because folder searches always rethrow; 403 and
            // 404 are skipped here.
            for (var index = 0; index < drives.Count; index += 5)
            {
                var driveResults = await Task.WhenAll(drives.Skip(index).Take(5)
                    .Select(drive => SearchDriveRootAsync(drive.Id, searchQuery, graphClient, true)));
                driveItems.AddRange(driveResults.SelectMany(items => items));
            }

            // Drives from the site pass and from the tenant-wide drive list can overlap, so the
            // same item may appear in both lists. No deduplication happens.
            var results = siteItems.Concat(driveItems).ToList();

            log.Info($"Found {results.Count} items matching query: {searchQuery}");

            return results;
        }

        /// <summary>
        /// Searches for items within a SharePoint site's specific drives.
        /// </summary>
        private static async Task<List<DriveItem>> SearchOnSiteAsync(
            string siteId,
            string searchQuery,
            GraphServiceClient graphClient,
            bool ignoreErrors,
            bool isRootLevelSearch)
        {
            var results = new List<DriveItem>();

            try
            {
                // Execute search with retry logic
                await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
                {
                    var searchResult = await graphClient.Sites[siteId].Drives.GetAsync();

                    // Every drive in the site is searched with the query.
                    var drives = searchResult?.Value?
                        .ToList();

                    // A null response or a null Value means there is nothing to search. The empty
                    // list is returned as a success, not as an error.
                    if (drives == null)
                    {
                        log.Info("No drives found in SharePoint site");
                        return null;
                    }

                    // Search within each drive; under ignoreErrors a drive that answers 403 or 404 is
                    // skipped, so one denied library does not drop the whole site's results.
                    var driveTasks = drives.Select(drive => SearchDriveRootAsync(drive.Id, searchQuery, graphClient, ignoreErrors));

                    // Wait for all drive searches to complete
                    var driveResults = await Task.WhenAll(driveTasks);

                    // Combine all results
                    results.AddRange(driveResults.SelectMany(d => d));

                    // This logs the number of drives searched, not the number of items found.
                    log.Info($"Found {drives.Count} items matching query: {searchQuery}");

                    return null;
                },
                maxAttempts: ignoreErrors ? 1 : 2);
            }
            catch (ODataError ex) when (ignoreErrors && (ex.ResponseStatusCode == 403 || ex.ResponseStatusCode == 404))
            {
                log.Info($"Skipping site {siteId} ({ex.ResponseStatusCode}): {ex.Message}");
                return new List<DriveItem>();
            }
            catch (Exception ex)
            {
                log.Error($"Error searching site {siteId}: {ex.Message}");
                throw;
            }

            return results;
        }

        /// <summary>
        /// Resolves the SharePoint site ID for a site URL (scheme + host + optional path).
        /// </summary>
        private static async Task<string> TryResolveSiteIdByUrlAsync(Uri webUrl, GraphServiceClient graphClient)
        {
            try
            {
                var sitePath = webUrl.AbsolutePath.TrimEnd('/');
                // Graph addresses a site by path as "host:/path", for example
                // "contoso.sharepoint.com:/sites/hr". The trailing slash is trimmed so
                // "/sites/hr/" and "/sites/hr" resolve alike. The root site gives "host:" with an
                // empty path.
                var siteLookup = webUrl.Host + ":" + sitePath; // absoulte path of the site
                var site = await graphClient.Sites[siteLookup].GetAsync();
                // A null site or a failed lookup yields null, so callers must handle a missing id
                // rather than an exception.
                return site?.Id;
            }
            catch (Exception ex)
            {
                log.Debug($"TryResolveSiteIdByUrlAsync({webUrl}): {ex.Message}");
                return null;
            }
        }
    }
}
