/*
 * Folds loader steps over one JObject, so each step gets the result of the previous one, and
 * provides the helper that merges a JSON file into that object.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    internal static class JsonStepsRunner
    {

        private static readonly ILog _Log = LogManager.GetLogger(typeof(JsonStepsRunner));
        
        internal static JObject MergeFileToJObject(JObject target, string file, bool optional)
        {
            if (File.Exists(file))
            {
                var jObj2 = JObject.Parse(File.ReadAllText(file));
                // Merge changes target in place. Values from the file replace earlier ones, and
                // with default settings arrays are concatenated.
                target.Merge(jObj2);
                return target;
            }

            // A missing required file throws. A missing optional file is only logged, and target
            // comes back unchanged. Parse errors propagate to the caller.
            if (!optional)
                throw new InvalidOperationException($"JSON configuration file does not " +
                    $"exist and is not marked optional: {file}");

            _Log.Info($"JSON configuration file does not exist " +
                        $"but is marked optional: {file}");
            return target;
        }

        internal static JObject Run(IEnumerable<IConfigLoaderStep> steps)
        {
            var res = new JObject();
            res = steps.Aggregate(res, (current, step) => step.Setup(current));
            return res;
        }
    }
}
