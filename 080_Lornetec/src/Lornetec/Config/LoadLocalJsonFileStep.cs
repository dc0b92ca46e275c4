/*
 * Loader step that merges one JSON file, resolved against the current directory when the path is
 * relative, into the accumulated object.
 */
using System.IO;
using Newtonsoft.Json.Linq;

namespace Lornetec.Config
{
    internal class LoadLocalJsonFileStep : IConfigLoaderStep
    {
        private readonly string _FileName;
        private readonly bool _Optional;

        internal LoadLocalJsonFileStep(string fileName, bool optional = false)
        {
            _FileName = fileName;
            _Optional = optional;
        }

        public JObject Setup(JObject jo)
        {
            // A missing file is skipped here whatever the optional flag says. _Optional only
            // matters if the file disappears before the merge.
            if (!File.Exists(_FileName)) // don't build anything if file does not exist
            {
                ConfigLoadReport.Append("Configuration file does not exist and will be ignored: " + _FileName);
                return jo;
            }

            ConfigLoadReport.Append("Default configuration will be loaded from: " + _FileName);

            return JsonStepsRunner.MergeFileToJObject(jo, _FileName, _Optional);
        }
    }
}
