using Lornetec.Utilities.NetStandard.Concurrency;

namespace Lornetec.PDF.PDFium
{
    public class ThreadUnsafeLibraries : ResourceManager
    {
        private ThreadUnsafeLibraries() : base((ResourceManager)null)
        {
        }

        private static ThreadUnsafeLibraries _instance;

        /// <summary>
        /// Created lazily without a lock; threads racing on the first call may each create an
        /// instance.
        /// </summary>
        public static ThreadUnsafeLibraries Instance => _instance ?? (_instance = new ThreadUnsafeLibraries());

        private Resource _lock;
        /// <summary>
        /// A single resource registered on first use; callers hold it around calls into libraries
        /// that are not thread-safe.
        /// </summary>
        public Resource Lock => _lock ?? (_lock = RegisterResource());
    }
}
