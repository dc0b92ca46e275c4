/*
 * Answers search requests and site-level folder requests for a SharePoint file manager through
 * Microsoft Graph. A search picks its scope from the locator path. An empty path searches sites,
 * and also all content unless SearchOnlySitesFromRoot is set. A last segment starting with "SITE|"
 * or "DRIVE|" searches that site or drive, and any other segment is treated as a folder. Site
 * locators and found drive items go into one collector and come back as read-only search results.
 * Site details list sub-site locators followed by drive locators as the children of a read-only
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {
        public async Task<IFileManagerResult> GetGenericItemDetails(IItemLocator locator, GraphServiceClient graphClient)
        {
            Log.Info("Getting search item details...");
            // The query is checked before any Graph call, so a request without one makes no
            // network traffic.
            if (locator.SearchQuery == null)
                throw new ArgumentNullException("SearchQuery");
            List<DriveItem> driveItemList = new List<DriveItem>();
            // On an empty path this yields an empty string, but that case is handled by the first
            // branch before any prefix test runs.
            string lastPathSegment = locator.Path.LastOrDefault<string>() ?? string.Empty;
            SearchResultCollector collector = new SearchResultCollector();
            collector.Results = new List<ItemLocator>();
            // At the root there is no site, drive or folder to scope to, so the search starts from
            // the site level.
            if (locator.Path.Count == 0)
            {
                // In this branch driveItemList stays empty, so only site locators are returned.
                if (SearchOnlySitesFromRoot)
                {
                    collector.Results.AddRange(await SearchSitesAsync(graphClient, locator.SearchQuery));
                    List<Site> allSites = await GetAllSitesAsync(graphClient);
                    List<ItemLocator> sitesByName = await FilterSitesByNameAsync(allSites, locator.SearchQuery);
                    // Holds the "SITE|" first segments already returned by the site search. A site
                    // that name filtering finds again with the same first segment, for example
                    // "SITE|x" from both, is then added only once.
                    HashSet<string> foundSites = new HashSet<string>(collector.Results.Select<ItemLocator, string>(x => x.Path.FirstOrDefault<string>()).Where<string>(x =>
                    {
                        if (x != null)
                            return x.StartsWith("SITE|");
                        return false;
                    }));
                    foreach (ItemLocator itemLocator in sitesByName)
                    {
                        // siteKey is null only when the locator's path is empty, and such locators
                        // are skipped.
                        string siteKey = itemLocator.Path.FirstOrDefault<string>()?.Split('|')[1];
                        if (siteKey != null && !foundSites.Contains(itemLocator.Path.FirstOrDefault<string>()))
                        {
                            collector.Results.Add(itemLocator);
                        }
                    }
                }
                else
                {
                    Log.Info("Searching for both sites and content from root");
                    collector.Results.AddRange(await SearchSitesAsync(graphClient, locator.SearchQuery));
                    List<Site> allSites = await GetAllSitesAsync(graphClient);
                    List<ItemLocator> sitesByName = await FilterSitesByNameAsync(allSites, locator.SearchQuery);
                    HashSet<string> foundSites = new HashSet<string>(collector.Results.Select<ItemLocator, string>(x => x.Path.FirstOrDefault<string>()).Where<string>(x =>
                    {
                        if (x != null)
                            return x.StartsWith("SITE|");
                        return false;
                    }));
                    foreach (ItemLocator itemLocator in sitesByName)
                    {
                        string siteKey = itemLocator.Path.FirstOrDefault<string>()?.Split('|')[1];
                        if (siteKey != null && !foundSites.Contains(itemLocator.Path.FirstOrDefault<string>()))
                        {
                            collector.Results.Add(itemLocator);
                            Log.Info("Added additional site found by name filtering: " + siteKey);
                        }
                    }
                    // Content is searched from the root only when the search is not limited to
                    // sites.
                    driveItemList = await SearchAllContentAsync(graphClient, locator.SearchQuery);
                }
            }
            else if (lastPathSegment.StartsWith("SITE|"))
            {
                string siteId = GetSiteId(locator);
                driveItemList = await SearchSiteAsync(graphClient, siteId, locator.SearchQuery, true, false);
            }
            else if (lastPathSegment.StartsWith("DRIVE|"))
            {
                string driveId = GetDriveId(locator);
                driveItemList = await SearchDriveAsync(graphClient, driveId, locator.SearchQuery, true, false);
            }
            else
            {
                // A folder search goes through the drive and folder ids taken from the locator.
                FolderSearchScope folderScope = new FolderSearchScope();
                folderScope.FolderIds = GetDriveAndFolderIds(locator);
                driveItemList = await SearchFolderAsync(graphClient, folderScope.FolderIds.Item1, folderScope.FolderIds.Item2, locator.SearchQuery, true);
                // The scope's Matches filter then trims the Graph results to items it accepts, so
                // the result can be smaller than what the search returned.
                driveItemList = driveItemList.Where<DriveItem>(folderScope.Matches).ToList<DriveItem>();
            }
            // Drive items are appended after any site locators, so sites come first in Children.
            driveItemList.ForEach(collector.AddDriveItem);
            // The result id is built from the query text, for example "search-report" for the
            // query "report".
            return new SuccessResult(new SearchResultDetails()
            {
                Id = "search-" + locator.SearchQuery,
                DisplayName = "Search Results",
                Query = locator.SearchQuery,
                Children = collector.Results.ToList<IItemLocator>(),
                Locator = locator,
                Parent = GetParentLocator(locator),
                ModificationRestricted = new bool?(true)
            });
        }

        /// <summary>
        /// Builds folder details for a site. Its child locators are created by a factory anchored
        /// at the given site locator.
        /// </summary>
        public async Task<FolderDetails> GetSiteFolderDetails(IItemLocator siteLocator, GraphServiceClient graphClient)
        {
            SiteChildLocatorFactory childFactory = new SiteChildLocatorFactory();
            childFactory.SiteLocator = siteLocator;
            string siteId = GetSiteId(childFactory.SiteLocator);
            Log.Info("Getting FolderDetails for site " + siteId + "...");
            // The site itself is fetched only for its name, dates and creator and modifier names.
            Site site = await graphClient.Sites[siteId].GetAsync(null, new CancellationToken());
            List<IItemLocator> driveLocators = (await GetSiteDrivesAsync(graphClient, siteId)).Select<Drive, IItemLocator>(childFactory.CreateDriveLocator).ToList<IItemLocator>();
            List<IItemLocator> subSiteLocators = (await GetSubSitesAsync(graphClient, siteId)).Select<Site, IItemLocator>(childFactory.CreateSubSiteLocator).ToList<IItemLocator>();
            // Sub-sites are placed ahead of drives in the child list.
            List<IItemLocator> children = subSiteLocators.Concat<IItemLocator>(driveLocators).ToList<IItemLocator>();
            Log.Info(string.Format("Returning site folder details for {0} with {1} children ({2} sub-sites, {3} drives).", new object[4]
            {
        siteId,
        children.Count,
        subSiteLocators.Count,
        driveLocators.Count
            }));
            return new FolderDetails()
            {
                Id = "SITE|" + siteId,
                DisplayName = site.DisplayName ?? site.Name ?? "-",
                Locator = childFactory.SiteLocator,
                Created = ToDateTime(site.CreatedDateTime),
                Modified = ToDateTime(site.LastModifiedDateTime),
                Children = children,
                CreatedByName = site.CreatedBy?.User?.DisplayName,
                ModifiedByName = site.LastModifiedBy?.User?.DisplayName,
                ModificationRestricted = new bool?(true),
                SubKind = new EFolderDetailsSubKind?(EFolderDetailsSubKind.Site)
            };
        }
    }
}
