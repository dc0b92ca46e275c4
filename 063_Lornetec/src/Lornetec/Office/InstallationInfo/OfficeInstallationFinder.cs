/*
 * Chooses the Office installation the program works with and caches it per finder instance.
 * EnumerateInstances yields the C2R probe first. It then yields MSI probes from major version 16
 * down to 14, trying the Wow6432Node view before the native view on 64-bit systems. ToList runs
 * every probe, so each install found is logged, and the first non-null result wins. This gives C2R
 * priority over MSI, and higher versions priority over lower ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Office.InstallationInfo
{
    public class OfficeInstallationFinder : IOfficeInstallationFinder
    {
        private static readonly ILog mLogger = LogManager.GetLogger(typeof(OfficeInstallationFinder));

        /// <summary>
        /// Set on the first GetInstallationInfo call, including when no Office was found, so the
        /// same instance never searches again.
        /// </summary>
        private IOfficeInstallationInfo? mInfo;

        public IOfficeInstallationInfo GetInstallationInfo() => mInfo ??= TryFindAnyInstallationInfo();

        private static IOfficeInstallationInfo TryFindAnyInstallationInfo()
        {

            var results = EnumerateInstances().WhereNotNull().ToList();
            results.ForEach(info => mLogger.Info($"Found Office install: {info}"));

            // The results keep the yield order, so FirstOrDefault picks C2R if it was found.
            return results.WhereNotNull().FirstOrDefault() ?? new NoOfficeInstallationInfo();
        }

        private static IEnumerable<IOfficeInstallationInfo?> EnumerateInstances()
        {
            yield return C2ROfficeInstallationInfo.TryFindC2RInstallation();

            // Loop from the highest Office version we support down to the lowest: Office 2016 to Office 2010.
            for (var i = OfficeSupportedVersions.MajorVersionMsiMax; i >= OfficeSupportedVersions.MajorVersionMin; i--)
            {
                // A 32-bit OS has no WoW64 view, so only the native probe runs there.
                if (Environment.Is64BitOperatingSystem)
                {
                    yield return MsiOfficeInstallationInfo.TryFindMsiInstallation(i, true);
                }

                yield return MsiOfficeInstallationInfo.TryFindMsiInstallation(i, false);
            }
        }
    }
}
