using System.IO;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
    /// <summary>
    /// Maps storage keys ("account/comparison/file") to paths under the configured local storage
    /// root, so local mode uses the same keys as S3.
    /// </summary>
    public class LocalPathsResolver
    {
        private readonly StorageConfig _storageConfig;

        public LocalPathsResolver(StorageConfig storageConfig)
        {
            _storageConfig = storageConfig;
        }

        public string KeyToLocalFilePath(string key)
        {
            var root = string.IsNullOrEmpty(_storageConfig.localStorageRoot) ? "." : _storageConfig.localStorageRoot;
            // Keys always use '/', whatever the platform's separator is.
            var relativePath = key.Replace('/', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(root, relativePath));
        }
    }
}
