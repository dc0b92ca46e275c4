/*
 * Builds detail objects for SharePoint drive items, renames items, rebuilds locator paths that
 * contain a "MISSING" marker, and matches sites against a search string. Drive items are read
 * through DriveItemCache, which item details, rename and locator resolution share: rename clears
 * entries before re-reading details, and folder details push freshly listed children back into it.
 * Item details branch three ways: a version of a file, a folder with its child locators, or a file
 * with its version locators. Site matching either filters an already loaded site list or asks the
 * Graph search API; both keep only sites whose name or display name contains the query, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Azure.Core;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Serialization.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Returns VersionDetails, FolderDetails or FileDetails as object; callers such as
        /// RenameItem wrap it without knowing the concrete type. Throws when a requested version is
        /// absent or the item is neither folder nor file.
        /// </summary>
        private static async Task<object> GetStandardItemDetails(GraphServiceClient graphClient, IItemLocator itemLocator)
        {
            var (driveId, itemId) = GetDriveAndItemIdFromLocator(itemLocator);
            logger.Info($"Getting StandardItemDetails for drive {driveId}, item {itemId}...");

            Microsoft.Graph.Models.DriveItem driveItem;

            // Check if this is a request for specific version details
            if (itemLocator.VersionIdentifier != null)
            {
                logger.Info($"Retrieving version details for item {itemId}, version {itemLocator.VersionIdentifier}");
                // Only "versions" is requested here, not permissions, because version details are
                // always returned with ModificationRestricted set to true.
                driveItem = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId, new string[] { "versions" });
                
                logger.Info($"Parent item has {driveItem.Versions?.Count ?? 0} versions");
                // Matching is exact string equality on the version Id; if Versions is null the
                // result is null and the lookup fails below.
                var version = driveItem.Versions?.FirstOrDefault(v => v.Id == itemLocator.VersionIdentifier);
                
                if (version == null)
                {
                    logger.Error($"Version {itemLocator.VersionIdentifier} not found for item {itemId}. Available versions: {string.Join(", ", driveItem.Versions?.Select(v => v.Id) ?? new string[0])}");
                    throw new Exception($"Version {itemLocator.VersionIdentifier} not found");
                }

                logger.Info($"Returning version details for item {itemId}, version {itemLocator.VersionIdentifier}.");
                // The version locator is built on GetParentLocator(itemLocator), not on
                // itemLocator itself; the same parent value is used for Parent below.
                var versionLocator = CreateVersionLocator(GetParentLocator(itemLocator), version.Id);
                logger.Info($"VersionDetails - Creating for version ID: '{version.Id}'");
                logger.Info($"VersionDetails - Created versionLocator with VersionIdentifier: '{versionLocator.VersionIdentifier}'");
                // Created and CreatedByName come from the item, while Modified, ModifiedByName and
                // Bytes come from the version. IsCurrent is true only for the first entry in
                // Versions, so if the list starts with "3.0", version "3.0" is current and "2.0"
                // is not.
                return new VersionDetails()
                {
                    Bytes = version.Size ?? 0,
                    Created = ParseNullableDate(driveItem.CreatedDateTime),
                    Locator = versionLocator,
                    Modified = ParseNullableDate(version.LastModifiedDateTime),
                    DisplayName = driveItem.Name,
                    VersionDisplayName = version.Id,
                    Id = version.Id,
                    Parent = GetParentLocator(itemLocator),
                    CreatedByName = driveItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = version.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    IsCurrent = driveItem.Versions?.FirstOrDefault()?.Id == version.Id,
                    ModificationRestricted = true
                };
            }
            
            // Permissions are requested here because ModificationRestricted for folders and files
            // depends on HasEditPermissions.
            driveItem = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId, new string[] { "versions", "permissions" });
            var isReadOnly = !HasEditPermissions(driveItem.Permissions);
            // Folder is tested before File; an item with neither facet falls through to the
            // exception at the end.
            if (driveItem.Folder != null)
            {
                // Children are listed directly, then written into the cache so later detail or
                // rename calls on a child can be served from DriveItemCache.
                var children = await GetChildren(graphClient, driveId, itemId);

                DriveItemCache.AddOrUpdateCache(children, driveId);
                var childrenLocators = children.Select(child => CreateLocatorFromDriveItem(driveId, child)).ToList();

                logger.Info($"Returning folder details for item {itemId} with {childrenLocators.Count} children.");
                return new FolderDetails()
                {
                    Id = driveItem.Id,
                    DisplayName = driveItem.Name,
                    Locator = itemLocator,
                    Created = ParseNullableDate(driveItem.CreatedDateTime),
                    Modified = ParseNullableDate(driveItem.LastModifiedDateTime),
                    Children = childrenLocators,
                    CreatedByName = driveItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = driveItem.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    ModificationRestricted = isReadOnly
                };
            }
            else if (driveItem.File != null)
            {
                // File version locators are built on itemLocator itself, unlike the version branch
                // above; a null Versions list yields an empty list rather than null.
                var versions = driveItem.Versions?.Select(v => CreateVersionLocator(itemLocator, v.Id)).ToList() ?? new List<IItemLocator>();
                
                logger.Info($"Returning file details for item {itemId}. Version count: {driveItem.Versions?.Count ?? 0}");
                // Both loops only log; they change neither versions nor the returned details.
                if (driveItem.Versions != null)
                {
                    foreach (var version in driveItem.Versions)
                    {
                        logger.Info($"FileDetails - Version: {version.Id}");
                    }
                    foreach (var versionLocator in versions)
                    {
                        logger.Info($"FileDetails - Created version locator with VersionIdentifier: '{versionLocator.VersionIdentifier}'");
                    }
                }
                
                return new FileDetails()
                {
                    Id = driveItem.Id,
                    DisplayName = driveItem.Name,
                    Locator = itemLocator,
                    Created = ParseNullableDate(driveItem.CreatedDateTime),
                    Modified = ParseNullableDate(driveItem.LastModifiedDateTime),
                    Bytes = driveItem.Size ?? 0,
                    Versions = versions,
                    CreatedByName = driveItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = driveItem.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    ModificationRestricted = isReadOnly
                };
            }
            // Reached only when the item has neither a Folder nor a File facet.
            logger.Error($"Unknown item type for item {itemId}.");
            throw new Exception("Unknown item type");
        }

        /// <summary>
        /// Every failure, including validation failures and any thrown exception, is returned as a
        /// FailureResult with status 500 rather than thrown to the caller.
        /// </summary>
        public async Task<IFileManagerResult> RenameItem(IItemLocator locator, string name)
        {
            logger.Info($"Renaming item in {string.Join("/", locator.Path)} to: {name}");

            try
            {
                // The checks run in order: CanRename, then an empty or null name, then the drive
                // id guard, so an unrenamable item with an empty name reports "Cannot rename this
                // item.".
                if (!CanRename(locator))
                {
                    return new FailureResult((int)HttpStatusCode.InternalServerError, "Cannot rename this item.");
                }

                if (string.IsNullOrEmpty(name))
                {
                    return new FailureResult((int)HttpStatusCode.InternalServerError, "Name cannot be empty.");
                }

                var (driveId, itemId) = GetDriveAndItemIdFromLocator(locator);
                // A locator whose item id equals its drive id is refused with the same message as
                // a CanRename failure.
                if (driveId == itemId)
                {
                    return new FailureResult((int)HttpStatusCode.InternalServerError, "Cannot rename this item.");
                }

                var graphClient = await _inMemoryCacheProvider.GetGraphClient(false);

                // Only Name is set on the patch body, so the PATCH request carries just the new
                // name.
                var driveItem = new Microsoft.Graph.Models.DriveItem { Name = name };
                var renamedItem = await graphClient.Drives[driveId].Items[itemId].PatchAsync(driveItem);
                // Both the parent's entry and the item's own entry are cleared so the details read
                // below, and later folder listings, are fetched again rather than served with the
                // old name.
                DriveItemCache.ClearCache(driveId, renamedItem.ParentReference.Id);
                DriveItemCache.ClearCache(driveId, renamedItem.Id);
                // The original locator is reused; GetStandardItemDetails decomposes it to the same
                // drive and item ids as above.
                return new SuccessResult(await GetStandardItemDetails(graphClient, locator));
            }
            catch (Exception ex)
            {
                return new FailureResult((int)HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the locator unchanged unless one path element equals "MISSING"; otherwise
        /// rebuilds the tail of the path by walking parent references upward from the item.
        /// </summary>
        public async Task<IItemLocator> ResolveLocator(IItemLocator locator)
        {
            logger.Info($"Resolving missing elements of locator path: {string.Join("/", locator.Path)}");

            try
            {
                var graphClient = await _inMemoryCacheProvider.GetGraphClient(false);
                var (driveId, itemId) = GetDriveAndItemIdFromLocator(locator);

                // This test needs an element exactly equal to "MISSING", while the TakeWhile below
                // cuts at the first element that merely contains it.
                if (locator.Path.Contains("MISSING"))
                {
                    // The prefix keeps every element before the first one containing "MISSING";
                    // for ["SITE|s", "DRIVE|d", "MISSING", "x"] it is ["SITE|s", "DRIVE|d"].
                    var locatorPath = locator.Path.TakeWhile(pathElement => !pathElement.Contains("MISSING")).ToList();
                    var nameLookup = new List<string>();
                    var lookupItemId = itemId;

                    // Each pass reads the current item and stops once its parent id is null or
                    // equals driveId; that last item is not added. For item C under B, where B's
                    // parent id equals driveId, C is added, B stops the walk, and the rebuilt path
                    // ends in [C].
                    while (true)
                    {
                        var driveItem = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, lookupItemId);
                        var parentId = driveItem.ParentReference.Id;
                        if (parentId == null || parentId == driveId)
                        {
                            break;
                        }
                        // The list holds raw item ids, not names, with no prefix, and they are
                        // appended to the locator path as they stand.
                        nameLookup.Add(lookupItemId);
                        lookupItemId = parentId;
                    }

                    // Ids are collected from the item upward, so reversing puts them in top-down
                    // order after the kept prefix.
                    nameLookup.Reverse();
                    return new ItemLocator(Enumerable.Concat(locatorPath, nameLookup).ToList());
                }

                return locator;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, so the Graph failure
                // stays available to callers.
                throw new Exception($"Failed to resolve locator path: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test against Name and DisplayName, with null
        /// names treated as empty. An empty query matches every site, since any string contains "".
        /// The method awaits nothing and finishes synchronously.
        /// </summary>
        private static async Task<List<ItemLocator>> FilterSitesByName(List<Microsoft.Graph.Models.Site> sites, string searchQuery)
        {
            logger.Info($"Filtering {sites.Count} sites by name for query: {searchQuery}");
            
            var results = new List<ItemLocator>();
            var queryLower = searchQuery.ToLowerInvariant();

            foreach (var site in sites)
            {
                var siteName = site.Name?.ToLowerInvariant() ?? "";
                var siteDisplayName = site.DisplayName?.ToLowerInvariant() ?? "";

                // Check if search query matches site name or display name
                if (siteName.Contains(queryLower) || siteDisplayName.Contains(queryLower))
                {
                    logger.Info($"Found matching site: \"{site.DisplayName}\" (Name: \"{site.Name}\")");
                    // Each hit becomes a one-element locator path "SITE|" followed by the site id.
                    results.Add(new ItemLocator(new List<string> { "SITE|" + site.Id }));
                }
            }

            logger.Info($"Found {results.Count} sites matching query by name filter: {searchQuery}");
            return results;
        }

        /// <summary>
        /// Sends one Graph search request for sites and re-applies the same substring rule as
        /// FilterSitesByName to the hits. Any exception, including from a null query, yields an
        /// empty list instead of propagating.
        /// </summary>
        private static async Task<List<ItemLocator>> FilterSitesUsingMicrosoftSearch(GraphServiceClient graphClient, string searchQuery)
        {
            try
            {
                logger.Info($"Using Microsoft Graph search API for query: {searchQuery}");
                
                var searchRequest = new Microsoft.Graph.Search.Query.QueryPostRequestBody()
                {
                    Requests = new List<Microsoft.Graph.Models.SearchRequest>
                    {
                        new Microsoft.Graph.Models.SearchRequest
                        {
                            // Only the first 50 hits are requested (From 0, Size 50), so at most
                            // 50 sites can be returned.
                            EntityTypes = new List<Microsoft.Graph.Models.EntityType?>() { Microsoft.Graph.Models.EntityType.Site },
                            Query = new Microsoft.Graph.Models.SearchQuery
                            {
                                QueryString = searchQuery
                            },
                            From = 0,
                            Size = 50
                        }
                    }
                };

                var searchResponse = await graphClient.Search.Query.PostAsQueryPostResponseAsync(searchRequest);
                var results = new List<ItemLocator>();
                var seenSiteIds = new HashSet<string>();

                // Value, HitsContainers and Hits may each be null; a null level is skipped instead
                // of throwing.
                if (searchResponse?.Value != null)
                {
                    foreach (var response in searchResponse.Value)
                    {
                        if (response.HitsContainers != null)
                        {
                            foreach (var container in response.HitsContainers)
                            {
                                if (container.Hits != null)
                                {
                                    foreach (var hit in container.Hits)
                                    {
                                        var resource = hit.Resource;
                                        // Hits are logged at Debug level, so these lines appear
                                        // only when debug logging is enabled for this logger.
                                        logger.Debug($"Microsoft search hit - Resource type: {resource?.GetType().Name}, ID: {resource?.Id ?? "null"}");
                                        
                                        if (resource is Site site)
                                        {
                                            // Deduplicate by site ID to avoid duplicate results
                                            if (seenSiteIds.Contains(site.Id))
                                            {
                                                logger.Debug($"Skipping duplicate site: \"{site.DisplayName}\" (ID: {site.Id})");
                                                continue;
                                            }
                                            
                                            // Additional check: only include sites that actually match the search query
                                            var siteName = site.Name?.ToLowerInvariant() ?? "";
                                            var siteDisplayName = site.DisplayName?.ToLowerInvariant() ?? "";
                                            var queryLower = searchQuery.ToLowerInvariant();
                                            
                                            // Check if the site name or display name contains the search query
                                            if (siteName.Contains(queryLower) || siteDisplayName.Contains(queryLower))
                                            {
                                                logger.Debug($"Microsoft search found matching site: \"{site.DisplayName}\" (Name: \"{site.Name}\")");
                                                // An id is recorded as seen only after it matches,
                                                // so a non-matching hit does not block a later hit
                                                // with the same id.
                                                seenSiteIds.Add(site.Id);
                                                results.Add(new ItemLocator(new List<string> { "SITE|" + site.Id }));
                                            }
                                            else
                                            {
                                                logger.Debug($"Microsoft search returned site that doesn't match query: \"{site.DisplayName}\" (Name: \"{site.Name}\")");
                                            }
                                        }
                                        else
                                        {
                                            logger.Debug($"Microsoft search returned non-site resource type: {resource?.GetType().Name}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                logger.Info($"Microsoft search found {results.Count} sites for query: {searchQuery}");
                return results;
            }
            catch (Exception ex)
            {
                logger.Warn($"Microsoft search API failed, falling back to filter method: {ex.Message}");
                
                // Don't fall back to returning all sites - just return empty results
                // if the search API fails, it's better to show no results than wrong results
                logger.Info($"Search API failed, returning empty results for protocol search: {searchQuery}");
                // The empty list is returned whether the search call or the result walk failed, so
                // callers see a failure the same way as a search with no matches.
                return new List<ItemLocator>();
            }
        }
    }
}
