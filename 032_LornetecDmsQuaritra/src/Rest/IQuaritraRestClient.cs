/*
 * Declares calls that fetch a document's versions for a tenant, blocking or asynchronously with
 * cancellation, and resolve a download address for one version.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Dms.Quaritra.Rest
{
    public interface IQuaritraRestClient
    {
        QuaritraDocumentVersions GetDocumentVersions(Uri tenantUrl, string url, string siteUrl);
        Task<QuaritraDocumentVersions> GetDocumentVersionsAsync(Uri tenantUrl, string url, string siteUrl, CancellationToken cancellationToken);
        /// <summary>
        /// Takes drive item, drive type and version identifiers on top of the tenant, url and site
        /// arguments that the version lookups use.
        /// </summary>
        Task<Uri> GetVersionDownloadUrlAsync(Uri tenantUrl, string url, string siteUrl, string driveItemId, string driveType, string version, CancellationToken cancellationToken);
    }
}
