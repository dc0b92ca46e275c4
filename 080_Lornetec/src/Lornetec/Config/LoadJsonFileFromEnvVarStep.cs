/*
 * Loader step that merges a JSON file whose path comes from the environment variable named through
 * ConfigEnvVar. It skips, with a note in the load report, when no name was set up or the variable
 * is blank.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Lornetec.Config
{
    // Optional step: Loads "environment variable specified" JSON configuration file.
    internal class LoadJsonFileFromEnvVarStep : IConfigLoaderStep
    {
        public JObject Setup(JObject jo)
        {
            // ConfigEnvVar is optional.
            if (ConfigEnvVar.Name == null)
            {
                ConfigLoadReport.Append("Skipping environment variable configuration source as name is not set.");
                return jo;
            }

            var name = ConfigEnvVar.Name;
            ConfigLoadReport.Append("Configuration environment variable name: " + name);

            var value = Environment.GetEnvironmentVariable(name);
            if (String.IsNullOrWhiteSpace(value))
            {
                ConfigLoadReport.Append("Configuration environment variable value is unset, empty, or whitespace.");
                return jo;
            }

            ConfigLoadReport.Append("Loading configuration specified by environment variable: " + value);

            try
            {
                // The file is passed as optional, so a missing path is only logged. A read or
                // parse error is written to the load report and rethrown wrapped, which stops
                // configuration loading.
                return JsonStepsRunner.MergeFileToJObject(jo, value, true);
            }
            catch (Exception e)
            {
                ConfigLoadReport.Append("Loading configuration specified by environment variable failed with exception:");
                ConfigLoadReport.Append(e.ToString());
                throw new InvalidOperationException("Loading configuration specified by environment variable failed with exception:", e);
            }
        }
    }
}
