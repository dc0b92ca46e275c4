/*
 * Turns file-manager locators into folder listings for a SharePoint browser that runs on Microsoft
 * Graph. GetStructureAsync gets a Graph client and then routes the locator to one of several
 * handlers: a search query, the empty root path, the virtual RECENT_SITES and FOLLOWED_SITES
 * folders, a discovered site, or the last "PREFIX|id" segment, which sends SITE to ExploreSite and
 * DRIVE to ExploreDrive. The root lists both virtual folders and the user's drives. When heavy
 * usage mode is off, it also lists sites from groups and teams. Recent sites come from Graph usage
 * insights: each web URL is turned into a sharing token, and the parent site id is read from the
 * result. GetParentDetails resolves a locator's path and drops its last segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.SharePoint.PlaceholderTags;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Me.FollowedSites;
using Microsoft.Graph.Invites;
using Microsoft.Kiota.Abstractions;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// A Graph ServiceException becomes a 500 with a generic message. Any other exception
        /// becomes a 500 carrying that exception's message, and this includes the unknown-prefix
        /// error thrown below.
        /// </summary>
        public async Task<IFileManagerResult> GetStructureAsync(IItemLocator locator)
        {
            Log.Info($"Getting item details for locator: {string.Join("/", locator.Path)}");
            try
            {
                var graphClient = await _graphClientProvider.GetGraphClient(false, false);

                // A null client means sign-in did not happen earlier, so this returns 401 instead
                // of starting authentication itself.
                if (graphClient == null)
                {
                    Log.Error("GraphClient is null - authentication should have been done before opening file manager");
                    return new FailureResult(401, "SharePoint authentication not available");
                }

                // The search check runs before any path check, so a locator with a query is
                // treated as a search whatever its path holds.
                if (locator.SearchQuery != null)
                {
                    return await GetSearchItemDetails(graphClient, locator);
                }

                if (locator.Path.Count == 0)
                {
                    return new SuccessResult(await GetRootAsFolderDetails(graphClient, _heavyUsageModeEnabled));
                }
                else if (locator.Path.Count == 1 && locator.Path[0] == "RECENT_SITES")
                {
                    Log.Info("Fetching recent sites...");

                    var recentSites = await GetRecentSitesAsync(graphClient);

                    // Each child is a single-segment "SITE|<id>" locator, so opening one reaches
                    // the SITE case of the prefix switch.
                    var items = recentSites.Select(siteId => new ItemLocator(new List<string> { "SITE|" + siteId })).ToList();

                    return new SuccessResult(new FolderDetails
                    {
                        Id = "RECENT_SITES",
                        DisplayName = "Recent Sites",
                        Locator = locator,
                        Children = items.Cast<IItemLocator>().ToList(),
                        ModificationRestricted = true,
                        SubKind = EFolderDetailsSubKind.FtrsIndividualRootSharepointRecent,
                        SearchMode = EFolderDetailsSearchMode.None
                    });
                }
                else if (locator.Path.Count == 1 && locator.Path[0] == "FOLLOWED_SITES")
                {
                    Log.Info("Fetching followed sites...");

                    var followedSites = await graphClient.Me.FollowedSites.GetAsync();

                    // DexTagUtils.SiteToLocator turns each followed site into a locator, and the
                    // results become the folder's children.
                    var items = followedSites.Value.Select(DexTagUtils.SiteToLocator).ToList();

                    return new SuccessResult(new FolderDetails
                    {
                        Id = "FOLLOWED_SITES",
                        DisplayName = "Followed Sites",
                        Locator = locator,
                        Children = items.Cast<IItemLocator>().ToList(),
                        ModificationRestricted = true,
                        SubKind = EFolderDetailsSubKind.FtrsIndividualRootSharepointFollowed,
                        SearchMode = EFolderDetailsSearchMode.None
                    });
                }
                else if (IsDiscoveredSiteLocatorPath(locator))
                {
                    // Discovered-site paths are matched before prefix parsing, so they never reach
                    // the switch.
                    var folder = await ProcessDiscoveredSite(graphClient, locator);

                    return new SuccessResult(folder);
                }

                // Takes the last segment that IsPrefixedPathSegment accepts and keeps the text
                // before its first '|'. For example, a last prefixed segment "DRIVE|d1" gives
                // "DRIVE". If no segment qualifies, the prefix is empty and the default case
                // throws.
                var currentPrefix = locator.Path.LastOrDefault(IsPrefixedPathSegment)?.Split('|')[0] ?? string.Empty;

                switch (currentPrefix)
                {
                    case "SITE":
                        return new SuccessResult(await ExploreSite(graphClient, locator));
                    case "DRIVE":
                        return new SuccessResult(await ExploreDrive(graphClient, locator));
                    default:
                        throw new InvalidOperationException("Invalid path prefix encountered.");
                }
            }
            catch (ServiceException ex)
            {
                Log.Error($"Graph API service exception: {ex.Message}", ex);
                return new FailureResult(500, "Service unavailable. Please try again later.");
            }
            catch (Exception ex)
            {
                Log.Error($"Unexpected error getting item details: {ex.Message}", ex);

                return new FailureResult(500, ex.Message);
            }
        }

        /// <summary>
        /// Works in two passes. The first collects site-container URLs from usage insights, and the
        /// second resolves each URL to a distinct site id.
        /// </summary>
        internal static async Task<List<string>> GetRecentSitesAsync(GraphServiceClient graphClient)
        {
            var insights = await graphClient.Me.Insights.Used.GetAsync();

            var recentSites = new List<string>();
            foreach (var insight in insights.Value)
            {
                // An insight counts only if its visualization exists, names a container and has
                // ContainerType "Site". Its resource web URL is then kept.
                if (insight.ResourceVisualization != null
                    && insight.ResourceVisualization.ContainerDisplayName != null
                    && insight.ResourceVisualization.ContainerType == "Site")
                {
                    recentSites.Add(insight.ResourceReference.WebUrl);
                }
            }


            var siteIds = new List<string>();
            foreach (var recentSite in recentSites)
            {
                // Encoding the URL as a sharing token lets the Shares endpoint resolve it to a
                // drive item, whose parent reference holds the site id.
                var sharingToken = SharePointUtils.UrlToSharingToken(recentSite);

                try
                {
                    var driveItem = await graphClient.Shares[sharingToken].DriveItem.GetAsync();

                    var siteId = driveItem.ParentReference.SiteId;
                    // Several recent documents in one site give a single entry. The list keeps the
                    // order in which ids were first seen.
                    if (!string.IsNullOrEmpty(siteId) && !siteIds.Contains(siteId))
                    {
                        siteIds.Add(siteId);
                    }
                }
                catch (Exception ex)
                {
                    // A URL that fails to resolve is logged and skipped, so one bad share does not
                    // fail the whole list.
                    Log.Info($"Failed to process share for URL {recentSite}: {ex.Message}");
                    continue;
                }
            }

            return siteIds;
        }

        private static async Task<FolderDetails> GetRootAsFolderDetails(GraphServiceClient graphClient, bool heavyUsageModeEnabled)
        {
            Log.Info("Getting root as FolderDetails...");
            var items = new List<IItemLocator>();

            items.Add(new ItemLocator(new List<string> { "RECENT_SITES" }));
            items.Add(new ItemLocator(new List<string> { "FOLLOWED_SITES" }));

            // Adds one "DRIVE|<id>" locator for each drive that Me.Drives returns, after the two
            // virtual folders.
            var drives = await graphClient.Me.Drives.GetAsync();
            foreach (var drive in drives.Value)
            {
                items.Add(new ItemLocator(new List<string> { "DRIVE|" + drive.Id }));
            }

            // Only add sites if heavy usage mode is disabled
            if (!heavyUsageModeEnabled)
            {
                var mysites = await GetSitesFromGroupsAndMyTeams(graphClient);
                foreach (var mysite in mysites)
                {
                    // The site named "appcatalog" and any site without a SiteCollection are left
                    // out of the root.
                    if (mysite.Name == "appcatalog")
                    {
                        continue;
                    }
                    if (mysite.SiteCollection == null)
                    {
                        continue;
                    }

                    items.Add(new ItemLocator(new List<string> { "SITE|" + mysite.Id }));
                }
            }

            // The root blocks both content and item modification. In heavy usage mode the sites
            // are not listed, so SiteMode search and its prompt are offered instead; otherwise
            // both search fields are null.
            return new FolderDetails
            {
                Children = items,
                Locator = new ItemLocator(new List<string>()),
                DisplayName = "SharePoint",
                Id = "root",
                ContentModificationRestricted = true,
                ModificationRestricted = true,
                SubKind = EFolderDetailsSubKind.TYPE_SHAREPOINT_ROOT,
                SearchMode = heavyUsageModeEnabled ? (EFolderDetailsSearchMode?)EFolderDetailsSearchMode.SiteMode : null,
                SearchMessage = heavyUsageModeEnabled
                        ? "Search for sites"
                        : null
            };
        }

        public async Task<IFileManagerResult> GetParentDetails(IItemLocator locator)
        {
            try
            {
                // Resolving first means the parent is cut from the completed path, not from the
                // possibly partial path that was passed in.
                var resolvedLocator = await ResolveMissingElementsOfLocatorPath(locator);

                // Drops the last segment. For example, ["SITE|s1","DRIVE|d1","folder"] gives
                // ["SITE|s1","DRIVE|d1"]. An empty path makes the count -1, and Take then yields
                // an empty list.
                return new SuccessResult(new ItemLocator(resolvedLocator.Path.Take(resolvedLocator.Path.Count - 1).ToList()));
            }
            catch (Exception ex)
            {
                return new FailureResult(500, ex.Message);
            }
        }
    }
}
