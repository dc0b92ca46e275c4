using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.SharePoint;
using Lornetec.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using FolderDetails = Lornetec.FileManager.FolderDetails;

namespace Lornetec.Dms.SharePoint.FileManager
{
    /// <summary>
    /// Implements <see cref="IFileManagerFileProvider"/> using Microsoft Graph data.
    /// </summary>
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        public virtual async Task<IFileManagerResult> GetItemDetailsAsync(IItemLocator locator, GraphServiceClient graphClient)
        {
            log.Info($"Getting search item details...");
            if (locator.SearchQuery == null)
            {
                // Every branch below passes the query to a search, so a null query is rejected
                // before any Graph call.
                throw new ArgumentNullException("SearchQuery");
            }

            List<DriveItem> searchResults = new List<DriveItem>();
            var lastPathElement = locator.Path.LastOrDefault() ?? string.Empty;

            var allResults = new List<ItemLocator>();
            var resultChildrenPreview = new List<object?>();

            // A single path element carrying the account tag scopes the search to that account,
            // and it takes the same paged path as an empty path.
            var isAccountRootSearch = locator.Path.Count == 1 && locator.Path[0].StartsWith(AccountTagPrefix, StringComparison.Ordinal);
            var pageNumber = ParsePageToken(locator.PageToken);
            var isFirstPage = string.IsNullOrEmpty(locator.PageToken);
            // Stays null outside the root and account-root search, so deeper searches always
            // return a single page.
            string? nextPageToken = null;

            // Root or account root: one page of search results, plus matching sites on the first page.
            if (locator.Path.Count == 0 || isAccountRootSearch)
            {
                IReadOnlyList<string>? accountScope = isAccountRootSearch ? locator.Path : null;
                var pageResult = await SearchSitesPageAsync(graphClient, null, locator.SearchQuery!, pageNumber, accountScope);
                allResults.AddRange(pageResult.GetLocators());
                resultChildrenPreview.AddRange(pageResult.GetItems());
                nextPageToken = pageResult.Marker;

                // Site-name matches are added only on the first page so they do not repeat on
                // every later page of search results.
                if (isFirstPage)
                {
                    var sites = await GetAllRootSitesAsync(graphClient);
                    var siteMatches = await ApplySiteNameFilterAsync(sites, locator.SearchQuery!, accountScope);
                    // Site ids already present in this page's search hits, so a site that also
                    // matched by name is not listed twice; hits with no site id are left out of
                    // the set.
                    var pageSiteIds = new HashSet<string>(pageResult.GetLocators().Select(GetSiteIdFromLocator).Where(siteId => siteId != null));

                    foreach (var site in siteMatches)
                    {
                        var sitePath = GetSiteIdFromLocator(site);
                        if (sitePath != null && !pageSiteIds.Contains(sitePath))
                        {
                            allResults.Add(site);
                            // A null preview keeps this list index-aligned with allResults, since
                            // site matches carry no preview object.
                            resultChildrenPreview.Add(null);
                        }
                    }
                }
            }
            // Within a site: libraries whose names match, then a file search across the
            // site's libraries when their number is small enough.
            else if (lastPathElement.StartsWith("SITE|"))
            {
                var siteId = GetSiteId(locator);
                var maxDrivesToScan = 50;
                var driveCount = 0;
                try
                {
                    var drives = await GetAllDrivesAsync(graphClient, siteId);
                    driveCount = drives.Count;
                    // Names and query are both lower-cased with the invariant culture so matching
                    // does not depend on the user's locale.
                    var searchQuery = locator.SearchQuery.ToLowerInvariant();
                    var currentPath = locator.Path.ToList();
                    foreach (var drive in drives)
                    {
                        var name = drive.Name ?? "";
                        if (name.ToLowerInvariant().Contains(searchQuery) && !string.IsNullOrEmpty(drive.Id))
                        {
                            var driveLocator = new ItemLocator(new List<string>(currentPath) { "DRIVE|" + drive.Id }, null, null);
                            allResults.Add(driveLocator);
                            resultChildrenPreview.Add(new FolderDetails
                            {
                                Kind = EFolderDetailsKind.Folder,
                                Id = "DRIVE|" + drive.Id,
                                DisplayName = name,
                                Locator = driveLocator,
                                SubKind = EFolderDetailsSubKind.Drive,
                            });
                        }
                    }
                }
                catch (ODataError error) when (error.ResponseStatusCode == 403 || error.ResponseStatusCode == 404)
                {
                    log.Warn($"Drive-name search within site {siteId} skipped: {error.ResponseStatusCode} {error.Message}");
                }
                // The in-site file search runs only when 1 to 50 libraries were read; a denied or
                // missing site leaves driveCount at 0, so only library-name matches, if any, are
                // returned.
                if (driveCount > 0 && driveCount <= maxDrivesToScan)
                {
                    searchResults = await QueryForFolders(graphClient, siteId, locator.SearchQuery!, true, false);
                }
                else
                {
                    log.Info($"Skipping in-site file search for site {siteId}: {driveCount} libraries exceeds {maxDrivesToScan}; returning library-name matches only");
                }
            }
            else if (lastPathElement.StartsWith("DRIVE|"))
            {
                var driveId = GetDriveId(locator);
                searchResults = await SearchDriveAsync(driveId, locator.SearchQuery!, graphClient, true, false);
            }
            else
            {
                var (driveId, itemId) = GetDriveAndItemIds(locator);
                searchResults = await SearchWithinFolderAsync(itemId, driveId, locator.SearchQuery!, graphClient, true);
                // A folder search can return the folder itself, which is dropped so only its
                // contents are listed.
                searchResults = searchResults.Where(x => x.Id != itemId).ToList();
            }
            {
                // Drive-item hits from the site, drive or folder branches are appended after any
                // site or library entries, each with a locator that holds the item's own drive id,
                // since a site-wide search spans several drives.
                // SearchContext.AddSearchHit (SharePointFileProvider.SearchContexts.cs) is the copy built of this step: it
                // gives each hit the ACCOUNT/SITE/DRIVE/MISSING/item locator the rest of the provider reads.
                var hits = new SearchContext { Locator = locator, Items = allResults, Placeholders = resultChildrenPreview };
                searchResults.ForEach(hits.AddSearchHit);
                // another version of the step above, built on InjectParentPathElement and ToFileDetails (declared nowhere)
#if OTHER_VERSION_OF_SEARCH_HIT_LOCATORS
                searchResults.ForEach(driveItem =>
                {
                    // The drive id comes from the item's parent reference, so each hit must carry
                    // one.
                    var childLocator = locator.InjectParentPathElement($"ITEM|\"{driveItem.ParentReference.DriveId}\":\"{driveItem.Id}\"");
                    allResults.Add(childLocator);
                    resultChildrenPreview.Add(ToFileDetails(driveItem, childLocator, true));
                });
#endif
            }

                return new SuccessResult(new SearchResultDetails
                {
                    Id = "search-" + locator.SearchQuery,
                    DisplayName = "Search Results",
                    Query = locator.SearchQuery!,
                    Children = allResults.ToList<IItemLocator>(),
                    Locator = locator,
                    Parent = ClearVersion(locator),
                    ModificationRestricted = true,
                    NextPageToken = nextPageToken,
                    ChildrenPreview = resultChildrenPreview.Count > 0 ? resultChildrenPreview : null,
                });
        }

