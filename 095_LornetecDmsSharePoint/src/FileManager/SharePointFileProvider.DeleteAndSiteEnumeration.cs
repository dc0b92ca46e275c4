/*
 * Deletes SharePoint drive items through Microsoft Graph and lists root sites, sub-sites and
 * drives for front-end navigation. DeleteItem resolves an account from the locator and refuses
 * non-plain items and drive roots. It then clears cached entries for the item and, on deeper
 * paths, its parent before calling the Graph delete, and it reports failures as FailureResult
 * values rather than exceptions. The three enumeration helpers wrap each Graph request in
 * RetryHelper, gather every page into a list, log the count and rethrow after logging any error.
 * Root sites come from a paged search capped at 10000 unique sites, while sub-sites and drives
 * follow OData next links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lornetec.FileManager;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Resolution;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        #region Delete Items

        /// <summary>
        /// Deletes a <see cref="DriveItem"/> and returns a success value contained in an <see cref="IFileManagerResult"/>.
        /// </summary>
        /// <remarks>
        /// A message attribute is returned which can be used by calling code to present to the user (i.e. if
        /// the item cannot be deleted for some reason).
        /// </remarks>
        public async Task<IFileManagerResult> DeleteItem(IItemLocator locator)
        {
            // The locator path is joined with "/" only for this log line.
            log.Info($"Deleting item in {String.Join("/", locator.Path)}");
            string accountName = ResolveAccountFromLocator(locator);
            try
            {
                // Locators that IsPlainItem rejects get a 500 failure before any Graph client is
                // created.
                if (!IsPlainItem(locator))
                {
                    return new FailureResult((int)HttpStatusCode.InternalServerError, "Cannot delete this item.");
                }
                (string drivedId, string itemId) = GetDriveAndItemIds(locator);
                // Equal drive and item ids mean the locator points at the drive itself, which this
                // method refuses to delete.
                if (drivedId == itemId) // <-- item to delete is the drive itself
                {
                    return new FailureResult((int)HttpStatusCode.InternalServerError, "Cannot delete this item.");
                }
                // The client is disposed when the try block exits, on success or failure.
                using var graphClient = await sharePointService.GetGraphClient(false, false, accountName);
                // With more than two segments the second-to-last one is the parent; for a path [a,
                // b, c], Path[^2] is b.
                if (locator.Path.Count > 2)
                {
                    // Clear cache for the parent as well
                    string parentId = locator.Path[^2];
                    // A parent segment starting with "DRIVE|" stands for the drive root, so the
                    // drive id is used as the parent key for the cache.
                    if (parentId.StartsWith("DRIVE|"))
                    {
                        parentId = drivedId;
                    }
                    driveItemCache.ClearCache(drivedId, parentId);
                }
                // Both cache entries are cleared before the delete request, so they are gone even
                // if the delete then throws.
                driveItemCache.ClearCache(drivedId, itemId);
                await graphClient.Drives[drivedId].Items[itemId].DeleteAsync();
                // Success carries no payload.
                return new SuccessResult(null);
            }
            catch (AuthRequiredException ex)
            {
                // This catch sits before the general one so that missing authentication maps to
                // 401 with a user-facing auth message.
                log.Error($"SharePoint auth not available: {ex.Reason} {ex.Message}", ex);
                return new FailureResult((int)HttpStatusCode.Unauthorized, GetAuthMessage(ex));
            }
            catch (Exception ex)
            {
                // Any other error, including Graph errors from the delete, becomes a 500 with the
                // exception message and is not logged here.
                return new FailureResult((int)HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        #endregion

        #region SharePoint extensions (not part of interface(s))

        /// <summary>
        /// Gets all root sites accessible to the authenticated user via a paged search query.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Sites are requested through a Graph search query sorted by creation date, paging through the results
        /// until no more are available or the item cap is reached.
        /// </para>
        /// <para>
        /// Only provides front-end navigation tree style drilling into the next level of sub-sites.
        /// </para>
        /// </remarks>
        private static async Task<List<Site>> GetAllRootSitesAsync(GraphServiceClient graphClient)
        {
            log.Info("Retrieving all root sites...");
            var allRootSites = new List<Site>();
            // Keys compare case-insensitively, so a site id returned on more than one page, in any
            // letter case, is added once.
            var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Offset into the search results, advanced by the number of hits each page returned.
            int from = 0;
            try
            {
                // The cap is checked before each page request, and the inner loop also stops as
                // soon as it is reached.
                while (allRootSites.Count < 10000)
                {
                    var requestBody = new QueryPostRequestBody
                    {
                        Requests =
                        [
                            new()
                            {
                                // Only site entities matching contentclass:STS_Site are requested,
                                // 100 per page, in ascending creation-date order, so successive
                                // From offsets step through one ordering.
                                EntityTypes = [Microsoft.Graph.Models.EntityType.Site],
                                Query = new()
                                {
                                    QueryString = "contentclass:STS_Site"
                                },
                                From = from,
                                Size = 100,
                                SortProperties =
                                [
                                    new()
                                    {
                                        Name = "CreatedDateTime",
                                        IsDescending = false
                                    }
                                ]
                            }
                        ]
                    };
                    var response = await RetryHelper.ExecuteWithRetryAsync(
                        () => graphClient.Search.Query.PostAsQueryPostResponseAsync(requestBody)
                    ).ConfigureAwait(false);

                    // A null response or null Value yields an empty list, which ends paging at the
                    // check below.
                    var hitsContainers = response?.Value?
                        .Where(v => v.HitsContainers != null)
                        .SelectMany(v => v.HitsContainers!)
                        .ToList() ?? [];

                    // Hits without a Resource are dropped, and the remaining count is what
                    // advances the offset.
                    var allHits = hitsContainers
                        .SelectMany(h => h.Hits ?? [])
                        .Where(hit => hit.Resource != null)
                        .ToList();

                    if (allHits.Count == 0)
                    {
                        break;
                    }

                    foreach (var hit in allHits)
                    {
                        // Resources that are not a Site, or that have an empty id, are skipped but
                        // still count toward the offset.
                        if (hit.Resource is Site site && !string.IsNullOrEmpty(site.Id))
                        {
                            if (seenIds.Add(site.Id))
                            {
                                allRootSites.Add(site);
                                if (allRootSites.Count >= 10000)
                                {
                                    log.Warn("Reached maximum item cap (10000); truncating enumeration.");
                                    // This break leaves only the foreach; the while condition then
                                    // stops further requests.
                                    break;
                                }
                            }
                        }
                    }

                    // Paging continues if any container reports more results; for example, after a
                    // first page of 100 hits, From becomes 100.
                    bool moreAvailable = hitsContainers.Any(c => c.MoreResultsAvailable == true);
                    if (!moreAvailable) { break; }
                    from += allHits.Count;
                }

                log.Info($"Retrieved {allRootSites.Count} total root sites.");
                return allRootSites;
            }
            catch (Exception ex)
            {
                log.Error($"Error retrieving root sites: {ex.Message}", ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Gets all sub-sites of the given site accessible to the authenticated user.
        /// </summary>
        /// <remarks>
        /// Only provides front-end navigation tree style drilling into the next level of sub-sites.
        /// </remarks>
        public static async Task<List<Site>> GetAllSubSitesAsync(GraphServiceClient graphClient, string siteId)
        {
            try
            {
                log.Info($"Retrieving all sub-sites for site {siteId}...");
                var allSubSites = new List<Site>();

                // The fetch delegate gets a null skip token for the first page and otherwise the
                // next-link URL, which WithUrl requests directly.
                await foreach (var site in PagedAsyncEnumerable.EnumerateAsync(
                                   (skipToken, cancellationToken) => RetryHelper.ExecuteWithRetryAsync(
                                       () => (skipToken == null ? graphClient.Sites[siteId].Sites : graphClient.Sites[siteId].Sites.WithUrl(skipToken)).GetAsync(config =>
                                       {
                                           // Top 999 asks for large pages to reduce the number of
                                           // round trips.
                                           config.QueryParameters.Top = 999;
                                       }, cancellationToken)),
                                   page => page.Value,
                                   page => page.OdataNextLink).ConfigureAwait(false))
                {
                    // Sites are collected in the order the pages deliver them, with no
                    // de-duplication.
                    allSubSites.Add(site);
                }

                log.Info($"Retrieved {allSubSites.Count} total sub-sites for site {siteId}.");
                return allSubSites;
            }
            catch (Exception ex)
            {
                log.Error($"Error retrieving root sites: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all drives (document libraries) of the given site accessible to the authenticated user.
        /// </summary>
        private static async Task<List<Drive>> GetAllDrivesAsync(GraphServiceClient graphClient, string siteId)
        {
            try
            {
                log.Info($"Retrieving all drives for site {siteId}...");
                var allDrives = new List<Drive>();

                // This uses the same paging pattern as the sub-site enumeration, but against the
                // site's drives collection.
                await foreach (var drive in PagedAsyncEnumerable.EnumerateAsync(
                                   (skipToken, cancellationToken) => RetryHelper.ExecuteWithRetryAsync(
                                       () => (skipToken == null ? graphClient.Sites[siteId].Drives : graphClient.Sites[siteId].Drives.WithUrl(skipToken)).GetAsync(config =>
                                       {
                                           config.QueryParameters.Top = 999;
                                       }, cancellationToken)),
                                   page => page.Value,
                                   page => page.OdataNextLink).ConfigureAwait(false))
                {
                    // Every drive on every page is kept; an exception on any page discards the
                    // partial list and is rethrown below.
                    allDrives.Add(drive);
                }

                log.Info($"Retrieved {allDrives.Count} total drives for site {siteId}.");
                return allDrives;
            }
            catch (Exception ex)
            {
                log.Error($"Error retrieving drives for site {siteId}: {ex.Message}", ex);
                throw;
            }
        }

        #endregion
    }
}
