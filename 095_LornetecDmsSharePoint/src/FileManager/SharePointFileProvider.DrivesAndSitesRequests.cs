/*
 * Fetches one page of a SharePoint site's drives or child sites through Microsoft Graph, each call
 * wrapped in RetryHelper.ExecuteWithRetryAsync, and builds delegates that map DriveItem results to
 * locators or detail objects. Callers pass a null nextLink for the first page and a continuation
 * URL for later pages.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager
{
    using FileManager = global::Lornetec.FileManager;

    public partial class SharePointFileProvider : FileManager.IFileManagerFileProvider
    {

        private static async Task<DriveCollectionResponse> GetDrivesAsync(GraphServiceClient graphServiceClient, string siteId, string nextLink, CancellationToken c)
        {
            return await RetryHelper.ExecuteWithRetryAsync(async () =>
            {
                // A null nextLink requests the first page by site id; otherwise WithUrl sends the
                // request to the given URL, so siteId only shapes the builder.
                if (nextLink == null)
                {
                    return await graphServiceClient.Sites[siteId].Drives.GetAsync(cancellationToken: c).ConfigureAwait(false);
                }

                return await graphServiceClient.Sites[siteId].Drives.WithUrl(nextLink).GetAsync(cancellationToken: c).ConfigureAwait(false);
            }, 3, 1000).ConfigureAwait(false);
        }
        /// <summary>
        /// Same branching as GetDrivesAsync: a null nextLink fetches the first page, otherwise the
        /// given URL is requested.
        /// </summary>
        private static async Task<DriveCollectionResponse> GetDrivesNextLinkAsync(GraphServiceClient graphServiceClient, string siteId, string nextLink, CancellationToken c)
        {
            return await RetryHelper.ExecuteWithRetryAsync(async () =>
            {
                if (nextLink == null)
                {
                    return await graphServiceClient.Sites[siteId].Drives.GetAsync(cancellationToken: c).ConfigureAwait(false);
                }
                return await graphServiceClient.Sites[siteId].Drives.WithUrl(nextLink).GetAsync(cancellationToken: c).ConfigureAwait(false);
            }, 3, 1000).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists the child sites of siteId, with the same first-page and nextLink branching as the
        /// drive requests.
        /// </summary>
        private static async Task<SiteCollectionResponse> GetSitesAsync(GraphServiceClient graphServiceClient, string siteId, string nextLink, CancellationToken c)
        {
            return await RetryHelper.ExecuteWithRetryAsync(async () => {
                if (nextLink == null)
                {
                    return await graphServiceClient.Sites[siteId].Sites.GetAsync(cancellationToken: c).ConfigureAwait(false);
                }
                return await graphServiceClient.Sites[siteId].Sites.WithUrl(nextLink).GetAsync(cancellationToken: c).ConfigureAwait(false);
            }, 3, 1000).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a closure over locator, so each DriveItem maps to that locator extended by the
        /// item's Id through AppendSegment.
        /// </summary>
        private static Func<DriveItem, FileManager.IItemLocator> ResolveLocator(FileManager.IItemLocator locator)
        {
            return item => AppendSegment(locator, item.Id);
        }

        /// <summary>
        /// The captured locator is passed to ToItemDetails for every item the selector is applied
        /// to.
        /// </summary>
        private static Func<DriveItem, object> ToItemDetailsSelector(FileManager.IItemLocator locator)
        {
            return i => ToItemDetails(i, locator);
        }

    }

}
