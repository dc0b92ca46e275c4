/*
 * Builds file-manager responses over SharePoint through Microsoft Graph: a search result whose
 * children are item locators, and a folder view of one site. GetSearchItemDetails picks a search
 * scope from the last segment of the locator's path and turns every hit into a locator, either a
 * site path, a site-drive-item path for folders, or a single file entry. GetSiteDetails reads a
 * site, its drives and its subsites and lists them as children. Both lean on helpers of the
 * partial class for Graph calls with retry and for pulling ids out of locators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Site = Microsoft.Graph.Models.Site;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Site locators are collected into allLocators first, while drive items collect in
        /// searchResults and are converted after the scope branches, so in the result's children
        /// any sites come before items.
        /// </summary>
        public async Task<IFileManagerResult> GetSearchItemDetails(
            IItemLocator locator,
            GraphServiceClient graphClient)
        {
            LOGGER.Info($"Getting search item details...");

            // A search without a query is rejected before any Graph call is made.
            if (locator.SearchQuery == null)
            {
                throw new ArgumentNullException(nameof(locator.SearchQuery));
            }

            var searchResults = new List<DriveItem>();
            var allLocators = new List<ItemLocator>();

            {
                // The last path segment names the scope; an empty path falls back to an empty
                // string so the StartsWith checks below simply fail.
                var parent = locator.Path.LastOrDefault() ?? string.Empty;
                // An empty path means a search from the root. Both branches gather sites, but only
                // the branch where IncludeSitesInRootSearch is false also searches content.
                if (locator.Path.Count == 0)
                {
                    if (IncludeSitesInRootSearch)
                    {
                        var sitesResults = await SearchSharePointCommon(
                            graphClient,
                            locator.SearchQuery);
                        // Sites from the search API are kept as they are; name matching below only
                        // adds sites beyond these.
                        allLocators.AddRange(sitesResults);

                        // Also find sites with matching names using site enumeration
                        var sites = await GetAllSitesWithRetry(graphClient);
                        var nameMatchingItemLocators = await SearchSitesByName(sites, locator.SearchQuery);

                        // Add any sites that weren't found in search API results but match by name
                        var existingSiteIds = new HashSet<string>(sitesResults
                            .Select(loc => loc.Path.FirstOrDefault())
                            .Where(path => path != null)
                            .Select(path => path!.Split('|')[1])); // Extract site ID from path like "SITE|siteId"

                        // A name-matched site is skipped when its id already came from the search
                        // API, so a site found both ways appears once; an entry without a first
                        // path segment is dropped.
                        foreach (var siteLocator in nameMatchingItemLocators)
                        {
                            var siteId = siteLocator.Path.FirstOrDefault()?.Split('|')[1];
                            if (siteId != null && !existingSiteIds.Contains(siteId))
                            {
                                allLocators.Add(siteLocator);
                            }
                        }
                    }
                    else
                    {
                        LOGGER.Info("Searching for both sites and content from root");
                        // Search both sites and content from root
                        var sitesResults = await SearchSharePointCommon(
                            graphClient,
                            locator.SearchQuery);
                        allLocators.AddRange(sitesResults);

                        // Also find sites with matching names using site enumeration
                        var sites = await GetAllSitesWithRetry(graphClient);
                        var nameMatchingItemLocators = await SearchSitesByName(sites, locator.SearchQuery);

                        // Add any sites that weren't found in search API results but match by name
                        var existingSiteIds = new HashSet<string>(sitesResults
                            .Select(loc => loc.Path.FirstOrDefault())
                            .Where(path => path != null)
                            .Select(path => path!.Split('|')[1])); // Extract site ID from path like "SITE|siteId"

                        foreach (var siteLocator in nameMatchingItemLocators)
                        {
                            var siteId = siteLocator.Path.FirstOrDefault()?.Split('|')[1];
                            if (siteId != null && !existingSiteIds.Contains(siteId))
                            {
                                allLocators.Add(siteLocator);
                                LOGGER.Info($"Added additional site found by name filtering: {siteId}");
                            }
                        }

                        // Content hits across sites go to searchResults and become locators after
                        // the branches.
                        var siteSearchResults = await SearchSharePointSites(
                            graphClient,
                            locator.SearchQuery);
                        searchResults = siteSearchResults;
                    }
                }
                else if (parent.StartsWith("SITE|"))
                {
                    // Inside a site, the site's own id scopes the search.
                    var siteId = GetSiteId(locator);
                    var siteSearchResults = await SearchSharePointSite(
                        graphClient,
                        siteId,
                        locator.SearchQuery,
                        true,
                        false);
                    searchResults = siteSearchResults;
                }
                else if (parent.StartsWith("DRIVE|"))
                {
                    // Inside a document library only that drive is searched.
                    var driveId = GetDriveId(locator);
                    var siteSearchResults = await SearchSharePointDrive(
                        graphClient,
                        driveId,
                        locator.SearchQuery,
                        true,
                        false);
                    searchResults = siteSearchResults;
                }
                else
                {
                    // Search sub-folders (parent is directory or file)
                    var (siteId, driveId) = GetSiteAndDriveId(locator);
                    // The folder branch needs both ids, since a folder locator carries its site
                    // and drive as earlier segments.
                    var driveItems = await SearchSharePointDriveItem(
                        graphClient,
                        siteId,
                        driveId,
                        locator.SearchQuery,
                        true);
                    // Only folders are kept here, so a search below a folder returns no files.
                    searchResults = driveItems.Where(x => x.Folder != null).ToList();
                }
            }

            // Files get a one-segment FILE locator holding only the item id, while folders keep
            // site and drive ids so they can be opened later; a missing ParentReference leaves
            // those ids empty.
            searchResults.ForEach(
                result =>
                {
                    allLocators.Add(
                        new ItemLocator
                        {
                            // A folder is placed under its site and drive, as [SITE|s, DRIVE|d, f],
                            // so opening it reads its own id as an item of that drive.
                            Path = result.Folder != null
                                ? [$"{SITE_Identifier}{DELIMITER}{result.ParentReference?.SiteId}", $"{DRIVE_Identifier}{DELIMITER}{result.ParentReference?.DriveId}", result.Id]
                                : [$"{FILE_Identifier}{DELIMITER}{result.Id}"]
                        });
                });

            // The result id comes from the query alone, so two searches for the same text in
            // different scopes share one id. Parent comes from the incoming locator and the view
            // is marked as not editable.
            var details = new SuccessResult(
                new SearchResultDetails
                {
                    Id = $"search-{locator.SearchQuery}",
                    DisplayName = "Search Results",
                    Query = locator.SearchQuery,
                    Children = allLocators.ToList<IItemLocator>(),
                    Locator = locator,
                    Parent = GetParentFromLocator(locator),
                    ModificationRestricted = true
                });

            return details;
        }

        /// <summary>
        /// Returns a site as a folder whose children are its subsites followed by its drives.
        /// </summary>
        public static async Task<FolderDetails?> GetSiteDetails(
            IItemLocator siteLocator,
            GraphServiceClient graphClient)
        {
            var siteId = GetSiteId(siteLocator);

            LOGGER.Info($"Getting FolderDetails for site {siteId}...");

            // The site, its drives and its subsites are fetched one after another; each Graph call
            // finishes before the next starts.
            var site = await graphClient.Sites[siteId].GetAsync();

            var drives = await GetSiteDrivesWithRetry(graphClient, siteId);
            // Unlike the DRIVE segment made in search, each drive locator packs both ids into one
            // segment: DRIVE, then the site id, then the drive id, joined by DELIMITER. For site s
            // and drive d that is one entry rather than two.
            var driveLocators = drives.Select(drive => new ItemLocator
            {
                Path = [$"{DRIVE_Identifier}{DELIMITER}{siteId}{DELIMITER}{drive.Id}"]
            } as IItemLocator).ToList();

            var subsites = await GetSubsites(graphClient, siteId);
            // Each subsite gets a one-segment SITE locator, so opening it runs this method again
            // for that subsite.
            var subsiteLocators = subsites.Select(
                subSite => new ItemLocator
                {
                    Path = [$"{SITE_Identifier}{DELIMITER}{subSite.Id}"]
                } as IItemLocator).ToList();

            // Combine subsites and drives
            var children = subsiteLocators.Concat(driveLocators).ToList();
            LOGGER.Info($"Returning site folder details for {siteId} with {children.Count} children ({subsiteLocators.Count} sub-sites, {driveLocators.Count} drives).");

            // The display name falls back from DisplayName to Name to "-"; for a site with no
            // display name but the name "hr", the folder shows "hr".
            var details = new FolderDetails
            {
                Id = $"SITE|{siteId}",
                DisplayName = site!.DisplayName ?? site.Name ?? "-",
                Locator = siteLocator,
                Created = ToDateTime(site.CreatedDateTime),
                Modified = ToDateTime(site.LastModifiedDateTime),
                Children = children,
                CreatedByName = site.CreatedBy?.User?.DisplayName,
                ModifiedByName = site.LastModifiedBy?.User?.DisplayName,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.SITE
            };

            return details;
        }
    }
}
