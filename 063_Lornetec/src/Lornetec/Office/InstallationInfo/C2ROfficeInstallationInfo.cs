/*
 * Detects a Click-to-Run Office install and describes it. The search reads three string values
 * from the HKLM ClickToRun\Configuration key, then checks the reported version with
 * OfficeSupportedVersions.HasValidVersion. It then confirms that WINWORD.EXE exists under
 * root\Office{major} inside the install path. TryFindC2RInstallation returns null at the first
 * failed step; otherwise it returns an object with the product name, version, root path and
 * architecture. An unrecognised platform string does not stop detection; it only yields
 * OfficeInstallArch.Unknown with a warning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using log4net;
using Microsoft.Win32;

using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.Office.InstallationInfo
{
    /// <summary>
    ///     Class to handle finding and validating C2R based Microsoft Office instance.
    /// </summary>
    public sealed class C2ROfficeInstallationInfo : IOfficeInstallationInfo
    {
        private static readonly ILog mLogger = LogManager.GetLogger(typeof(C2ROfficeInstallationInfo));

        /// <summary>
        /// Always true, because an instance is only built after every detection step has succeeded.
        /// </summary>
        public bool Available => true;

        public OfficeInstallType InstallType => OfficeInstallType.C2R;

        public required string ProductName { get; init; }
        public required Version Version { get; init; }

        public required string InstallPath { get; init; }
        public required OfficeInstallArch InstallArch { get; init; }

        public override string ToString() => $"{ProductName} (Version: {Version}, Arch: {InstallArch}, Type: {InstallType})";

        #region Validation Methods

        internal static C2ROfficeInstallationInfo? TryFindC2RInstallation()
        {
            mLogger.Debug("Searching for Office Click-to-Run installation ...");

            if (!TryGetC2RRegistryConfiguration(
                out var installPath,
                out var versionName,
                out var platform
                )) { return null; }

            if (!OfficeSupportedVersions.HasValidVersion(
                versionName,
                out var version
                )) { return null; }

            var officeRootFolder = $"Office{version.Major}";
            var rootPath = Path.Combine(installPath, "root", officeRootFolder);
            if (!ValidateRootPath(rootPath))
            {
                mLogger.Warn("Word binary not found in Office C2R installation path: " + rootPath);
                return null;
            }

            // The architecture is parsed after the path check, so an odd platform value can never
            // cause a found install to be rejected.
            var installArch = ParseInstallArchitecture(platform);

            return new C2ROfficeInstallationInfo()
            {
                ProductName = OfficeSupportedVersions.GetNativeProductName(version, OfficeInstallType.C2R),
                Version = version,
                InstallPath = rootPath,
                InstallArch = installArch,
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "X64" or "arm64" falls into the default arm and
        /// gives Unknown.
        /// </summary>
        private static OfficeInstallArch ParseInstallArchitecture(string platform) => platform switch
        {
            "x86" => OfficeInstallArch.x86,
            "x64" => OfficeInstallArch.x64,
            _ => WarnThenReturnUnknown(platform),
        };

        private static OfficeInstallArch WarnThenReturnUnknown(string platform)
        {
            mLogger.Warn($"Office C2R architecture is unknown: {platform}");
            return OfficeInstallArch.Unknown;
        }

        private static bool TryGetC2RRegistryConfiguration(
            [NotNullWhen(true)] out string? installPath,
            [NotNullWhen(true)] out string? versionName,
            [NotNullWhen(true)] out string? platform
            )
        {
            // The outputs are cleared up front so that a false return from a missing key leaves
            // all three null.
            installPath = null;
            versionName = null;
            platform = null;

            if (!Registry.LocalMachine.TryOpenSubKey(@"Software\Microsoft\Office\ClickToRun\Configuration", false, out var configurationKey)) { return false; }

            // Disposes the opened key on every return path below.
            using var _ = configurationKey;

            // Store the registry values locally.
            if (!configurationKey.TryGetStringValue("InstallationPath", out installPath)) { return false; }
            // All three values are required, and the first one that cannot be read ends the search
            // with false.
            if (!configurationKey.TryGetStringValue("VersionToReport", out versionName)) { return false; }
            if (!configurationKey.TryGetStringValue("Platform", out platform)) { return false; }

            return true;
        }

        /// <summary>
        /// Only the presence of WINWORD.EXE is checked; no other Office binary is looked at.
        /// </summary>
        private static bool ValidateRootPath(string rootPath)
        {
            return File.Exists(Path.Combine(rootPath, "WINWORD.EXE"));
        }

        #endregion
    }
}
