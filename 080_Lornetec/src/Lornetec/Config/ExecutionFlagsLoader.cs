/*
 * Reads the runAsserts and runDebugMethods flags from the executionFlags section, with defaults
 * true and false, and passes both to ExecutionFlags.Overwrite. A default is turned into "True" or
 * "False" and parsed back. An empty value gives false. A value that fails Boolean.Parse is written
 * to the load report and also gives false.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Config
{
    internal static class ExecutionFlagsLoader
    {
        internal static void Run(ConfigLoader loader)
        {
            var runAsserts = Load(loader, "runAsserts", true);
            var runDebugMethods = Load(loader, "runDebugMethods", false);

            ExecutionFlags.Overwrite(runAsserts, runDebugMethods);
        }

        private static bool Load(ConfigLoader loader, string flag, bool defVal)
        {
            try
            {
                var str = loader.Get("executionFlags", flag, defVal.ToString());
                var bol = !String.IsNullOrEmpty(str) && Boolean.Parse(str);
                ConfigLoadReport.Append($"Resolved execution flag {flag} to: {bol}");
                return bol;
            }
            catch (Exception e)
            {
                ConfigLoadReport.Append("Exception processing execution flag: " +
                                        $"{flag}{Environment.NewLine}{e})");
                return false;
            }
        }
    }
}
