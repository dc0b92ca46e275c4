/*
 * Builds the top-level listing of a SharePoint file browser and creates folders in drives through
 * Microsoft Graph. The root listing puts fixed section entries and the user's own drives on the
 * first page, then pages through discovered sites fifty at a time using a numeric page token. Site
 * display info streams sites from one discovery source with the same id filtering but no paging.
 * Folder creation works out the drive and parent item from the locator's last path segment, clears
 * cached items for that parent, and posts a new folder that Graph renames if the name is already
 * taken.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint.FileManager;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Lornetec.Dms;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Culture;
using Lornetec.FileManager;
using Lornetec.Utilities.NetStandard.Extensions;
using Microsoft.Graph;
using Microsoft.Graph.Models;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private async Task<FolderDetails> GetRootFolderDetails(
        GraphServiceClient graphClient,
        IItemLocator? locator)
    {
        var path = locator?.Path != null && locator.Path.Count > 0
            ? new List<string>(locator.Path)
            : new List<string>();
        // The token counts filtered sites already shown on earlier pages, and zero marks the first
        // page. The next token is written below as "from=N".
        int pageToken = ParsePageToken(locator?.PageToken);
        bool isFirstPage = pageToken == 0;
        const int pageSize = 50;

        var children = new List<IItemLocator>();
        var childrenPreview = new List<object>();

        // Section entries and drives appear only on the first page and do not count toward the
        // fifty-site page size, so later pages hold sites alone.
        if (isFirstPage)
        {
            AddFolderEntry(RecentSitesTag, Settings.Dms_SharePoint_Section_Recent, EFolderDetailsSubKind.Recent, path, children, childrenPreview);
            AddFolderEntry(FollowedSitesTag, Settings.Dms_SharePoint_Section_Followed, EFolderDetailsSubKind.Bookmarked, path, children, childrenPreview);
            AddFolderEntry(LocalSyncRootsTag, Settings.Dms_SharePoint_Section_LocallySynced, EFolderDetailsSubKind.LocallySynced, path, children, childrenPreview);
            AddFolderEntry(SPEmbeddedContainersTag, Settings.Dms_SharePoint_Section_Embedded, EFolderDetailsSubKind.Container, path, children, childrenPreview);

            await foreach (var drive in PagedAsyncEnumerable.EnumerateAsync<DriveCollectionResponse, Drive>(
                               (dt, _) => graphClient.Me.Drives.WithUrl(dt).GetAsync(cancellationToken: default),
                               response => response.Value,
                               response => response.OdataNextLink,
                               default).ConfigureAwait(false))
            {
                // A drive with no name gets an empty display name rather than null.
                AddFolderEntry("DRIVE|" + drive.Id, drive.Name ?? "", EFolderDetailsSubKind.Drive, path, children, childrenPreview);
            }
        }

        var authContext = CreateAuthContext(locator);
        var discoveryOptions = new SiteDiscoveryOptions();
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int skipped = 0;
        int added = 0;
        bool hasMore = false;
        await foreach (var site in siteDiscovery.StreamSitesAsync(discoveryOptions, authContext, default))
        {
            // Sites without a Graph-backed id, repeats of an id already seen (case-insensitive),
            // and the app catalog site are dropped before counting, so the page token indexes only
            // the filtered sequence.
            if (!IsGraphBackedId(site.SiteId) || !seenIds.Add(site.SiteId) ||
                string.Equals(site.DisplayName, "appcatalog", StringComparison.OrdinalIgnoreCase))
                continue;
            // Example with pageToken 50: filtered sites 0 to 49 are skipped, 50 to 99 are added,
            // and the next qualifying site sets hasMore and stops the stream, giving a next token
            // of from=100.
            int currentIndex = skipped++;
            if (currentIndex < pageToken)
                continue;
            // hasMore is set only when another site exists after a full page, so a final page of
            // exactly fifty sites returns no next token.
            if (added >= pageSize)
            {
                hasMore = true;
                break;
            }
            AddFolderEntry("SITE|" + site.SiteId, site.DisplayName, EFolderDetailsSubKind.Collection, path, children, childrenPreview);
            added++;
        }

        string displayName = Settings.Dms_SharePoint_RootName;
        var locatorPath = locator?.Path;
        // When the first path segment is an account tag, the listing is titled with that account's
        // username. If no signed-in account matches the key, the default root name stays.
        if (locatorPath != null && locatorPath.Count > 0 && locatorPath[0].StartsWith(AccountTagPrefix, StringComparison.Ordinal))
        {
            string accountKey = locatorPath[0].Substring(AccountTagPrefix.Length);
            var accounts = await authCoordinator.GetAccountsAsync(default).ConfigureAwait(false);
            var account = accounts.FirstOrDefault(a => string.Equals(a.HomeAccountId, accountKey, StringComparison.Ordinal));
            if (account != null)
                displayName = account.Username;
        }

        // A null locator is replaced by one with an empty path, and the Id then falls back to
        // "root".
        var rootLocator = locator ?? new ItemLocator(new List<string>(), null, null);
        var folderDetailsResult = new FolderDetails
        {
            Children = children,
            ChildrenPreview = childrenPreview,
            Locator = rootLocator,
            DisplayName = displayName,
            Id = path is { Count: > 0 } ? path[0] : "root",
            ContentModificationRestricted = true,
            ModificationRestricted = true,
            SubKind = EFolderDetailsSubKind.Collection,
            NextPageToken = hasMore ? $"from={pageToken + pageSize}" : null
        };
        return folderDetailsResult;
    }

    /// <summary>
    /// Returns every Graph-backed site from the given discovery source, without duplicates by id.
    /// Unlike the root listing, it neither pages results nor drops the app catalog.
    /// </summary>
    public async Task<List<(string Id, string DisplayName)>> GetSiteDisplayInfoAsync(IItemLocator? locator, DiscoverySource source, CancellationToken ct)
    {
        var authContext = CreateAuthContext(locator);
        var siteOptions = new SiteDiscoveryOptions();
        var list = new List<(string Id, string DisplayName)>();
        var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        await foreach (var site in siteDiscovery.StreamSitesAsync(siteOptions, source, authContext, default))
        {
            if (!IsGraphBackedId(site.SiteId) || !seenIds.Add(site.SiteId)) continue;
            list.Add((site.SiteId, site.DisplayName));
        }
        return list;
    }

    public async Task<IFileManagerResult> CreateFolderItem(IItemLocator destinationFolder, string name)
    {
        log.Info("Creating folder in " + string.Join("/", destinationFolder.Path) + " with name: " + name);
        string accountForLocator = ResolveAccountFromLocator(destinationFolder);
        try
        {
            // The root level and site levels hold no drive item to create under, so both are
            // refused.
            if (destinationFolder.Path.Count == 0)
                return new FailureResult(500, "Cannot create a new folder at this level.");
            string lastSegment = destinationFolder.Path.Last();
            if (lastSegment.StartsWith("SITE|"))
                return new FailureResult(500, "Cannot create a new folder at this level.");

            string driveId;
            string parentItemId;
            // At drive level the parent is the drive itself. Equal drive and parent ids mark this
            // case until the drive's root item id replaces the parent id below.
            if (lastSegment.StartsWith("DRIVE|"))
            {
                driveId = GetDriveId(destinationFolder);
                parentItemId = driveId;
            }
            else
            {
                (driveId, parentItemId) = GetDriveAndItemIds(destinationFolder);
            }

            using GraphServiceClient graphClient = await sharePointService.GetGraphClient(false, false, accountForLocator);
            // The cache is cleared with the parent id as resolved from the locator. At drive level
            // this is still the drive id, because the root lookup happens afterward.
            driveItemCache.ClearCache(driveId, parentItemId);
            if (driveId == parentItemId)
            {
                var rootDrive = await graphClient.Drives[driveId].Root.GetAsync();
                parentItemId = rootDrive!.Id!;
            }

            // The "rename" conflict behavior makes Graph give the new folder a different name
            // instead of failing when the name already exists.
            var createRequestBody = new DriveItem
            {
                Name = name,
                Folder = new Folder(),
                AdditionalData = new Dictionary<string, object> { { "@microsoft.graph.conflictBehavior", "rename" } }
            };
            var createdItem = await graphClient.Drives[driveId].Items[parentItemId].Children
                .PostAsync(createRequestBody);

            // The new folder's locator is the destination path with the created item's id
            // appended.
            var pathNew = destinationFolder.Path.Concat(new[] { createdItem!.Id! }).ToList();
            var locatorNew = new ItemLocator(pathNew, null, null);
            var folderDetailsResult = new FolderDetails
            {
                Id = createdItem.Id!,
                DisplayName = createdItem.Name,
                Locator = locatorNew,
                Created = FormatTimestamp(createdItem.CreatedDateTime),
                Modified = FormatTimestamp(createdItem.LastModifiedDateTime),
                Children = new List<IItemLocator>(),
                CreatedByName = createdItem.CreatedBy?.User?.DisplayName ?? "Unknown",
                ModifiedByName = createdItem.LastModifiedBy?.User?.DisplayName ?? "Unknown"
            };
            return new SuccessResult(folderDetailsResult);
        }
        catch (AuthRequiredException ex)
        {
            // A missing or expired sign-in becomes a 401 with an auth-specific message. Any other
            // exception becomes a 500 carrying the exception's message.
            log.Error($"SharePoint auth not available: {ex.Reason} {ex.Message}", ex);
            return new FailureResult(401, GetAuthMessage(ex));
        }
        catch (Exception ex)
        {
            return new FailureResult(500, ex.Message);
        }
    }
}
