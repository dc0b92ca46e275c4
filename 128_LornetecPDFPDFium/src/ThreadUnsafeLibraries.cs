using System.Threading;
using Lornetec.Utilities.NetStandard.Concurrency;

namespace Lornetec.PDF.PDFium
{
    public class ThreadUnsafeLibraries : ResourceManager
    {
        private ThreadUnsafeLibraries() : base(null)
        {
        }

        private static ThreadUnsafeLibraries _instance;
        private static object _instanceSync;

        /// <summary>
        /// Created lazily under a lock taken only while it is still missing, so threads racing on
        /// the first call share one instance.
        /// </summary>
        public static ThreadUnsafeLibraries Instance =>
            LazyInitializer.EnsureInitialized(ref _instance, ref _instanceSync, () => new ThreadUnsafeLibraries());

        private Resource _lock;
        private object _lockSync;
        /// <summary>
        /// A single resource registered on first use; callers hold it around calls into libraries
        /// that are not thread-safe.
        /// </summary>
        public Resource Lock => LazyInitializer.EnsureInitialized(ref _lock, ref _lockSync, () => RegisterResource());
    }
}
