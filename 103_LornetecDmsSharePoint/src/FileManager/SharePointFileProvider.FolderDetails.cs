using System;
using System.Collections.Generic;
using System.Linq;
using ElraVan.WebHost.FileManager;
using log4net;
using Microsoft.Graph;
using System.IO;
using System.Threading.Tasks;
using ElraVan.WebHost;
using Microsoft.Graph.Drives.Item.Items.Item.Content;
using Microsoft.Graph.Models;
using Lornetec.Dms;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        private static readonly ILog Log = AppLog.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Gets (and resolves if necessary) the item details for the given locator.
        /// </summary>
        /// <param name="locator">A locator for the folder to fetch details for.</param>
        /// <returns></returns>
        public async Task<IFileManagerResult> GetFolderDetailsAsync(IItemLocator locator)
        {
            Log.Info($"Getting item details for locator: {string.Join("/", locator.Path)}");
            try
            {
                // Both flags are passed as false. The client is expected to be authenticated
                // already, so a null here is reported as 401 rather than triggering sign-in.
                GraphServiceClient? graphClient = await _graphClientProvider.GetGraphClient(false, false);

                if (graphClient == null)
                {
                    Log.Error("GraphClient is null - authentication should have been done before opening file manager");
                    return new FailureResult(401, "SharePoint authentication not available");
                }

                // if this is a search query fetch search details
                if (locator.SearchQuery != null)
                {
                    // A search query takes priority over the path, so a locator with both is
                    // treated as a search.
                    return await GetSearchItemDetails(graphClient, locator);
                }

                // get root if path is empty
                if (locator.Path.Count == 0)
                {
                    return new SuccessResult(await GetRootAsFolderDetails(graphClient, _heavyUsageModeEnabled));
                }

                // get recent sites if RECENT_SITES is selected
                if (locator.Path.Count == 1 && locator.Path[0] == "RECENT_SITES")
                {
                    Log.Info("Fetching recent sites...");
                    var recentSiteUrls = await GetRecentSitesAsync(graphClient);
                    // Recent sites are keyed by "SITE_URL|" while followed and root sites use
                    // "SITE|", so they go through a different resolution route. Note that
                    // GetRecentSitesAsync returns site IDs, not web URLs.
                    var recentLocators = recentSiteUrls.Select(url => new ItemLocator(new List<string> { $"SITE_URL|{url}" }, null)).Cast<IItemLocator>().ToList();
                    return new SuccessResult(new FolderDetails
                    {
                        Id = "RECENT_SITES",
                        DisplayName = "Recent Sites",
                        Locator = locator,
                        Children = recentLocators,
                        ModificationRestricted = true,
                        SubKind = EFolderDetailsSubKind.SiteSearch,
                        SearchMode = EFolderDetailsSearchMode.None
                    });
                }

                // get followed sites if FOLLOWED_SITES is selected
                if (locator.Path.Count == 1 && locator.Path[0] == "FOLLOWED_SITES")
                {
                    Log.Info("Fetching followed sites...");
                    var followedSites = await graphClient.Me.FollowedSites.GetAsync();
                    var sites = followedSites.Value.Select(s => new ItemLocator(new List<string> { $"SITE|{s.Id}" }, null)).Cast<IItemLocator>().ToList();
                    return new SuccessResult(new FolderDetails
                    {
                        Id = "FOLLOWED_SITES",
                        DisplayName = "Followed Sites",
                        Locator = locator,
                        Children = sites,
                        ModificationRestricted = true,
                        SubKind = EFolderDetailsSubKind.Follow,
                        SearchMode = EFolderDetailsSearchMode.None
                    });
                }

                // search for a site if a site is selected
                if (IsSiteSearch(locator))
                    return new SuccessResult(await GetSiteSearchDetailsAsync(graphClient, locator));

                // check what item has been selected
                // (this could be a drive, site or an item within a site)
                string pathPrefix = (locator.Path.LastOrDefault() ?? string.Empty).Split('|')[0];

                // get folder details from site if site is selected
                switch (pathPrefix)
                {
                    case "SITE":
                        return new SuccessResult(await GetSiteAsFolderDetails(graphClient, locator));
                    case "DRIVE":
                        return new SuccessResult(await GetDriveAsFolderDetails(graphClient, locator));
                    default:
                        // Any other prefix lands in the general catch below and comes back as a
                        // 500 failure carrying this message.
                        throw new InvalidOperationException("Invalid path prefix encountered.");
                }
            }
            catch (ServiceException serviceException)
            {
                Log.Error($"Graph API service exception: {serviceException.Message}", serviceException);
                return new FailureResult(500, $"Service unavailable. Please try again later.");
            }
            catch (Exception ex)
            {
                Log.Error($"Unexpected error getting item details: {ex.Message}", ex);
                return new FailureResult(500, ex.Message);
            }
        }

        /// <summary>
        /// Gets the enclosing folder for the given locator.
        /// </summary>
        /// <param name="locator">the locator to fetch the current folder for</param>
        /// <returns>the result of the operation, one of <see cref="SuccessResult"/>, <see cref="MultipleOptionsResult"/> or <see cref="FailureResult"/></returns>
        public async Task<IFileManagerResult> GetCurrentFolderAsync(IItemLocator locator)
        {
            // resolve any missing elements of the path and return it as the current folder locator
            try
            {
                var updatedLocator = await ResolveMissingElementsOfLocatorPath(locator);

                // Drops the last path element, so a locator for an item yields its parent. An
                // empty resolved path would make Take receive -1 and return an empty path rather
                // than fail.
                return new SuccessResult(new ItemLocator(updatedLocator.Path.Take(updatedLocator.Path.Count - 1).ToList(), null));
            }
            catch (Exception ex)
            {
                return new FailureResult(500, ex.Message);
            }
        }

        /// <summary>
        /// Gets a list of site IDs from the user's recent sites using the Insights API
        /// </summary>
        /// <param name="graphClient">The Graph client</param>
        /// <returns>List of site IDs</returns>
        private static async Task<List<string>> GetRecentSitesAsync(GraphServiceClient graphClient)
        {
            var usedInsights = await graphClient.Me.Insights.Used.GetAsync();
        
            var tempSites = new List<string>();
            foreach (var insight in usedInsights.Value)
            {
                // Only insights whose container is a site and has a display name are kept. Other
                // used items, such as files in a personal drive, are left out.
                if (insight.ResourceVisualization != null &&
                    insight.ResourceVisualization.ContainerDisplayName != null &&
                    insight.ResourceVisualization.ContainerType == "Site")
                {
                    tempSites.Add(insight.ResourceReference.WebUrl);
                }
            }

            var resultSites = new List<string>();

            // Each web URL costs one Shares call, made one after another. A URL that fails to
            // resolve is logged and skipped, so a single bad share never empties the whole list.
            foreach (var site in tempSites)
            {
                try
                {
                    // Use Shares API to get the DriveItem using the encoded web URL (share token)
                    var driveItem = await graphClient.Shares[SharePointUtils.UrlToSharingToken(site)].DriveItem.GetAsync();

                    // Extract site ID
                    var siteId = driveItem.ParentReference.SiteId;

                    // Several used documents can live in the same site, so the ID is added only
                    // once. The list keeps the order in which sites were first seen among the
                    // insights.
                    if (!string.IsNullOrEmpty(siteId) && !resultSites.Contains(siteId))
                        resultSites.Add(siteId);
                }
                catch (Exception ex)
                {
                    Log.Info($"Failed to process share for URL {site}: {ex.Message}");
                }
            }

            return resultSites;
        }


        /// <summary>
        /// Gets the root item as a <see cref="FolderDetails" />.
        /// </summary>
        /// <param name="graphClient">the graph client to use to fetch the root item</param>
        /// <returns>the result of the operation, one of <see cref="SuccessResult"/>, <see cref="MultipleOptionsResult"/> or <see cref="FailureResult"/></returns>
        private static async Task<FolderDetails> GetRootAsFolderDetails(GraphServiceClient graphClient, bool heavyUsageModeEnabled)
        {
            Log.Info("Getting root as FolderDetails...");

            // Recent and followed entries always come first in the root, ahead of drives and
            // sites, whichever mode is on.
            var rootChildren = new List<IItemLocator>()
            {
                new ItemLocator(new List<string>{ "RECENT_SITES" }, null),
                new ItemLocator(new List<string>{ "FOLLOWED_SITES" }, null)
            };

            var drives = await graphClient.Me.Drives.GetAsync();

            // Personal OneDrive
            foreach(var drive in drives!.Value)
            {
                rootChildren.Add(new ItemLocator(new List<string>{ $"DRIVE|{drive.Id}" }, null));
            }

            // Enumerating every site in the tenant is skipped in heavy-usage mode. In that mode
            // the root turns on live search ("Search for sites") so sites are found on demand.
            if (!heavyUsageModeEnabled)
            {
                // get all the site collections of the tenant
                var allSites = await GetAllSitesAsync(graphClient);

                foreach (var site in allSites)
                {
                    // The app catalog site and entries without a site collection are not listed as
                    // browsable roots.
                    if (site.Name == "appcatalog" || site.SiteCollection == null)
                        continue;

                    rootChildren.Add(new ItemLocator(new List<string> { $"SITE|{site.Id}" }, null));
                }       
            }

            return new FolderDetails
            {
                Children = rootChildren,
                Locator = new ItemLocator(new List<string>(), null),
                DisplayName = "SharePoint",
                Id = "root", // NOTIONAL
                ContentModificationRestricted = true,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.Other,
                SearchMode = heavyUsageModeEnabled ? EFolderDetailsSearchMode.Live : null,
                SearchMessage = heavyUsageModeEnabled ? "Search for sites" : null
            };
        }
    }
}
