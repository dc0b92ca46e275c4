/*
 * Lists SharePoint Embedded file storage containers of one configured container type through
 * Microsoft Graph and streams each one as a discovered site. The container type id is read lazily
 * from app settings, and the source counts as applicable only when the options ask for SharePoint
 * Embedded and that id is set. Streaming creates a Graph client per call, pages through the
 * filtered container list and disposes the client when enumeration ends or stops early.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Auth;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Identity;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.Discovery
{
    public sealed class SharePointEmbeddedContainersSource : ISiteDiscoverySource
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IGraphClientFactory clientFactory;
        /// <summary>
        /// Resolved at most once per instance on first access; holds null when the setting is
        /// absent or reading configuration fails, which turns the source off.
        /// </summary>
        private readonly Lazy<string> containerTypeId;

        /// <summary>
        /// Supplies the app-settings reader; the private constructor accepts any lazily computed
        /// id.
        /// </summary>
        public SharePointEmbeddedContainersSource(IGraphClientFactory clientFactory)
            : this(clientFactory, new Lazy<string>(ReadContainerTypeIdFromConfig))
        {
        }

        private SharePointEmbeddedContainersSource(IGraphClientFactory clientFactory, Lazy<string> containerTypeId)
        {
            this.clientFactory = clientFactory;
            this.containerTypeId = containerTypeId;
        }

        public DiscoverySource Source => DiscoverySource.SharePointEmbeddedContainers;

        public bool IsApplicable(SiteDiscoveryOptions options) =>
            options.IncludeSharePointEmbedded && containerTypeId.Value != null;

        public async IAsyncEnumerable<DiscoveredSite> StreamSitesAsync(
            SiteDiscoveryOptions options,
            IdentityAuthContext ctx,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            // Rechecked here because a caller may stream without first calling IsApplicable.
            var storageId = containerTypeId.Value;
            if (storageId == null)
            {
                Log.Info("SharePointEmbeddedContainersSource: containerTypeId not configured; skipping");
                yield break;
            }

            // A null client ends the stream with nothing yielded; the finally below still runs and
            // its null-conditional handles that case.
            GraphServiceClient? graph = await clientFactory.CreateAsync(ctx, ct).ConfigureAwait(false);
            try
            {
                if (graph is null)
                {
                    yield break;
                }

                // Per-source early exit honoring the DiscoveryOptions item cap.
                int emitted = 0;
                // A null cap means no limit.
                int cap = options.PerSourceMaxItems ?? int.MaxValue;
                // Only the first request carries the containerTypeId filter; later pages follow
                // the OData next link, which already encodes it.
                await foreach (FileStorageContainer c in SafeGraphPagination.EnumerateAsync(
                    (nextLink, token) =>
                        nextLink is not null
                            ? graph.Storage.FileStorage.Containers.WithUrl(nextLink).GetAsync(cancellationToken: token)
                            : graph.Storage.FileStorage.Containers.GetAsync(req => req.QueryParameters.Filter = "containerTypeId eq " + storageId, token),
                    static (FileStorageContainerCollectionResponse page) => page.Value,
                    static (FileStorageContainerCollectionResponse page) => page.OdataNextLink,
                    "SharePointEmbeddedContainersSource: containerTypeId=" + storageId,
                    ct).WithCancellation(ct))
                {
                    // Containers without an id are skipped and do not count toward the cap.
                    if (c is null || string.IsNullOrEmpty(c.Id)) continue;
                    string displayName = c.DisplayName ?? "SP Embedded Container";
                    // The id is escaped so it forms a single path segment under the Graph base
                    // URL.
                    var probeUrl = new Uri(SharePointCloudConfig.ResolveGraphBaseUrl() + "/storage/fileStorage/containers/" + Uri.EscapeDataString(c.Id));
                    yield return new DiscoveredSite(
                        SiteId: "spe:" + c.Id,
                        DisplayName: displayName,
                        WebUrl: probeUrl,
                        Source: Source);
                    // Counts only yielded sites; with a cap of 2 the loop stops right after the
                    // second one.
                    if (++emitted >= cap)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs even when the consumer stops iterating early, because disposing the async
                // enumerator executes this finally.
                graph?.Dispose();
            }
        }

        private static string? ReadContainerTypeIdFromConfig()
        {
            try
            {
                return ConfigurationManager.AppSettings["SharePointEmbeddedContainerTypeId"];
            }
            catch
            {
                // Any configuration read error is treated as not configured.
                return null;
            }
        }
    }
}
