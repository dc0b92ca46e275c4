/*
 * Searches SharePoint and OneDrive content through Microsoft Graph for sites and drive items that
 * match a query. FindItemLocatorsAsync pages through site hits from the search endpoint and turns
 * each distinct site into an item locator. SearchAllSitesAsync runs SearchSiteAsync over the sites
 * from GetAllSitesAsync in groups of five, then runs SearchDriveAsync over the drives under
 * graphClient.Me, and concatenates both lists. SearchDriveAsync and SearchFolderRecursivelyAsync
 * use the drive item search call and follow next links instead of From/Size offsets. Each method
 * works only on the GraphServiceClient it is given and logs through the shared log member.
 */
using Lornetec.Dms.Api;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Search.Query;
using Microsoft.Graph.Sites.Item.Drive.Items.Item.SearchWithQ;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint.FileManager
{
    /// <summary>
    /// File manager file provider for SharePoint.
    /// </summary>
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {

        /// <summary>
        /// Returns a list of item locators that match the search query.
        /// </summary>
        public async Task<List<ItemLocator>> FindItemLocatorsAsync(GraphServiceClient graphClient, string searchQuery)
        {
            // results keeps hits in the order they arrive; seenSiteIds spans all pages, so a site
            // returned twice (on one page or on several) yields a single locator.
            var results = new List<ItemLocator>();
            var seenSiteIds = new HashSet<string>();

            log.Info($"Searching within root for sites matching query: {searchQuery}");
            int from = 0;
            // from advances by this amount after each page, so requests start at 0, 20, 40 and so
            // on.
            int size = 20; // SharePoint search limit

            try
            {
                // The only exits are the three empty-result breaks below or an exception, so any
                // page that still returns hits leads to one more request.
                while (true) // Continue until no more results
                {
                    log.Info($"Searching from {from} with size {size}...");
                    var searchRequest = new QueryPostRequestBody
                    {
                        Requests = new List<SearchRequest>
                {
                    new SearchRequest
                    {
                        // Only site entities are requested, and the query is a prefix match on
                        // Title; for example, "fin" becomes Title:fin*.
                        EntityTypes = new List<EntityType?>
                        {
                            EntityType.Site
                        },
                        Query = new SearchQuery
                        {
                            QueryString = $"Title:{searchQuery}*"
                        },
                        From = from,
                        Size = size,
                        SortProperties = new List<SortProperty>
                        {
                            new SortProperty
                            {
                                Name = "CreatedDateTime",
                                IsDescending = false
                            }
                        }
                    }
                }
                    };

                    // The same searchRequest object is passed to every attempt, with 3 retries and
                    // a 1000 initial delay.
                    var response = await RetryHelper.ExecuteWithRetryAsync(
                        () => graphClient.Search.Query.PostAsync(searchRequest),
                        maxRetries: 3,
                        initialDelay: 1000
                    );

                    // A null or empty response ends paging, and the sites gathered so far are
                    // returned.
                    if (response?.Value == null || !response.Value.Any())
                    {
                        log.Warn("Search returned no responses.");
                        break;
                    }

                    log.Info($"{response.Value.Count} search responses.");

                    // Flattens responses into hits containers and drops null responses and
                    // containers without Hits, so the checks below need no further null handling.
                    var hitsContainers = response.Value
                        .Where(r => r?.HitsContainers != null)
                        .SelectMany(r => r.HitsContainers)
                        .Where(h => h?.Hits != null)
                        .ToList();

                    log.Info($"{hitsContainers.Count} hits containers.");

                    // No usable container on this page is treated as the end of the results.
                    if (!hitsContainers.Any())
                    {
                        log.Warn("No hits containers found.");
                        break;
                    }

                    var hits = hitsContainers
                        .SelectMany(h => h.Hits)
                        .Where(h => h != null)
                        .ToList();

                    // Containers can exist with only null hits; that also ends paging.
                    if (!hits.Any())
                    {
                        log.Warn("No hits found.");
                        break;
                    }

                    log.Info($"{hits.Count} hits.");

                    foreach (var hit in hits)
                    {
                        string siteId = null;
                        string siteName = null;

                        // A hit counts only when its Resource is a Site with a non-empty Id. Other
                        // hits are logged and skipped without stopping the page.
                        if (hit.Resource is Site site && !string.IsNullOrEmpty(site.Id))
                        {
                            siteId = site.Id;
                            siteName = site.DisplayName;

                            if (!seenSiteIds.Contains(siteId))
                            {
                                log.Info($"Found site: \"{site.DisplayName}\" - {site.Id}");
                                // Each locator carries one path segment of the form SITE|id and
                                // null for the second argument.
                                results.Add(new ItemLocator(new List<string> { $"SITE|{siteId}" }, null));
                                seenSiteIds.Add(siteId);
                            }
                            else
                            {
                                log.Info($"Duplicate site ignored: \"{siteName}\"");
                            }
                        }
                        else
                        {
                            log.Warn("Skipping hit with missing site or site ID.");
                        }
                    }

                    from += size;
                }
            }
            catch (ServiceException ex)
            {
                // Each catch logs a message for its exception type and rethrows with throw;, so
                // callers still get the original exception and stack. The specific catches must
                // come before the general Exception catch.
                log.Warn("Graph API call failed: " + ex.Message);
                throw;
            }
            catch (TaskCanceledException ex)
            {
                log.Warn("Search task timed out: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                log.Warn("An unexpected error occurred: " + ex.Message);
                throw;
            }

            // The count is of distinct site IDs, not of raw hits.
            log.Info($"Found {results.Count} unique sites matching query: {searchQuery}");
            return results;
        }

        /// <summary>
        /// Search all sites for drive items matching query.
        /// </summary>
        private async Task<List<DriveItem>> SearchAllSitesAsync(GraphServiceClient graphClient, string searchQuery)
        {
            log.Info($"Searching within root for query: {searchQuery}");

            // First get all sites
            var sites = await GetAllSitesAsync(graphClient);
            // Results from all site searches, gathered batch by batch in site order.
            var allResults = new List<DriveItem>();

            // Process sites in batches to avoid overwhelming the API
            const int batchSize = 5;
            // With 12 sites, i takes the values 0, 5 and 10, giving batches of 5, 5 and 2 sites.
            for (int i = 0; i < sites.Count; i += batchSize)
            {
                var siteBatch = sites.Skip(i).Take(batchSize);
                // ignoreErrors is true, so a failing site returns an empty list instead of
                // faulting Task.WhenAll and losing the whole batch.
                var batchTasks = siteBatch.Select(site => SearchSiteAsync(graphClient, site.Id, searchQuery, true, true));

                // Each batch is awaited before the next starts, so at most five site searches run
                // at once.
                var batchResults = await Task.WhenAll(batchTasks);
                allResults.AddRange(batchResults.SelectMany(r => r));
            }

            // Also search personal OneDrive
            var mydrive = await graphClient.Me.Drives.GetAsync();
            var driveResultsAll = new List<DriveItem>();

            for (int i = 0; i < mydrive.Value.Count; i += batchSize)
            {
                var drivesTasks = mydrive.Value.Skip(i).Take(batchSize).Select(drive => SearchDriveAsync(graphClient, drive.Id, searchQuery, true, true));

                var driveResults = await Task.WhenAll(drivesTasks);
                driveResultsAll.AddRange(driveResults.SelectMany(r => r));
            }

            // Site results come first, then drive results. Items found by both paths are not
            // deduplicated.
            var combinedResults = allResults.Concat(driveResultsAll).ToList();
            log.Info($"Found {combinedResults.Count} items matching query: {searchQuery}");
            return combinedResults;
        }

        /// <summary>
        /// Search a specific site for drive items matching the query.
        /// </summary>
        private async Task<List<DriveItem>> SearchSiteAsync(GraphServiceClient graphClient, string siteId, string searchQuery, bool ignoreErrors, bool isRootLevelSearch)
        {
            // Filled across all pages inside the retried delegate below.
            var results = new List<DriveItem> { };

            try
            {
                // The retry count is 0 when ignoreErrors is set and 1 otherwise. The delegate
                // returns null because its real output goes into results.
                await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
                {
                    // Only webUrl is fetched; it scopes the search to this site through the path
                    // restriction below.
                    var siteInfo = await graphClient.Sites[siteId].GetAsync(rc => rc.QueryParameters.Select = new[] { "webUrl" });
                    var siteWebUrl = siteInfo?.WebUrl;
                    int from = 0;
                    int size = 20; // SharePoint search limit

                    while (true) // Continue until no more results
                    {
                        log.Info($"Searching site {siteId} from {from} with size {size}...");
                        var searchRequest = new QueryPostRequestBody
                        {
                            Requests = new List<SearchRequest>
                    {
                        new SearchRequest
                        {
                            // Asks for drive items whose Title starts with the query and whose
                            // path lies under the site's web URL, paged 20 at a time by creation
                            // time.
                            EntityTypes = new List<EntityType?>
                            {
                                EntityType.DriveItem
                            },
                            Query = new SearchQuery
                            {
                                QueryString = $"Title:{searchQuery}* path:\"{siteWebUrl}\""
                            },
                            From = from,
                            Size = size,
                            SortProperties = new List<SortProperty>
                            {
                                new SortProperty
                                {
                                    Name = "CreatedDateTime",
                                    IsDescending = false
                                }
                            }
                        }
                    }
                        };

                        // Each page request has its own inner retry of 3 attempts, inside the
                        // outer retry of the whole site search.
                        var response = await RetryHelper.ExecuteWithRetryAsync(
                            () => graphClient.Search.Query.PostAsync(searchRequest),
                            maxRetries: 3,
                            initialDelay: 1000
                        );

                        // The same three empty checks as the site search end paging for this site.
                        if (response?.Value == null || !response.Value.Any())
                        {
                            log.Warn("Search returned no responses.");
                            break;
                        }

                        log.Info($"{response.Value.Count} search responses.");

                        var hitsContainers = response.Value
                            .Where(r => r?.HitsContainers != null)
                            .SelectMany(r => r.HitsContainers)
                            .Where(h => h?.Hits != null)
                            .ToList();

                        log.Info($"{hitsContainers.Count} hits containers.");

                        if (!hitsContainers.Any())
                        {
                            log.Warn("No hits containers found.");
                            break;
                        }

                        var hits = hitsContainers
                            .SelectMany(h => h.Hits)
                            .Where(h => h != null)
                            .ToList();

                        if (!hits.Any())
                        {
                            log.Warn("No hits found.");
                            break;
                        }

                        log.Info($"{hits.Count} hits.");

                        // Hits whose Resource is not a DriveItem are dropped without a log entry;
                        // only the count of the remainder is logged.
                        var driveItems = hits
                            .Select(h => h.Resource as DriveItem)
                            .Where(d => d != null)
                            .ToList();

                        log.Info($"{driveItems.Count} drive items.");

                        results.AddRange(driveItems);
                        from += size; // Increment 'from' for next iteration
                    }

                    return null;
                }, ignoreErrors ? 0 : 1, 1000);

                return results;
            }
            catch (Exception ex)
            {
                // When errors are ignored, any pages already gathered are discarded and an empty
                // list is returned. Otherwise the error is logged and rethrown.
                if (ignoreErrors)
                {
                    log.Warn($"Error searching site {siteId}, ignoring: {ex.Message}");
                    return new List<DriveItem> { }; // Return an empty list if ignoring errors
                }
                log.Error($"Error searching site {siteId}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Search a specific drive for items matching the query.
        /// </summary>
        private async Task<List<DriveItem>> SearchDriveAsync(GraphServiceClient graphClient, string driveId, string searchQuery, bool isRootLevelSearch, bool ignoreErrors)
        {
            try
            {
                // Captured by the retried delegate and returned after it completes.
                var results = new List<DriveItem>();

                await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
                {
                    // Cleared at the start of each run of the delegate, so a second run does not
                    // duplicate items kept from an earlier, failed run.
                    results.Clear();
                    // Searches from the drive root with q set to the query. Only seven fields are
                    // selected for each item.
                    var searchResults = await graphClient.Drives[driveId].Items["root"]
                        .SearchWithQ(searchQuery)
                        .GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.QueryParameters.Select = new string[]
                            {
                        "id", "name", "size", "webUrl",
                        "createdDateTime", "lastModifiedDateTime", "parentReference"
                            };
                        });

                    if (searchResults?.Value != null)
                    {
                        results.AddRange(searchResults.Value);
                    }

                    // Follows OdataNextLink until it is null or empty. WithUrl makes the next link
                    // alone define the request, so the select list is not applied again here.
                    while (!string.IsNullOrEmpty(searchResults?.OdataNextLink))
                    {
                        searchResults = await graphClient.Drives[driveId].Items["root"]
                            .SearchWithQ(searchQuery).WithUrl(searchResults.OdataNextLink).GetAsync();
                        // A page with a null Value adds nothing but does not stop paging while a
                        // next link exists.
                        results.AddRange(searchResults?.Value ?? new List<DriveItem>());
                    }

                    return null;
                }, ignoreErrors ? 0 : 1, 1000);

                return results;
            }
            catch (Exception ex)
            {
                // ignoreErrors turns any failure, including one after retries, into an empty list
                // with a warning.
                if (ignoreErrors)
                {
                    log.Warn($"Error searching drive {driveId}, ignoring: {ex.Message}");
                    return new List<DriveItem>();  // Return empty list on error
                }
                log.Error($"Error searching drive {driveId}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Makes one search call on the given folder item and follows its next links; the method
        /// does not call itself. ignoreErrors only sets the retry count here, because the catch
        /// always logs and rethrows.
        /// </summary>
        private async Task<List<DriveItem>> SearchFolderRecursivelyAsync(GraphServiceClient graphClient, string driveId, string folderDriveItemId, string searchQuery, bool ignoreErrors)
        {
            try
            {
                var results = new List<DriveItem>();

                // Search current folder using SearchWithQ
                await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
                {
                    // Reset on each run of the delegate so a repeated run starts from an empty
                    // list.
                    results.Clear();
                    var searchResults = await graphClient.Drives[driveId]
                            .Items[folderDriveItemId]
                            .SearchWithQ(searchQuery)
                            .GetAsync(requestConfiguration =>
                                requestConfiguration.QueryParameters.Select = [
                                    "id", "name", "size", "webUrl",
                                    "createdDateTime", "lastModifiedDateTime", "parentReference"
                                ]);

                    if (searchResults?.Value != null)
                    {
                        results.AddRange(searchResults.Value);
                    }

                    // Pages the same way as SearchDriveAsync, but rooted at folderDriveItemId
                    // instead of the drive root.
                    while (!string.IsNullOrEmpty(searchResults?.OdataNextLink))
                    {
                        searchResults = await graphClient.Drives[driveId].Items[folderDriveItemId]
                            .SearchWithQ(searchQuery).WithUrl(searchResults.OdataNextLink).GetAsync();
                        results.AddRange(searchResults?.Value ?? new List<DriveItem>());
                    }

                    return null;
                }, ignoreErrors? 0: 1, 1000);

                return results;
            }
            catch (Exception ex)
            {
                // Unlike the other search methods, this one never swallows the error, whatever
                // ignoreErrors is.
                log.Error($"Error searching within folder {folderDriveItemId} in drive {driveId}: {ex.Message}");
                throw;
            }
        }
    }
}