        public virtual async Task<FolderDetails> GetChildrenAsync(IItemLocator siteLocator, GraphServiceClient graphClient)
        {
            var siteId = GetSiteId(siteLocator);
            var pageSize = ParsePageToken(siteLocator.PageToken);
            // A missing or zero offset is the first page, so subsites are listed only once, ahead
            // of the first batch of drives.
            var isFirstPage = pageSize == 0;
            log.Info($"Getting FolderDetails for site {siteId} (drives from={pageSize})...");
            var site = await graphClient.Sites[siteId].GetAsync();
            // The page token carries an offset into the drive list, not a size: "from=50" means
            // skip 50 and take up to 50 more, and the next token advances by the same 50 passed
            // here.
            var (drives, moreDrives) = await GetDrives(graphClient, siteId, pageSize, 50);
            var children = new List<IItemLocator>();
            var childrenPreview = new List<object?>();

            void AddFolderEntryWithId(IItemLocator loc, string id, string displayName, EFolderDetailsSubKind subKind)
            {
                var state = new ChildFolderState(children, childrenPreview);
                SharePointFileProvider.AddFolderEntryWithId(loc, id, displayName, subKind, ref state);
            }

            // Only the first page lists the site's subsites; later pages carry only the
            // next page of drives.
            if (isFirstPage)
            {
                var allSites = await GetAllSubSitesAsync(graphClient, siteId);
                foreach (var subSite in allSites)
                {
                    AddFolderEntryWithId(AppendSegment(siteLocator, "SITE|" + subSite.Id), "SITE|" + subSite.Id, subSite.DisplayName ?? subSite.Name ?? "", EFolderDetailsSubKind.Collection);
                }
            }

            foreach (var drive in drives)
            {
                AddFolderEntryWithId(AppendSegment(siteLocator, "DRIVE|" + drive.Id), "DRIVE|" + drive.Id, drive.Name ?? "", EFolderDetailsSubKind.Drive);
            }

            var isLocallySynced = false;
            // Only an absolute web URL can be mapped to a local sync root; a missing or relative
            // URL leaves the site reported as not synced.
            if (!string.IsNullOrEmpty(site.WebUrl) && Uri.TryCreate(site.WebUrl, UriKind.Absolute, out var siteUri))
            {
                isLocallySynced = syncRootCatalog.TryMapUrlToLocal(siteUri, out _, out _);
            }
            log.Info($"Returning site folder details for {siteId} with {children.Count} children (drives from={pageSize}, moreDrives={moreDrives}); locallySynced={isLocallySynced}.");

            return new FolderDetails
            {
                Id = "SITE|" + siteId,
                DisplayName = site.DisplayName ?? site.Name ?? "-",
                Locator = siteLocator,
                Created = FormatTimestamp(site.CreatedDateTime),
                Modified = FormatTimestamp(site.LastModifiedDateTime),
                Children = children,
                ChildrenPreview = childrenPreview,
                CreatedByName = site.CreatedBy?.User?.DisplayName,
                ModifiedByName = site.LastModifiedBy?.User?.DisplayName,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.Collection,
                IsLocallySynced = isLocallySynced,
                NextPageToken = moreDrives ? $"from={pageSize + 50}" : null,
            };
        }
    }
}
