using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

/// <summary>
/// Load the contents of an input file to a temp path managed by
/// the implementation.
/// </summary>
public interface IInputFileLoader
{
    /// <summary>
    /// Load a fresh copy of the input file.
    /// </summary>
    /// <param name="inputFile">The input file.</param>
    /// <param name="cancellationToken">Cancel pending operation.</param>
    /// <returns>Loaded copy of the file.</returns>
    Task<LocalFile> LoadAsync(IInputFile inputFile, CancellationToken cancellationToken);

    /// <summary>
    /// Try refreshing the input file.
    /// </summary>
    /// <remarks>
    /// Not all implementations are able to obtain a more current file.
    /// For those implementations, they may return the current local file.
    /// </remarks>
    /// <param name="inputFile">The input file.</param>
    /// <param name="currentLocalFile">The current local file.</param>
    /// <param name="cancellationToken">Cancel pending operation.</param>
    /// <returns>Refreshed file or original local file.</returns>
    Task<LocalFile> TryRefreshAsync(
        IInputFile inputFile, LocalFile currentLocalFile, CancellationToken cancellationToken);
}
