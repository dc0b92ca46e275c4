using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
///     Seam for downloading an iManage document (or a specific version) to a local temp file.
/// </summary>
internal interface IImanageFileDownloader
{
    /// <summary>
    ///     Ensures the iManage session is signed in. Returns false if sign-in failed or was
    ///     cancelled.
    /// </summary>
    Task<bool> EnsureSignedInAsync(CancellationToken ct);

    /// <summary>
    ///     Downloads the document / version and returns the local path + filename, or null when the
    ///     download was cancelled.
    /// </summary>
    Task<DownloadedFile> DownloadAsync(
        string library,
        long documentNumber,
        long? versionNumber,
        CancellationToken ct);
}
