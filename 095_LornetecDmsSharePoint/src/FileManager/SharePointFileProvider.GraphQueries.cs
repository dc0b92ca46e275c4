/*
 * Wraps the Microsoft Graph calls the file provider uses to list an item's children, an item's
 * versions and the signed-in user's drives, and to run searches within a site. The listing helpers
 * share one paging rule: a null nextLink fetches the first page, and any other value sends the
 * request to that link for the following page, so a caller pages by passing back each response's
 * next link. Child listing and search posts go through RetryHelper, while version and drive
 * listing do not. Site search fans out over the site's drives and flattens what each drive search
 * returns.
 */
using Lornetec.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;
using DriveItem = Microsoft.Graph.Models.DriveItem;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private static async Task<DriveItemCollectionResponse?> GetChildrenAsync(
        GraphServiceClient graphServiceClient,
        string driveId,
        string driveItemId,
        string nextLink,
        CancellationToken c)
    {
        return await RetryHelper.ExecuteWithRetryAsync(async () =>
        {
            // With a next link, the drive and item path only supplies the request builder, because
            // WithUrl sends the call to the full next-page URL.
            if (nextLink is null)
            {
                return await graphServiceClient.Drives[driveId]
                    .Items[driveItemId]
                    .Children
                    .GetAsync(cancellationToken: c)
                    .ConfigureAwait(false);
            }

            return await graphServiceClient.Drives[driveId]
                .Items[driveItemId]
                .Children
                .WithUrl(nextLink)
                .GetAsync(cancellationToken: c)
                .ConfigureAwait(false);
        }, 3, 1000).ConfigureAwait(false);
    }

    /// <summary>
    /// This is the same paging as GetChildrenAsync but without retry; it returns the Graph task
    /// unawaited, so failures surface where the caller awaits it.
    /// </summary>
    private static Task<DriveItemVersionCollectionResponse?> GetVersionsAsync(
        GraphServiceClient graphServiceClient,
        string driveId,
        string driveItemId,
        string nextLink,
        CancellationToken c)
    {
        if (nextLink is null)
        {
            return graphServiceClient.Drives[driveId]
                .Items[driveItemId]
                .Versions
                .GetAsync(cancellationToken: c);
        }

        return graphServiceClient.Drives[driveId]
            .Items[driveItemId]
            .Versions
            .WithUrl(nextLink)
            .GetAsync(cancellationToken: c);
    }

    /// <summary>
    /// Lists drives through Graph's me endpoint, one page per call.
    /// </summary>
    private static Task<DriveCollectionResponse?> GetMyDrives(
        GraphServiceClient graphServiceClient,
        string nextLink,
        CancellationToken c)
    {
        if (nextLink is null)
        {
            return graphServiceClient.Me
                .Drives
                .GetAsync(cancellationToken: c);
        }

        return graphServiceClient.Me
            .Drives
            .WithUrl(nextLink)
            .GetAsync(cancellationToken: c);
    }

    /// <summary>
    /// Posts a prepared search body through RetryHelper without the explicit arguments that child
    /// listing passes.
    /// </summary>
    private async Task<QueryPostResponse?> QueryForFolders(GraphServiceClient graphServiceClient,
        QueryPostRequestBody requestBody)
    {
        return await RetryHelper.ExecuteWithRetryAsync(async () =>
            await graphServiceClient
                .Search
                .Query
                .PostAsQueryPostResponseAsync(requestBody)).ConfigureAwait(false);
    }


    private async Task<List<DriveItem>> QueryForFolders(GraphServiceClient graphServiceClient,
        string siteId,
        string query,
        bool includeFolders,
        bool includeFiles)
    {
        log.Info($"Searching within site {siteId} for query: {query}");
        var drives = await GetAllDrivesAsync(graphServiceClient, siteId).ConfigureAwait(false);

        var driveItemsForDrives = new List<DriveItem>();
        // At most eight drive searches hold the semaphore at once; for a site with 20 drives,
        // twelve wait until earlier searches release it.
        var concurrencyLimit = 8;
        using var semaphore = new SemaphoreSlim(concurrencyLimit);
        var tasks = drives.Select(async drive =>
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await SearchDriveAsync(
                    drive.Id!,
                    query,
                    graphServiceClient,
                    includeFolders,
                    includeFiles).ConfigureAwait(false);
            }
            finally
            {
                // Releasing in finally means a failed search still frees its slot, so the drives
                // still waiting are not blocked.
                semaphore.Release();
            }
        });
        // WhenAll keeps drive order, so the results are grouped per drive in the order
        // GetAllDrivesAsync returned the drives. Any failed search makes this await throw, and a
        // site with no drives yields an empty list.
        var results = await Task.WhenAll(tasks).ConfigureAwait(false);
        driveItemsForDrives.AddRange(results.SelectMany(d => d));

        return driveItemsForDrives;
    }
}
