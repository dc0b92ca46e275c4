using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    // Optional step: Loads appsettings.# configuration files in order (returning *something* if none exist).
    internal class LoadNumberedOverwritesFilesStep : IConfigLoaderStep
    {
        public JObject Setup(JObject jo)
        {
            // For entry assembly "App" this matches "App.appsettings.1.json",
            // "App.appsettings.2.json" and so on.
            var glob = Assembly.GetEntryAssembly().GetName().Name + ".appsettings.*.json";

            // Load appsettings.X files in ascending name order
            var loadAnything = Directory
                .GetFiles(PathExtensions.AssemblyDir, glob)
                .OrderBy(x => x)
                .ToArray();
            
            foreach (var file in loadAnything)
            {
                ConfigLoadReport.Append("Loading configuration from: " + file);
                // Each listed file is required, so one that cannot be read or parsed stops
                // loading.
                JsonStepsRunner.MergeFileToJObject(jo, file, false);
            }

            return jo;
        }
    }
}
