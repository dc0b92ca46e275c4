using System.Collections.Generic;
using System.Reflection;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    /// <summary>
    /// Configuration loading steps generator.
    /// Steps are ordered, i.e. configuration from a later step overwrites the one from an earlier step.
    /// </summary>
    internal static class ConfigLoaderStepsProvider
    {
        internal static IEnumerable<IConfigLoaderStep> Default
        {
            get
            {
                var entryAsm = Assembly.GetEntryAssembly();
                // Without an entry assembly no steps run, so the settings are empty and the
                // version check is skipped.
                if (entryAsm == null) // dev may be using this framework via XUnit
                    return new IConfigLoaderStep[0];
                 
                // The order sets precedence: the default file, then the environment variable file,
                // then numbered files, with later values winning.
                return new List<IConfigLoaderStep>
                {
                    new LoadLocalJsonFileStep(entryAsm.GetName().Name + ".appsettings.json", true),
                    new LoadJsonFileFromEnvVarStep(),
                    new LoadNumberedOverwritesFilesStep()
                };
            }
        }
    }
}
