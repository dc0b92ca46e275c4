using Lornetec.Utilities.NetStandard.Concurrency;

namespace Lornetec.PDF.PDFium
{
    public class ThreadUnsafeLibraries : ResourceManager
    {
        private ThreadUnsafeLibraries() : base((ResourceManager)null)
        {
        }

        private static ThreadUnsafeLibraries _instance;
        private static readonly object _instanceSync = new object();

        /// <summary>
        /// Created lazily under a lock, so threads racing on the first call share one
        /// instance.
        /// </summary>
        public static ThreadUnsafeLibraries Instance { get { lock (_instanceSync) { return _instance ?? (_instance = new ThreadUnsafeLibraries()); } } }

        private Resource _lock;
        private readonly object _lockSync = new object();
        /// <summary>
        /// A single resource registered on first use; callers hold it around calls into libraries
        /// that are not thread-safe.
        /// </summary>
        public Resource Lock { get { lock (_lockSync) { return _lock ?? (_lock = RegisterResource()); } } }
    }
}
