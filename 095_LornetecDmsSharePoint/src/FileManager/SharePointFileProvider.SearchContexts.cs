using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.FileManager;

namespace Lornetec.Dms.SharePoint.FileManager {

    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        // repeat of the per-drive search lambda in QueryForFolders (SharePointFileProvider.GraphQueries.cs), the copy built;
        // this closure form reads its captured Throttle and Searcher, which are declared nowhere
#if REPEAT_OF_QUERYFORFOLDERS_DRIVE_SEARCH
        private sealed partial class ChildrenLoader
        {
            internal async Task<List<Microsoft.Graph.Models.DriveItem>> SearchDriveThrottledAsync(Microsoft.Graph.Models.Drive drive)
            {
                // Every path after this wait releases the slot in the finally block, so a failed
                // search cannot leave the throttle short of a permit.
                await Throttle.WaitAsync().ConfigureAwait(false);
                try
                {
                    return await SharePointFileProvider.SearchDriveAsync(Searcher.GraphClient, drive.Id, Searcher.QueryText, Searcher.IncludeFolders, Searcher.IncludeFiles).ConfigureAwait(false);
                }
                finally
                {
                    Throttle.Release();
                }
            }
        }
#endif
        private sealed class DriveSearchContext
        {
            public System.Collections.Generic.List<Microsoft.Graph.Models.DriveItem> Results;
            public string DriveId;
            public string Query;
            public Microsoft.Graph.GraphServiceClient GraphClient;
            public bool IsRootSearch;

            /// <summary>
            /// Results is replaced on each call, so callers must read it after this finishes; the
            /// returned value is always null.
            /// </summary>
            internal async Task<object> SearchAsync()
            {
                Results = new System.Collections.Generic.List<Microsoft.Graph.Models.DriveItem>();
                log.Info("Searching within drive " + DriveId + " for query: " + Query);
                var page = await GraphClient.Drives[DriveId].SearchWithQ(Query).GetAsync();
                int pageCount = 0;
                string lastNextLink = null;
                while (page != null)
                {
                    pageCount++;
                    log.Info($"Processing page {pageCount} of search results for drive {DriveId}");
                    // The page limit applies only to root-level searches; a non-root drive search
                    // pages until the results run out. The check runs before the page is added, so
                    // at most 20 pages are kept and the 21st is fetched but dropped.
                    if (IsRootSearch && pageCount > 20)
                    {
                        log.Warn($"Reached maximum search page limit ({20}) for root-level search in drive {DriveId}. Retrieved {Results.Count} items so far.");
                        break;
                    }
                    if (page.Value != null)
                    {
                        Results.AddRange(page.Value);
                    }
                    string nextLink = page.OdataNextLink;
                    // Stopping when the next link repeats the previous one keeps a server that
                    // returns the same continuation link from looping forever; a null link marks
                    // the last page.
                    if (nextLink == null || nextLink == lastNextLink)
                    {
                        break;
                    }
                    lastNextLink = nextLink;
                    page = await GraphClient.Drives[DriveId].SearchWithQ(Query).WithUrl(nextLink).GetAsync();
                }
                return null;
            }
        }
        private sealed class FolderSearchContext
        {
            public string FolderId;
            public string DriveId;
            public string Query;
            public System.Collections.Generic.List<Microsoft.Graph.Models.DriveItem> Results;
            public Microsoft.Graph.GraphServiceClient GraphClient;

            internal async Task<object> SearchFolderAsync()
            {
                log.Info($"Searching within folder {FolderId} in drive {DriveId} for query: {Query}");
                Results = new System.Collections.Generic.List<Microsoft.Graph.Models.DriveItem>();
                var page = await GraphClient.Drives[DriveId].Items[FolderId].SearchWithQ(Query).GetAsync();
                int pageCount = 0;
                string lastNextLink = null;
                while (page != null)
                {
                    pageCount++;
                    log.Info($"Processing page {pageCount} of search results in folder {FolderId}");
                    // Folder searches always stop at 20 pages, whatever the drive scope. The 21st
                    // page is fetched but not added to the results.
                    if (pageCount > 20)
                    {
                        log.Warn($"Reached maximum search page limit ({20}) for folder {FolderId} in drive {DriveId}. Retrieved {Results.Count} items so far.");
                        break;
                    }
                    if (page.Value != null)
                    {
                        Results.AddRange(page.Value);
                    }
                    string nextLink = page.OdataNextLink;
                    if (nextLink == null || nextLink == lastNextLink)
                    {
                        break;
                    }
                    lastNextLink = nextLink;
                    page = await GraphClient.Drives[DriveId].Items[FolderId].SearchWithQ(Query).WithUrl(nextLink).GetAsync();
                }
                return null;
            }
        }
        private sealed class SearchContext
        {
            public Lornetec.FileManager.IItemLocator Locator;
            public System.Collections.Generic.List<Lornetec.FileManager.ItemLocator> Items;
            public System.Collections.Generic.List<object> Placeholders;

            internal void AddSearchHit(Microsoft.Graph.Models.DriveItem item)
            {
                string siteId = item.ParentReference?.SiteId;
                string driveId = item.ParentReference?.DriveId;
                // A hit needs a site id, a drive id and its own id to build a locator; any hit
                // missing one is logged and skipped, so Items can hold fewer entries than the
                // search returned.
                if (string.IsNullOrEmpty(siteId) || string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(item.Id))
                {
                    global::Lornetec.Dms.SharePoint.FileManager.SharePointFileProvider.log.Debug("Search hit dropped: missing ParentReference (item.Id=" + (item.Id ?? "null") + ")");
                    return;
                }
                string account = SharePointFileProvider.ResolveAccountFromLocator(Locator);
                System.Collections.Generic.List<string> path = new System.Collections.Generic.List<string>();
                // The account tag goes first and only when the locator resolves to an account;
                // otherwise the path starts at the site.
                if (account != null)
                {
                    path.Add(global::Lornetec.Dms.SharePoint.FileManager.SharePointFileProvider.AccountTagPrefix + account);
                }
                path.Add("SITE|" + siteId);
                path.Add("DRIVE|" + driveId);
                // The path order is account (optional), site, drive, "MISSING", then the item id,
                // for example "SITE|s1", "DRIVE|d1", "MISSING", "abc".
                path.Add("MISSING");
                path.Add(item.Id);
                Items.Add(new Lornetec.FileManager.ItemLocator(path, null, null));
                // A null placeholder is added for every locator, so Placeholders stays
                // index-aligned with Items.
                Placeholders.Add(null);
            }
        }
        private sealed class DriveContext
        {
            public (string, string) ExcludedIdentity;

            /// <summary>
            /// Only the id in Item2 is compared; Item1 plays no part in the exclusion.
            /// </summary>
            internal bool IsNotExcluded(Microsoft.Graph.Models.DriveItem item)
            {
                return item.Id != ExcludedIdentity.Item2;
            }
        }
    }
}
