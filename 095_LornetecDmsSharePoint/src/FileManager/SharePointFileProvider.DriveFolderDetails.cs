/*
 * Builds the folder view of a SharePoint drive's root from the drive's metadata and one page of
 * root children read through Microsoft Graph. GetDriveFolderDetails reads the start offset from
 * the locator's page token and asks GetFolderChildrenPageAsync for up to 100 children from that
 * point. It then caches those items and maps them to child locators and previews. The helper walks
 * Graph's paged results from the first child every time, discarding the offset items, and reports
 * whether anything lies beyond the page.
 */
using Lornetec.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private static async Task<FolderDetails> GetDriveFolderDetails(IItemLocator driveLocator,
        GraphServiceClient graphClient)
    {
        var driveId = GetDriveId(driveLocator);
        var folderId = "DRIVE|" + driveId;
        var from = ParsePageToken(driveLocator.PageToken);
        log.Info($"Getting FolderDetails for drive {driveId} (from={from})...");

        var drive = await graphClient.Drives[driveId].GetAsync(
            requestConfiguration: null,
            cancellationToken: default
        );

        // The page size of 100 here must match the step added to the next page token below; for
        // example, from=100 returns root children 100 to 199.
        var (items, more) = await GetFolderChildrenPageAsync(graphClient, driveId, "root", from, 100);

        driveItemCache.AddOrUpdateCache(items, driveId, null);

        var children = items.Select(ResolveLocator(driveLocator))
            .ToList<IItemLocator>();
        var childrenPreview = items.Select(ToItemDetailsSelector(driveLocator)).ToList();

        log.Info($"Returning drive folder details for {driveId} with {children.Count} children (from={from}, more={more}).");
        // The next token moves the offset forward by 100, so from=0 with more items gives
        // "from=100"; it is null when no item follows this page.
        return new FolderDetails
        {
            Id = folderId,
            DisplayName = drive.Name,
            Locator = driveLocator,
            Created = FormatTimestamp(drive.CreatedDateTime),
            Modified = FormatTimestamp(drive.LastModifiedDateTime),
            Children = children,
            ChildrenPreview = childrenPreview,
            CreatedByName = drive.CreatedBy?.User?.DisplayName,
            ModifiedByName = drive.LastModifiedBy?.User?.DisplayName,
            ModificationRestricted = true,
            SubKind = EFolderDetailsSubKind.Drive,
            NextPageToken = more ? $"{"from="}{from + 100}" : null
        };
    }

    private static async Task<(List<DriveItem> Items, bool HasMore)> GetFolderChildrenPageAsync(
        GraphServiceClient graphClient, string driveId, string itemId, int offset, int pageSize)
    {
        var children = new List<DriveItem>();
        var index = 0;
        var hasMore = false;
        var items = Graph.PagedAsyncEnumerable.EnumerateAsync(
            async (nextLink, ct) => nextLink == null
                ? await graphClient.Drives[driveId].Items[itemId].Children.GetAsync(
                    cancellationToken: ct
                )
                : await graphClient.Drives[driveId].Items[itemId].Children.WithUrl(nextLink).GetAsync(
                    cancellationToken: ct
                ),
            response => response.Value,
            response => response.OdataNextLink,
            default
        );

        // Enumeration restarts at the first child on each call, so deeper pages fetch and skip
        // more items.
        await foreach (var item in items.ConfigureAwait(false))
        {
            // skip until after the offset
            if (index < offset)
            {
                index++;
                continue;
            }

            // we've got all items for this page
            if (children.Count >= pageSize)
            {
                // HasMore becomes true only once an item beyond the full page is actually read, so
                // exactly pageSize remaining items report false.
                hasMore = true;
                break;
            }

            children.Add(item);
        }

        log.Info($"Retrieved {children.Count} children for item {itemId} (from={offset}, more={hasMore}).");
        return (children, hasMore);
    }
}
