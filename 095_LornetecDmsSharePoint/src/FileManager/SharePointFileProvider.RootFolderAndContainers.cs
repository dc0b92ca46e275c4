/*
 * Builds the folder view at the root of the SharePoint file manager and works out the locator of
 * the root's parent. GetRootFolderDetailsAsync chooses between a list of per-account folders and
 * the real root contents, and it sets the shared activeAccountId field before it reads the root.
 * The SharePoint Embedded helper turns a container into folder details by using the container's
 * backing drive. It fetches one page of that drive's root children, caches them and relabels the
 * locator with a DRIVE segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Lornetec.Culture;

using Lornetec.FileManager;

using Microsoft.Graph;

using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Identity;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    public async Task<IFileManagerResult> GetRootFolderParentAsync(IItemLocator locator)
    {
        try
        {
            // Missing path elements are filled in first, then the last segment is dropped, so a
            // resolved path [A, B, C] yields a parent locator of [A, B] with both other locator
            // parts null.
            var locatorWithMissingElements = await ResolveMissingElementsOfLocatorPath(locator);
            var path = locatorWithMissingElements.Path.Take(locatorWithMissingElements.Path.Count - 1).ToList();
            return new SuccessResult(new ItemLocator(path, null, null));
        }
        catch (AuthRequiredException ex)
        {
            log.Error($"SharePoint auth not available: {ex.Reason} {ex.Message}", ex);
            // An auth failure becomes a 401 with a user-facing message, and any other exception
            // becomes a 500 carrying the raw exception text.
            return new FailureResult(401, GetAuthMessage(ex));
        }
        catch (Exception ex)
        {
            return new FailureResult(500, ex.Message);
        }
    }

    public async Task<FolderDetails> GetRootFolderDetailsAsync(
        GraphServiceClient graphClient, IReadOnlyList<AccountInfo>? knownAccounts, IItemLocator locator)
    {
        log.Info("Getting root as FolderDetails...");

        // When the caller passes no account list, the accounts are fetched from the auth
        // coordinator.
        var known = knownAccounts ?? await authCoordinator.GetAccountsAsync(default).ConfigureAwait(false);
        // With several accounts the root shows one folder per account instead of content, so no
        // account is treated as active.
        if (known.Count > 1)
        {
            activeAccountId = null;
            return BuildAccountFolders(known);
        }

        // Exactly one account becomes the active account, and with zero accounts activeAccountId
        // is null.
        activeAccountId = known.Count == 1 ? known[0].HomeAccountId : null;
        return await GetRootFolderDetails(graphClient, locator).ConfigureAwait(false);
    }

    private static async Task<FolderDetails> GetSpeContainerRootFolderDetailsAsync(
        GraphServiceClient graphClient, IItemLocator locator, string[] split)
    {
        // The second split element is the container id, and it must be present and non-empty.
        if (split.Length < 2 || string.IsNullOrEmpty(split[1]))
        {
            throw new InvalidOperationException("Malformed SPE| locator");
        }

        var containerId = split[1];

        log.Info($"Getting FolderDetails for SP Embedded container {containerId}...");

        // Fetch container metadata (display name), then its backing drive.
        var container = await graphClient.Storage.FileStorage.Containers[containerId]
            .GetAsync();

        var drive = await graphClient.Storage.FileStorage.Containers[containerId].Drive
            .GetAsync();

        if (drive?.Id is null)
        {
            throw new InvalidOperationException($"Container {containerId} has no drive");
        }

        var driveId = drive.Id;
        var driveLocator = $"DRIVE|{driveId}";

        var page = ParsePageToken(locator.PageToken);
        const int pageSize = 100;
        // Fetches up to 100 children of the drive root, starting at the offset parsed from the
        // page token.
        var (items, hasMore) = await GetFolderChildrenPageAsync(graphClient, driveId, "root", page, pageSize);

        driveItemCache.AddOrUpdateCache(items, driveId, null);

        // The DRIVE segment is appended so each child's locator resolves under the drive and not
        // under the container.
        var translatedLocator = AppendSegment(locator, driveLocator);

        var children = items.Select(ResolveLocator(translatedLocator)).ToList();
        var childrenPreview = items.Select(ToItemDetailsSelector(translatedLocator)).ToList();

        log.Info($"SPE container {containerId} → drive {driveId} with {children.Count} children (from={page}, more={hasMore})");

        // With more items left, page 200 gives the next token "from=300". ModificationRestricted
        // is always set for containers.
        return new FolderDetails
        {
            Id = driveLocator,
            DisplayName = container?.DisplayName ?? drive.Name ?? Settings.Dms_SharePoint_Section_EmbeddedContainer,
            Locator = translatedLocator,
            Created = FormatTimestamp(drive.CreatedDateTime),
            Modified = FormatTimestamp(drive.LastModifiedDateTime),
            Children = children,
            ChildrenPreview = childrenPreview,
            CreatedByName = drive.CreatedBy?.User?.DisplayName,
            ModifiedByName = drive.LastModifiedBy?.User?.DisplayName,
            ModificationRestricted = true,
            SubKind = EFolderDetailsSubKind.Container,
            NextPageToken = hasMore ? $"from={page + pageSize}" : null
        };
    }
}
