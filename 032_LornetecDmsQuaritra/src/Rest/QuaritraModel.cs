using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Utilities.NetStandard.Extensions;
#nullable enable

namespace Lornetec.Dms.Quaritra.Rest
{
    #region DocumentVersion model

    /// <summary>Metadata for one version of a document.</summary>
    /// <param name="Version">
    /// The version number assigned by the DMS, formatted in dotted notation with at least one digit
    /// after the decimal place (for example, "1.0").
    /// </param>
    /// <param name="IsLatestVersion">True if this is the latest version of its document.</param>
    /// <param name="Created">The date the document version was created.</param>
    /// <param name="CreatedByName">The name of the user who created the document version.</param>
    /// <param name="CheckinComment">The comment made when the version was created.</param>
    public sealed record QuaritraDocumentVersion
    (
        string Version,
        bool IsLatestVersion,
        string Created,
        string CreatedByName,
        string CheckinComment
    );

    /// <summary>List structure returned by the Renvobex 365 document versions endpoint.</summary>
    /// <param name="DriveItemId">The unique identifier of the document on which the versions are recorded.</param>
    /// <param name="Versions">The metadata for the versions of the document.</param>
    public sealed record QuaritraDocumentVersions
    (
        string DriveItemId,
        IReadOnlyList<QuaritraDocumentVersion> Versions
    )
    {
        /// <summary>
        /// Compares dotted Renvobex version strings segment by segment numerically, so "1.10" sorts above
        /// "1.9" where a plain <see cref="string.CompareOrdinal(string, string)"/> would not.
        /// </summary>
        public static IComparer<string> VersionComparer { get; } = new DottedVersionComparer();

        /// <summary>
        /// The version flagged as latest, or failing that the highest version in the list; null when
        /// the list is empty.
        /// </summary>
        public QuaritraDocumentVersion? Latest =>
            Versions.FirstOrDefault(v => v.IsLatestVersion)
            ?? Versions.OrderByDescending(v => v.Version, VersionComparer).FirstOrDefault();
    }

    #endregion

    #region LatestVersion model

    /// <summary>
    /// Details of an Renvobex 365 document's latest version, returned by the
    /// <see cref="QuaritraRestClientExtensions.GetLatestVersion(IQuaritraRestClient, Uri, string, string?)"/>
    /// conveniences. It reports the document's identity (<see cref="DriveItemId"/>) and its latest
    /// version.
    /// </summary>
    /// <param name="Version">
    /// The version number assigned by the DMS, formatted in dotted notation with at least one digit
    /// after the decimal place (for example, "1.0").
    /// </param>
    /// <param name="DriveItemId">The globally unique identifier of the document in SharePoint/OneDrive.</param>
    /// <param name="CheckinComment">The comment made when the version was checked in.</param>
    /// <param name="Created">
    /// The timestamp at which the version was created, or <see langword="null"/> when none was
    /// supplied.
    /// </param>
    public sealed record QuaritraLatestVersion
    (
        string Version,
        string DriveItemId,
        string CheckinComment,
        string? Created = null
    );

    /// <summary>
    /// Convenience extensions over <see cref="IQuaritraRestClient"/> for resolving an Renvobex 365
    /// document's latest version.
    /// </summary>
    public static class QuaritraRestClientExtensions
    {
        /// <summary>
        /// Fetches the latest version of a document in a single synchronous call: the version list
        /// round trip plus the client-side latest selection of <see cref="QuaritraDocumentVersions.Latest"/>.
        /// </summary>
        /// <param name="client">The REST client to use.</param>
        /// <param name="tenantUrl">The URL of the tenant on which the document is stored.</param>
        /// <param name="url">The URL of the document, as recorded by Renvobex for the tenant.</param>
        /// <param name="siteUrl">The URL of the SharePoint or OneDrive site.</param>
        /// <returns>
        /// The latest version of the document, or <see langword="null"/> when the document has no
        /// recorded versions at all.
        /// </returns>
        /// <exception cref="QuaritraRestException">Thrown when the operation cannot be completed.</exception>
        public static QuaritraLatestVersion? GetLatestVersion(this IQuaritraRestClient client, Uri tenantUrl,
            string url, string? siteUrl)
        {
            // Blocks on the synchronous version-list call; the async overload below avoids that.
            return client.GetDocumentVersions(tenantUrl, url, siteUrl).ToLatestVersion();
        }

        /// <summary>
        /// Async counterpart of <see cref="GetLatestVersion(IQuaritraRestClient, Uri, string, string?)"/>.
        /// </summary>
        /// <param name="client">The REST client to use.</param>
        /// <param name="tenantUrl">The URL of the tenant on which the document is stored.</param>
        /// <param name="url">The URL of the document, as recorded by Renvobex for the tenant.</param>
        /// <param name="siteUrl">The URL of the SharePoint or OneDrive site.</param>
        /// <param name="cancellationToken">A token for cancelling the operation.</param>
        /// <returns>
        /// The latest version of the document, or <see langword="null"/> when the document has no
        /// recorded versions at all.
        /// </returns>
        /// <exception cref="QuaritraRestException">Thrown when the operation cannot be completed.</exception>
        /// <exception cref="OperationCanceledException">Thrown when the operation is cancelled.</exception>
        public static async System.Threading.Tasks.Task<QuaritraLatestVersion?> GetLatestVersionAsync(this IQuaritraRestClient client,
            Uri tenantUrl, string url, string? siteUrl,
            System.Threading.CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, which avoids deadlocks when a caller blocks on this task.
            var versions = await client.GetDocumentVersionsAsync(tenantUrl, url, siteUrl, cancellationToken)
                .ConfigureAwait(false);
            // Shares the selection rule with the synchronous path, so both overloads pick the same
            // version.
            return versions.ToLatestVersion();
        }

        /// <summary>Picks the latest version of a document from its full version list, or <see langword="null"/> when there are none.</summary>
        private static QuaritraLatestVersion? ToLatestVersion(this QuaritraDocumentVersions versions)
        {
            // A version flagged as latest wins even if a higher number exists in the list. Only
            // when none is flagged does the numeric dotted comparison decide, for example "1.10"
            // over "1.9".
            var latest = versions.Latest;
            // An empty version list yields null rather than an exception, matching the documented
            // "no recorded versions" result.
            if (latest is null) return null;
            // DriveItemId comes from the list, not from the version, because versions do not carry
            // it.
            return new QuaritraLatestVersion(latest.Version, versions.DriveItemId, latest.CheckinComment, latest.Created);
        }
    }

    #endregion
}
