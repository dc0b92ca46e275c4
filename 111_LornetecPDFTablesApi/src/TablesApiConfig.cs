/*
 * Holds the Tables API settings read from a config section labelled tablesApi: the server URL, the
 * cache folder, the request timeout and whether caching is on.
 */
using Lornetec.Config;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.TablesApi
{
    public class TablesApiConfig : ConfigSection
    {
        public const int    DefaultTimeoutMs   = 30000;
        public const bool   DefaultCacheEnabled = false;

        public TablesApiConfig(ConfigLoader cl)
        {
            // Defaults
            cacheFolder = "tablesApiCache";
            
            // Read values from config
            url           = Get(cl, "url");
            // This replaces the default set above; a missing or empty value gives tablesApiCache,
            // a path relative to the working directory.
            cacheFolder   = GetCacheFolderPath(cl);
            timeoutMs     = Get(cl, "timeoutMs").ToInt(DefaultTimeoutMs);
            cacheEnabled  = Get(cl, "cacheEnabled").ToBoolean(DefaultCacheEnabled);
        }

        /// <summary>
        /// Leaves url null, timeoutMs at 0 and cacheEnabled false; only cacheFolder gets a value.
        /// </summary>
        public TablesApiConfig()
        {
            cacheFolder = "tablesApiCache";
        }

        protected override string Label => "tablesApi";

        private string GetCacheFolderPath(ConfigLoader cl)
        {
            var cacheFolderRaw = Get(cl, "cacheFolder");
            
            return cacheFolderRaw.IsNullOrEmpty() ? "tablesApiCache" : cacheFolderRaw;
        }

        public string url { get; set; }
        public string cacheFolder { get; set; }
        public int    timeoutMs { get; set; }
        public bool   cacheEnabled { get; set; }
    }
}
