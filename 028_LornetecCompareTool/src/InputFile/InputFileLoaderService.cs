using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Ioc;
using log4net;

namespace Lornetec.Dms.Services
{
    /// <summary>
    /// Loads an input file through the <see cref="IInputFileLoader{T}"/> registered for its runtime type.
    /// </summary>
    public class InputFileLoaderService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InputFileLoaderService));

        private readonly IocContainer _container;

        public InputFileLoaderService(IocContainer container)
        {
            _container = container;
        }

        public virtual Task<LocalFile> LoadAsync(IInputFile inputFile, CancellationToken ct)
        {
            return GetLoader(inputFile).LoadAsync(inputFile, ct);
        }

        /// <summary>
        /// Lets the loader refresh the local copy; loaders that cannot get a newer file return the current one.
        /// </summary>
        public virtual Task<LocalFile> EnsureLoadedFileUpToDateAsync(IInputFile inputFile, LocalFile currentLocalFile, CancellationToken ct)
        {
            return GetLoader(inputFile).TryRefreshAsync(inputFile, currentLocalFile, ct);
        }

        private IInputFileLoader GetLoader(IInputFile inputFile)
        {
            // The loader is chosen by the runtime type of the input, not the declared interface.
            var loaderType = typeof(IInputFileLoader<>).MakeGenericType(inputFile.GetType());
            var loader = (IInputFileLoader)_container.Get(loaderType);
            log.Info(string.Format("Loading {0} using {1}", inputFile, loader));
            return loader;
        }
    }
}
