using System;
using System.IO;

namespace Lornetec.PDF.TablesApi
{
    public class TablesApiCache
    {
        private readonly string _cacheFolder;
        private readonly bool _cacheEnabled;

        /// <summary>
        /// The folder is created only when caching is enabled, so a disabled cache never touches
        /// the disk.
        /// </summary>
        public TablesApiCache(TablesApiConfig apiClientConfig)
        {
            _cacheFolder = apiClientConfig.cacheFolder;
            _cacheEnabled = apiClientConfig.cacheEnabled;
            
            if (_cacheEnabled)
            {
                // If folder already exists this is a NOP
                Directory.CreateDirectory(_cacheFolder);
            }
        }

        internal string? ReadCachedText(string filePath)
        {
            // Reading while disabled throws rather than returning null, so callers must check
            // cacheEnabled first.
            EnsureCacheIsEnabled();
            var fileCachePath = CacheFilePath(filePath);
            
            return File.Exists(fileCachePath) ? File.ReadAllText(fileCachePath) : null;
        }

        internal void WriteCachedText(string filePath, string result)
        {
            // This does not check cacheEnabled and would fail if the folder was never created.
            File.WriteAllText(CacheFilePath(filePath), result);
        }

        private string CacheFilePath(string input)
        {
            // We are simplifying the input path, feeding it to the file system,
            // this means we need to use a unique file name.
            // PDF file paths come from many places and might look like a URI,
            // so removing illegal characters is not enough.
            var filename = $"{input.Replace('\\','-').Replace('/','-').Replace(':','-')}.json";
            
            // Distinct inputs can map to the same name, e.g. "a/b" and "a:b" both become
            // "a-b.json".
            return Path.Combine(_cacheFolder, filename);
        }

        private void EnsureCacheIsEnabled()
        {
            if (!_cacheEnabled)
            {
                throw new InvalidOperationException("TablesApiCache has been disabled, cannot use this.");
            }
        }
    }
}
