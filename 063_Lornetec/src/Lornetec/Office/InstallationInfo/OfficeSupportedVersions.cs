using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using log4net;

namespace Lornetec.Office.InstallationInfo
{
    /// <summary>
    /// Version bounds and display names shared by the C2R and MSI detectors.
    /// </summary>
    internal static class OfficeSupportedVersions
    {
        // Office 2010 (14.0), 2013 (15.0), and 2016 (16.0).
        internal const int MajorVersionMin = 14;

        // Click-To-Run (C2R) version limit. We don't use MSI anymore so we can limit the MSI registry search to this value.
        internal const int MajorVersionMsiMax = 16;

        private static readonly ILog mLogger = LogManager.GetLogger(typeof(OfficeSupportedVersions));

        /// <summary>
        /// Entries below MajorVersionMin only serve to name versions and are never accepted by
        /// HasValidVersion.
        /// </summary>
        private static readonly Dictionary<int, string> _OfficeDictionary = new Dictionary<int, string>()
        {
            { 7, "Office 95" },
            { 8, "Office 97" },
            { 9, "Office 2000" },
            { 10, "Office XP" },
            { 11, "Office 2003" },
            { 12, "Office 2007" },
            { MajorVersionMin, "Office 2010" },
            { 15, "Office 2013" },
            { MajorVersionMsiMax, "Office 2016" },
        };

        /// <summary>
        /// Retrieves the name of the Office that matches the version number according to Microsoft's
        /// marketing department.
        /// </summary>
        /// <param name="version">The version of the Office installation.</param>
        /// <param name="installType">The type of the Office installation.</param>
        /// <returns>The Office's official name.</returns>
        internal static string GetNativeProductName(Version version, OfficeInstallType installType)
        {
            // Unknown majors fall back to the raw version, for example 17.0.1 gives "Office
            // 17.0.1".
            if (!_OfficeDictionary.TryGetValue(version.Major, out var name)) { return $"Office {version}"; }

            // For 16.0, we assume Office is either MSI (2016) or C2R (M365 and friends). But C2R reports as
            // version 16.0, so if we see 16.0 and it's not C2R, we tell the user it's probably Office 2016,
            // but it might be a later version (since MSI is deprecated).
            if (installType == OfficeInstallType.MSI && version.Major == MajorVersionMsiMax)
            {
                return name + " or later";
            }

            return name;
        }

        /// <summary>
        ///     Validate Office version from registry.
        /// </summary>
        /// <param name="registryVersionValue">Version value from registry.</param>
        /// <param name="version">Office version from string.</param>
        /// <returns>true if version is valid and not below the minimum supported version, false otherwise.</returns>
        internal static bool HasValidVersion(string registryVersionValue, [NotNullWhen(true)] out Version? version)
        {
            // Version.TryParse needs at least major.minor, so a bare "16" is rejected.
            if (!Version.TryParse(registryVersionValue, out version!))
            {
                mLogger.Warn("Office version is invalid: " + registryVersionValue);
                return false;
            }

            // Only the lower bound is enforced; majors above 16 pass.
            if (version.Major < MajorVersionMin)
            {
                mLogger.Warn($"Office version below minimum required: {version.Major} < {MajorVersionMin}");
                return false;
            }

            return true;
        }
    }
}
