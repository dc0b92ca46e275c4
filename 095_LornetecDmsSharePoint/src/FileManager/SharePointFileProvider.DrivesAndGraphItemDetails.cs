/*
 * Lists a site's drives and builds detail objects for drive items through Microsoft Graph, as part
 * of the SharePoint file provider class. GetDrives follows each next-page link from Graph and cuts
 * an offset and pageSize window out of the resulting stream on the client side. GetItemDetails
 * resolves the drive and item ids from a locator and then branches. A locator with a version
 * identifier yields VersionDetails, built from the parent item and its full version list.
 * Otherwise the item is read through the shared driveItemCache and returned as FolderDetails, with
 * one page of children that are also written back to the cache, or as FileDetails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    /// <summary>
    /// Gets drive details from SharePoint using Microsoft Graph API.
    /// </summary>
    private static async Task<(List<Drive> Drives, bool More)> GetDrives(
        GraphServiceClient graphClient,
        string siteId, int offset, int pageSize)
    {
        var drivesInSite = new List<Drive>();
        var skipped = 0;
        var done = false;

        // The first request has no token and targets the site's drives directly; later requests
        // reuse the previous page's OdataNextLink as the full URL.
        var pages = PagedAsyncEnumerable.EnumerateAsync<DriveCollectionResponse, Drive>(
            (token, cancellationToken) => (token == null ? graphClient.Sites[siteId].Drives : graphClient.Sites[siteId].Drives.WithUrl(token)).GetAsync(cfg =>
            {
                cfg.QueryParameters.Select = ["id", "name", "webUrl", "description", "driveType", "createdDateTime", "lastModifiedDateTime", "createdBy", "lastModifiedBy", "owner", "parentReference", "quota"];
            }, cancellationToken),
            page => page.Value,
            page => page.OdataNextLink);

        
        await foreach (var drive in pages.ConfigureAwait(false))
        {
            // Skipped drives are counted across page boundaries, so with offset 20 the first 20
            // drives of the whole stream are dropped, however Graph splits them into pages.
            if (skipped < offset)
            {
                skipped++;
                continue;
            }

            // The limit is checked before adding, so the result says there is more only when drive
            // pageSize+1 actually exists. With offset 20 and pageSize 10, drives 21 to 30 are
            // returned, and More is true only if a 31st drive is reached. If the stream ends at
            // exactly 30, More stays false.
            if (drivesInSite.Count >= pageSize)
            {
                done = true;
                break;
            }

            drivesInSite.Add(drive);
        }

        log.Info($"Retrieved {drivesInSite.Count} drives for site {siteId} (from={offset}, more={done}).");
        return (drivesInSite, done);
    }

    /// <summary>
    /// Gets item details from a SharePoint drive by item ID.
    /// </summary>
    private static async Task<object> GetItemDetails(GraphServiceClient graphClient, IItemLocator itemLocator)
    {
        var (driveId, itemId) = GetDriveAndItemIds(itemLocator);
        log.Info($"Getting StandardItemDetails for drive {driveId}, item {itemId}...");

        if (itemLocator.VersionIdentifier != null)
        {
            // Versioned item.
            log.Info($"Retrieving version details for item {itemId}, version {itemLocator.VersionIdentifier}");
            // The parent item supplies the name, creator and creation time that version entries do
            // not carry.
            var parent = await driveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId, Array.Empty<string>());

            var allVersions = new List<DriveItemVersion>();
            // Every version page is fetched with CancellationToken.None, so this loop cannot be
            // cancelled and reads the whole version history.
            var versionsAsync = PagedAsyncEnumerable.EnumerateAsync<DriveItemVersionCollectionResponse, DriveItemVersion>(
                (token, cancellationToken) => (token == null ? graphClient.Drives[driveId].Items[itemId].Versions : graphClient.Drives[driveId].Items[itemId].Versions.WithUrl(token)).GetAsync(cfg =>
                {
                    cfg.QueryParameters.Select = ["name", "size", "id", "createdDateTime", "lastModifiedDateTime", "lastModifiedBy"];
                    cfg.QueryParameters.Orderby = ["lastModifiedDateTime"];
                }, CancellationToken.None),
                page => page.Value,
                page => page.OdataNextLink,
                CancellationToken.None);

            await foreach (var pagedVersion in versionsAsync.ConfigureAwait(false))
            {
                allVersions.Add(pagedVersion);
            }

            log.Info($"Parent item has {allVersions.Count} versions (paginated)");

            // Ids are matched exactly; if no version matches, the available ids are logged and the
            // call throws.
            var version = allVersions.FirstOrDefault(v => v.Id == itemLocator.VersionIdentifier);
            if (version == null)
            {
                log.Error(
                    $"Version {itemLocator.VersionIdentifier} not found for item {itemId}. Available versions: {string.Join(", ", allVersions.Select(v => v.Id))}");
                throw new SharePointServiceException(
                    $"Version {itemLocator.VersionIdentifier} not found for item {itemId}.");
            }

            log.Info($"Returning version details for item {itemId}, version {itemLocator.VersionIdentifier}.");
            // Clearing the version and then setting the found id makes the returned locator carry
            // exactly the matched version's id.
            var versionLocator = WithVersion(ClearVersion(itemLocator), version.Id);
            log.Info($"VersionDetails - Creating for version ID: '{version.Id}'");
            log.Info($"VersionDetails - Created versionLocator with VersionIdentifier: '{versionLocator.VersionIdentifier}'");

            // The current version is the highest id under VersionComparer, not the most recently
            // modified one. An empty list gives null, so IsCurrent is false.
            var currentVersion = allVersions
                .Select(v => v.Id)
                .OrderByDescending(v => v, SharePointFileVersionsProvider.VersionComparer)
                .FirstOrDefault();

            // Created comes from the parent item and Modified from the version. Versions are
            // always marked as modification-restricted.
            return new VersionDetails()
            {
                Bytes = version.Size ?? 0,
                Created = FormatTimestamp(parent.CreatedDateTime),
                Locator = versionLocator,
                Modified = FormatTimestamp(version.LastModifiedDateTime),
                DisplayName = parent.Name,
                VersionDisplayName = version.Id,
                Id = version.Id,
                Parent = ClearVersion(itemLocator),
                CreatedByName = parent.CreatedBy?.User?.DisplayName ?? "Unknown",
                ModifiedByName = version.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                IsCurrent = currentVersion != null && currentVersion == version.Id,
                ModificationRestricted = true,
            };
        }

        // Standard item.
        var item = await driveItemCache.GetDriveItemWithCache(graphClient, driveId, itemId, ["versions", "permissions"]);
        // A file or folder counts as restricted unless HasSharingLink finds a sharing link among
        // its permissions.
        var modificationRestricted = !HasSharingLink(item.Permissions);
        // The Folder facet is checked before File, so an item that has both is treated as a
        // folder.
        if (item.Folder != null)
        {
            // Folder
            var offsetBetter = ParsePageToken(itemLocator.PageToken);
            // The page size is fixed at 100, and the offset comes from the locator's page token.
            // At offset 200 with more children left, NextPageToken becomes "from=300".
            var (gChildren, more) = await GetFolderChildrenPageAsync(graphClient, driveId, itemId, offsetBetter, 100);

            // Caching the children lets later detail requests for them be served from
            // driveItemCache.
            driveItemCache.AddOrUpdateCache(gChildren, driveId, null);
            // Locators and preview details are both built from the same page of children, so the
            // two lists line up entry for entry.
            var children = gChildren.Select(ResolveLocator(itemLocator)).ToList();
            var childrenPreview = gChildren.Select(ToItemDetailsSelector(itemLocator)).ToList();
            log.Info($"Returning folder details for item {itemId} with {children.Count} children (from={offsetBetter}, more={more}).");
            return new FolderDetails
            {
                Id = item.Id,
                DisplayName = item.Name,
                Locator = itemLocator,
                Created = FormatTimestamp(item.CreatedDateTime),
                Modified = FormatTimestamp(item.LastModifiedDateTime),
                Children = children,
                ChildrenPreview = childrenPreview,
                CreatedByName = item.CreatedBy?.User?.DisplayName ?? "Unknown",
                ModifiedByName = item.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                ModificationRestricted = modificationRestricted,
                NextPageToken = more ? $"from={offsetBetter + 100}" : null,
            };
        }

        if (item.File != null)
        {
            // File.
            var versions = item.Versions?.Select(v => WithVersion(itemLocator, v.Id)).ToList() ?? [];
            log.Info($"Returning file details for item {itemId}. Version count: {item.Versions?.Count ?? 0}");

            // This block only writes log lines and does not change the result.
            if (item.Versions != null)
            {
                foreach (var version in item.Versions)
                {
                    log.Info($"FileDetails - Version: {version.Id}");
                }

                foreach (var versionLocator in versions)
                {
                    log.Info($"FileDetails - Created version locator with VersionIdentifier: '{versionLocator.VersionIdentifier}'");
                }
            }

            return new FileDetails
            {
                Id = item.Id,
                DisplayName = item.Name,
                Locator = itemLocator,
                Created = FormatTimestamp(item.CreatedDateTime),
                Modified = FormatTimestamp(item.LastModifiedDateTime),
                Bytes = item.Size ?? 0,
                Versions = versions,
                CreatedByName = item.CreatedBy?.User?.DisplayName ?? "Unknown",
                ModifiedByName = item.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                ModificationRestricted = modificationRestricted,
            };
        }

        // Reached when the item has neither a Folder nor a File facet.
        log.Error($"Unknown item type for item {itemId}.");
        throw new SharePointServiceException($"Unknown item type for item {itemId}.");
    }
}
