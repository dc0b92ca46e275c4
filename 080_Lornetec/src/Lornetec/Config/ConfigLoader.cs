/*
 * Builds the process-wide configuration. A chain of loader steps merges JSON into one object,
 * which is kept as text and loaded into a Microsoft.Extensions.Configuration root. Sections are
 * then read into a per-section string dictionary cache. The shared instance is created lazily
 * under a lock, with the default steps and version 3, and execution flags are resolved from it
 * right after. The constructor must run Setup before the version check, because the check reads
 * through _Config.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.Extensions.Configuration;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json.Linq;

namespace Lornetec.Config
{
    public class ConfigLoader
    {
        private static readonly object _Lock = new object();

        private static ConfigLoader _Instance;

        private readonly Dictionary<string, Dictionary<string, string>> _Cache;

        private IConfigurationRoot _Config;

        private string _Json;
        
        internal ConfigLoader(IEnumerable<IConfigLoaderStep> steps, int? version = null)
        {
            Setup(steps);
            _Cache = new Dictionary<string, Dictionary<string, string>>();
            
            // Validate config if any provider was loaded
            var anyProviderLoaded = _Config.Providers.Any();
            // An empty merged JSON gives a root with no providers, so the version check is skipped
            // rather than failing on a missing "version" key.
            ConfigValidation.CheckVersion(this, version, anyProviderLoaded); 
        }

        // "MemberNotNull" attribute helps C# with null checks against fields
        // https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/proposals/csharp-8.0/nullable-reference-types#correlating-assertions-with-other-variables-and-state
        [MemberNotNull(nameof(_Config))]
        [MemberNotNull(nameof(Json))]
        private void Setup(IEnumerable<IConfigLoaderStep> x)
        {
            JObject jo = JsonStepsRunner.Run(x);
            Json = jo.ToString();
            
            // If the JSON object contains no context, create an empty
            // config object and return it.
            if (!jo.Children().Any())
            {
                _Config = new ConfigurationRoot(new List<IConfigurationProvider>());
                return;
            }
            
            var cfgBuilder = new ConfigurationBuilder()
                .SetBasePath(PathExtensions.AssemblyDir);

            // The builder reads the stream during Build, so Build has to run inside the using
            // block, before the stream is disposed.
            using (var jsonStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Json)))
            {
                cfgBuilder.AddJsonStream(jsonStream);
                _Config = cfgBuilder.Build();    
            }
        }

        internal static ConfigLoader Instance
        {
            get
            {
                // The lock makes concurrent first calls share one instance. If InitialiseConfig
                // throws, _Instance stays null and the next call tries again.
                lock (_Lock)
                    return _Instance ?? (_Instance = InitialiseConfig());
            }
        }
        
        internal string Json
        {
            get => _Json;
            private set => _Json = value;
        }
        
        private static ConfigLoader InitialiseConfig()
        {
            var loader = new ConfigLoader(ConfigLoaderStepsProvider.Default, 3);
            ExecutionFlagsLoader.Run(loader);
            return loader;
        }

        public string Get(string section, string key, string defaultValue = null)
        {
            // Example: Get("executionFlags", "runAsserts", "True") returns "True" when the key is
            // absent. A key that is present but holds a nested object has a null value, so it
            // returns null, not the default.
            Dictionary<string, string> cs = GetOrLoadSection(section);
            if (!cs.TryGetValue(key, out string val))
                return defaultValue;

            return val;
        }

        public string GetByKey(string key)
        {
            // Reads straight from the configuration root with colon-separated paths such as
            // "section:key", and bypasses the section cache.
            return _Config[key];
        }

        public Dictionary<string, string> GetSection(string section)
        {
            Dictionary<string, string> the = GetOrLoadSection(section);
            // Returns a copy, so callers cannot change the cached dictionary that Get also reads.
            return the.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Returns a section's key/value pair dictionary.
        /// If the section is not in cache, then load it and return it.
        /// </summary>
        private Dictionary<string, string> GetOrLoadSection(string section)
        {
            // Each section is loaded at most once. The empty dictionary is cached before it is
            // filled, but under the same lock, so other callers never see it half filled.
            lock (_Cache)
            {
            if (_Cache.TryGetValue(section, out Dictionary<string, string> sectKvps))
            {
                return sectKvps;
            }

            sectKvps = new Dictionary<string, string>();
            _Cache.Add(section, sectKvps);

            // Only direct children are copied. A missing section caches an empty dictionary, and
            // later lookups stay empty.
            _Config.GetSection(section).GetChildren().ForEach(cs =>
            {
                sectKvps[cs.Key] = cs.Value;
            });

            return sectKvps;
            }
        }
    }
}
