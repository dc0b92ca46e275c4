/*
 * Counts physical CPU cores with a WMI query on Win32_Processor, returning false instead of
 * throwing when the query fails.
 */
using System;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Management;

namespace Lornetec.CompareRunner
{
    internal static class ProcessorInfo
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProcessorInfo));

        public static bool TryGetPhysicalProcessorCount(out int numCores)
        {
            try
            {
                using (var Mos = new ManagementObjectSearcher("Select NumberOfCores from Win32_Processor"))
                using (var MosColletion = Mos.Get())
                {
                    int CoreCount = 0;

                    foreach (var item in MosColletion)
                    {
                        // Sums NumberOfCores across every processor object, so two sockets with 8
                        // cores each yield 16.
                        CoreCount += item.GetPropertyValue("NumberOfCores").ToString().ToInt();
                    }

                    // A zero total, as from an empty result, falls through to the same false
                    // return with numCores set to 0 that a WMI exception reaches.
                    if (CoreCount > 0)
                    {
                        numCores = CoreCount;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to enumerate physical cores with WMI", ex);
            }

            numCores = 0;
            return false;
        }
    }
}
