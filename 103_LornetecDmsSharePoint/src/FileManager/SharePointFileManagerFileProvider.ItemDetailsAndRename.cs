/*
 * Builds detail objects for SharePoint and OneDrive items, filters and searches sites and files,
 * fills in locator paths, and renames items, all through Microsoft Graph. Locators are lists of
 * path segments that ParseLocator turns into a drive id and an item id. Most drive item reads go
 * through DriveItemCache, and the rename clears cache entries so later reads see the new name.
 * ItemDetails returns version, folder or file details depending on the locator and the item's
 * facets. Search and site filtering produce fresh locators, and
 * MakeMissingElementsOfLocatorPathReal rebuilds intermediate path segments marked "MISSING".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager
{
    public partial class SharePointFileManagerFileProvider : IFileManagerFileProvider
    {
        /// <summary>
        /// Chooses among three result shapes: a VersionDetails when the locator carries a version
        /// identifier, otherwise a FolderDetails or FileDetails based on which Graph facet the item
        /// has. Missing versions and unknown item types are thrown as exceptions, not returned as
        /// failure results.
        /// </summary>
        public static async Task<object> ItemDetails(IItemLocator itemLocator, GraphServiceClient graphClient)
        {
            var (driveId, itemId) = ParseLocator(itemLocator);
            Logger.Info($"Getting StandardItemDetails for drive {driveId}, item {itemId}...");

            // Handle version-specific requests
            if (itemLocator.VersionIdentifier != null)
            {
                Logger.Info(
                    $"Retrieving version details for item {itemId}, version {itemLocator.VersionIdentifier}");

                // Only the versions expansion is requested here, because version details are
                // always marked ModificationRestricted and so the item's permissions are not
                // needed.
                var parentItem = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId,
                    new[] { "versions" });

                Logger.Info(
                    $"Parent item has {parentItem.Versions?.Count ?? 0} versions");

                // The version is matched by exact Id; if the item has no versions list, version
                // stays null and the branch below throws.
                var version = parentItem.Versions?.FirstOrDefault(v =>
                    v.Id == itemLocator.VersionIdentifier);

                if (version == null)
                {
                    // The error lists every version id the item does have, or nothing when
                    // Versions is null, to show why the match failed.
                    Logger.Error(
                        $"Version {itemLocator.VersionIdentifier} not found for item {itemId}. Available versions: {string.Join(", ", parentItem.Versions?.Select(v => v.Id) ?? new string[0])}");
                    throw new Exception($"Version {itemLocator.VersionIdentifier} not found");
                }

                Logger.Info(
                    $"Returning version details for item {itemId}, version {itemLocator.VersionIdentifier}.");


                // Create the version locator
                var versionLocator = CreateVersionLocator(CreateLocatorWithoutVersion(itemLocator), version.Id);

                Logger.Info($"VersionDetails - Creating for version ID: '{version.Id}'");
                Logger.Info(
                    $"VersionDetails - Created versionLocator with VersionIdentifier: '{versionLocator.VersionIdentifier}'");

                // Created comes from the parent item and Modified from the version itself.
                // IsCurrent is true only when this version is the first entry of the fetched list.
                // Parent is the same locator with the version stripped.
                return new VersionDetails
                {
                    Bytes = version.Size ?? 0,
                    Created = ParseDateTime(parentItem.CreatedDateTime),
                    Locator = versionLocator,
                    Modified = ParseDateTime(version.LastModifiedDateTime),
                    DisplayName = parentItem.Name,
                    VersionDisplayName = version.Id,
                    Id = version.Id,
                    Parent = CreateLocatorWithoutVersion(itemLocator),
                    CreatedByName = parentItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = version.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    IsCurrent = parentItem.Versions?.FirstOrDefault()?.Id == version.Id,
                    ModificationRestricted = true,
                };
            }

            // Get drive item with caching
            var driveItem = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId,
                new[] { "versions", "permissions" });

            // Permissions are checked once and the result is shared by both the folder and the
            // file branch; any item the permission check rejects is reported as restricted.
            var shouldRestrictModification = !CanWriteToPermissions(driveItem.Permissions);

            // The folder facet is tested before the file facet, so an item that has both is
            // reported as a folder.
            if (driveItem.Folder != null)
            {
                // Return folder details
                var childItems = await GetFolderContents(graphClient, driveId, itemId);
                // The fetched children are handed to DriveItemCache.AddOrUpdateCache before their
                // locators are built.
                DriveItemCache.AddOrUpdateCache(childItems, driveId, null);
                // Each child locator is the parent's path with the child id appended, e.g. parent
                // path [d, A] and child B give [d, A, B].
                var children = childItems
                    .Select(child => (IItemLocator)new ItemLocator(itemLocator.Path.Concat(new[] { child.Id }).ToList()))
                    .ToList();
                Logger.Info(
                    $"Returning folder details for item {itemId} with {children.Count} children.");


                return new FolderDetails
                {
                    Id = driveItem.Id,
                    DisplayName = driveItem.Name,
                    Locator = itemLocator,
                    Created = ParseDateTime(driveItem.CreatedDateTime),
                    Modified = ParseDateTime(driveItem.LastModifiedDateTime),
                    Children = children,
                    CreatedByName = driveItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = driveItem.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    ModificationRestricted = shouldRestrictModification,
                };
            }

            // Each Graph version becomes a locator through AddVersionIdentifer on this item's
            // locator; a null versions list gives an empty list rather than null.
            if (driveItem.File != null)
            {
                // Return file details
                var versions = driveItem.Versions?.Select(itemLocator.AddVersionIdentifer).ToList() ??
                               new List<IItemLocator>();
                Logger.Info(
                    $"Returning file details for item {itemId}. Version count: {driveItem.Versions?.Count ?? 0}");

                // Add logging to see what version identifiers we're returning
                if (driveItem.Versions != null)
                {
                    // These two loops only log the raw version ids and the identifiers on the
                    // built locators; nothing is returned from them.
                    foreach (var version in driveItem.Versions)
                    {
                        Logger.Info($"FileDetails - Version: {version.Id}");
                    }

                    foreach (var version in versions)
                    {
                        Logger.Info(
                            $"FileDetails - Created version locator with VersionIdentifier: '{version.VersionIdentifier}'");
                    }
                }

                return new FileDetails
                {
                    Id = driveItem.Id,
                    DisplayName = driveItem.Name,
                    Locator = itemLocator,
                    Created = ParseDateTime(driveItem.CreatedDateTime),
                    Modified = ParseDateTime(driveItem.LastModifiedDateTime),
                    Bytes = driveItem.Size ?? 0,
                    Versions = versions,
                    CreatedByName = driveItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                    ModifiedByName = driveItem.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                    ModificationRestricted = shouldRestrictModification,
                };
            }

            // Reached when the item has neither a folder nor a file facet.
            Logger.Error($"Unknown item type for item {itemId}.");
            throw new Exception("Unknown item type");
        }

        /// <summary>
        /// Matches sites whose Name or DisplayName contains the query, ignoring case, and returns
        /// one single-segment locator per match in the order of the input list.
        /// </summary>
        private static async Task<List<ItemLocator>> FilterSitesByName(List<Site> sites, string searchQuery)
        {
            Logger.Info($"Filtering {sites.Count} sites by name for query: {searchQuery}");

            var matchingLocators = new List<ItemLocator>();
            // Lowering both sides makes the comparison case-insensitive. An empty query matches
            // every site because Contains("") is true, and a null query throws here.
            var lowerSearchQuery = searchQuery.ToLowerInvariant();

            foreach (var site in sites)
            {
                // A null Name or DisplayName is treated as an empty string, so it matches only an
                // empty query.
                var nameMatches = (site.Name?.ToLowerInvariant() ?? "").Contains(lowerSearchQuery);
                var displayNameMatches = (site.DisplayName?.ToLowerInvariant() ?? "").Contains(lowerSearchQuery);

                if (nameMatches || displayNameMatches)
                {
                    Logger.Info(
                        $"Found matching site: \"{site.DisplayName}\" (Name: \"{site.Name}\")");
                    // The locator holds one segment, "SITE|" followed by the site id, e.g. site id
                    // s1 gives ["SITE|s1"].
                    matchingLocators.Add(new ItemLocator(new List<string> { "SITE|" + site.Id }));
                }
            }

            Logger.Info(
                $"Found {matchingLocators.Count} sites matching query by name filter: {searchQuery}");
            return matchingLocators;
        }

        /// <summary>
        /// Runs one Graph search for drive items whose filename matches the query and whose
        /// extension is one of seven office or PDF types, and turns each usable hit into a
        /// two-segment locator.
        /// </summary>
        private static async Task<List<ItemLocator>> SearchForItems(GraphServiceClient graphClient, string searchQuery)
        {
            Logger.Info($"Searching files using Graph Search API for query: {searchQuery}");

            var searchResults = new List<ItemLocator>();
            // Ids are recorded here once a locator has been added, so the same item returned twice
            // yields one locator.
            var seenIds = new HashSet<string>();

            try
            {
                // A single request starting at result 0 with size 30, and the response is not
                // paged further, so at most 30 hits are examined.
                var searchRequest = new Microsoft.Graph.Search.Query.QueryPostRequestBody
                {
                    Requests = new List<SearchRequest>
                    {
                        new SearchRequest
                        {
                            EntityTypes = new List<EntityType?>
                                { EntityType.DriveItem }, // Restrict to SharePoint and OneDrive files
                            Query = new SearchQuery
                            {
                                QueryString =
                                    $"filename:\"{searchQuery}\" AND FileExtension:(docx OR doc OR xlsx OR xls OR pptx OR ppt OR pdf)",
                            },
                            From = 0,
                            Size = 30,
                        },
                    },
                };

                Logger.Info(
                    $"Search request: entityType=driveItem, query=filename:\"{searchQuery}\" AND FileExtension:(docx OR doc OR xlsx OR xls OR pptx OR ppt OR pdf)");

                // The query text is placed inside quotes in the filename clause of the query
                // string built above.
                var searchResponse =
                    await graphClient.Search.Query.PostAsync(searchRequest);

                // Check for potential API issues
                if (searchResponse == null)
                {
                    // A null response yields an empty list rather than an error.
                    Logger.Warn($"Search response was null for query: {searchQuery}");
                    return searchResults;
                }

                Logger.Info($"Graph Search API returned {searchResponse.Value?.Count} total responses");
                Logger.Info($"First search result: {searchResponse.Value?.FirstOrDefault()?.HitsContainers?.Count}");

                // Walks responses, then hit containers, then hits; a null collection at any level
                // is logged and skipped instead of failing the search.
                foreach (var response in searchResponse.Value ?? new List<SearchResponse>())
                {
                    if (response.HitsContainers == null)
                    {
                        Logger.Warn("No HitsContainers in search response");
                        continue;
                    }

                    Logger.Info($"Processing {response.HitsContainers.Count} hit containers");

                    foreach (var hitsContainer in response.HitsContainers)
                    {
                        if (hitsContainer.Hits == null)
                        {
                            Logger.Warn("No Hits in hits container");
                            continue;
                        }

                        Logger.Info($"Processing {hitsContainer.Hits.Count} hits");

                        foreach (var hit in hitsContainer.Hits)
                        {
                            // Only hits whose resource is a DriveItem with a non-null Id are
                            // considered.
                            if (hit.Resource is DriveItem driveItem && driveItem.Id != null)
                            {
                                Logger.Info(
                                    $"Found DriveItem: {driveItem.Name} (ID: {driveItem.Id}, ParentPath: {driveItem.ParentReference?.Path})");

                                if (seenIds.Contains(driveItem.Id))
                                {
                                    Logger.Debug($"Skipping duplicate item: {driveItem.Id}");
                                    continue;
                                }

                                // A hit needs both ParentReference.Path and
                                // ParentReference.DriveId; without either it is skipped, because
                                // the locator below needs the drive id.
                                if (driveItem.ParentReference?.Path != null)
                                {
                                    var driveId = driveItem.ParentReference.DriveId;
                                    if (driveId == null)
                                    {
                                        Logger.Warn(
                                            $"Skipping item {driveItem.Id} - ParentReference.DriveId is null");
                                        continue;
                                    }

                                    Logger.Info($"Creating locator for drive: {driveId}, item: {driveItem.Id}");
                                    // The locator skips any intermediate folders: drive d1 and
                                    // item i9 give [MyDrivePrefix + "d1", "i9"].
                                    searchResults.Add(new ItemLocator(new List<string>
                                    {
                                        $"{MyDrivePrefix}{driveId}",
                                        driveItem.Id,
                                    }));
                                    // Skipped hits never reach this line, so a later hit with the
                                    // same id is evaluated again.
                                    seenIds.Add(driveItem.Id);
                                }
                                else
                                {
                                    Logger.Warn(
                                        $"Skipping item {driveItem.Id} - ParentReference or Path is null");
                                }
                            }
                            else
                            {
                                Logger.Warn($"Resource is not a DriveItem or has null Id: {hit.Resource}");
                            }
                        }
                    }
                }

                Logger.Info($"Search returned {searchResults.Count} results");
                return searchResults;

            }
            catch (Exception ex)
            {
                Logger.Error($"Graph Search API failed: {ex.Message}. Using fallback locator.");
                // Every failure inside the search, including ones raised while processing hits, is
                // rethrown wrapped with the original as the inner exception.
                throw new Exception($"Failed to search items: {ex.Message}", ex);
            }
        }
        
        /// <summary>
        /// Rebuilds a locator whose path contains the segment "MISSING" by walking the item's
        /// parent chain in Graph; locators without it are returned unchanged.
        /// </summary>
        private async Task<IItemLocator> MakeMissingElementsOfLocatorPathReal(IItemLocator locator)
        {
            Logger.Info($"Resolving missing elements of locator path: {string.Join("/", locator.Path)}");

            try
            {
                // The client is obtained and the locator parsed before the MISSING check, so a
                // failure in either is thrown even for locators that need no change.
                var graphClient = await _graphClientProvider.GetGraphClient(false, false);
                var (driveId, itemId) = ParseLocator(locator);

                // List.Contains compares exactly, so only the upper-case segment "MISSING"
                // triggers the rebuild.
                if (!locator.Path.Contains("MISSING"))
                {
                    return locator;
                }

                // Split drive prefix from the path
                var drivePathList = locator.Path.TakeWhile(s => !s.Equals("MISSING", StringComparison.OrdinalIgnoreCase)).ToList();
                // The prefix kept above holds every segment before the first MISSING, matched
                // ignoring case; the ids collected below replace everything from that segment on.
                var missingPathParts = new List<string>();
                var trackingId = itemId;

                // Each pass loads one item through the cache with no expansions, so the cost grows
                // with the depth of the item.
                while (true)
                {
                    var item = await DriveItemCache.GetDriveItemWithCache(graphClient, driveId, trackingId, Array.Empty<string>());
                    var parentId = item.ParentReference.Id;

                    // The walk stops at an item whose parent id is null or equal to the drive id;
                    // that item itself is not added.
                    if (parentId == null || parentId == driveId)
                    {
                        break;
                    }

                    // Example: C under B, B under A, A under a parent whose id equals driveId.
                    // Passes add C, then B, then stop at A, giving [C, B].
                    missingPathParts.Add(trackingId);
                    trackingId = parentId;
                }

                // Ids were gathered from the item upward, so reversing puts them in top-down path
                // order, e.g. [B, C].
                missingPathParts.Reverse();

                var completedPath = drivePathList.Concat(missingPathParts).ToList();
                return new ItemLocator(completedPath);
            }
            catch (Exception ex)
            {
                // Any failure, including a Graph lookup error partway up the chain, surfaces as
                // one wrapped exception.
                throw new Exception($"Failed to resolve locator path: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Renames the item through a Graph PATCH and returns its fresh details; every failure is
        /// returned as a FailureResult with status 500 instead of being thrown.
        /// </summary>
        public async Task<IFileManagerResult> ItemRename(IItemLocator locator, string name)
        {
            Logger.Info($"Renaming item in {string.Join("/", locator.Path)} to: {name}");

            try
            {
                // The checks run before any Graph call, so a rejected or empty name costs no
                // network request.
                if (!CanRenameItem(locator))
                {
                    return new FailureResult(500, "Cannot rename this item.");
                }

                if (string.IsNullOrEmpty(name))
                {
                    return new FailureResult(500, "Name cannot be empty.");
                }

                var (driveId, itemId) = ParseLocator(locator);
                // When the parsed drive id and item id are equal, the rename is refused.
                if (driveId == itemId)
                {
                    return new FailureResult(500, "Cannot rename this item.");
                }

                var graphClient = await _graphClientProvider.GetGraphClient(false, false);

                // Only Name is set, so the PATCH changes nothing else on the item.
                var updateItem = new DriveItem
                {
                    Name = name,
                };

                var updatedItem = await graphClient.Drives[driveId].Items[itemId].PatchAsync(updateItem);

                // Both the parent's entry and the item's own entry are cleared, so the details
                // read below are fetched again rather than taken from entries holding the old
                // name.
                DriveItemCache.ClearCache(driveId, updatedItem.ParentReference.Id);
                DriveItemCache.ClearCache(driveId, updatedItem.Id);


                // The original locator still points at the renamed item because its segments are
                // ids, not names.
                return new SuccessResult(await GetItemDetails(graphClient, locator));
            }
            catch (Exception ex)
            {
                // Graph errors, cache errors and detail lookup errors all end up here, with only
                // the exception message passed on.
                return new FailureResult(500, ex.Message);
            }
        }
    }
}
