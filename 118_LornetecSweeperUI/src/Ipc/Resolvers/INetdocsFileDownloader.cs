using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
///     Seam for downloading a NetDocs document (or a specific version) to a local temp file. The
///     "NetDocs Clean" sibling of <see cref="IImanageFileDownloader" />.
/// </summary>
internal interface INetdocsFileDownloader
{
    /// <summary>
    ///     Ensures the NetDocs session is signed in. Returns false if sign-in failed or was cancelled.
    /// </summary>
    Task<bool> EnsureSignedInAsync(CancellationToken ct);

    /// <summary>
    ///     Downloads the document/version and returns the local path + filename, or null when the
    ///     download was cancelled.
    /// </summary>
    Task<DownloadedFile> DownloadAsync(
        string documentId,
        int? versionNumber,
        string? versionRealHint,
        CancellationToken ct);
}
