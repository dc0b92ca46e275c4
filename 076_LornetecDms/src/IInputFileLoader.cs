/*
 * Adapts a typed loader to the non-generic IInputFileLoader: implementers write only the T-typed
 * methods, and the explicit interface members cast each incoming IInputFile to T and forward to
 * them.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms
{
    public interface IInputFileLoader<in T> : IInputFileLoader
        where T : IInputFile
    {
        Task<LocalFile> LoadAsync(T inputFile, CancellationToken cancellationToken);

        Task<LocalFile> TryRefreshAsync(T inputFile, LocalFile currentLocalFile,
            CancellationToken cancellationToken);

        Task<LocalFile> IInputFileLoader.LoadAsync(IInputFile inputFile, CancellationToken cancellationToken)
        {
            // A file that is not a T fails here with InvalidCastException, so callers must route
            // each file to a loader of the matching type.
            return LoadAsync((T) inputFile, cancellationToken);
        }

        Task<LocalFile> IInputFileLoader.TryRefreshAsync(IInputFile inputFile, LocalFile currentLocalFile,
            CancellationToken cancellationToken)
        {
            return TryRefreshAsync((T) inputFile, currentLocalFile, cancellationToken);
        }
    }
}
