/*
 * Detects an MSI-installed Office of one given major version, in either the native HKLM view or
 * the Wow6432Node view. TryFindMsiInstallation reads the InstallRoot "Path" value and checks that
 * WINWORD.EXE exists there. It then reads the ProductVersion "LastProduct" value and validates it
 * with OfficeSupportedVersions.HasValidVersion; any failed step returns null. Unlike C2R
 * detection, the registry path is used as the install path directly, and the architecture is
 * inferred from which registry view matched rather than read from a value.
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
    ///     Class to handle finding and validating MSI based Microsoft Office instance.
    /// </summary>
    internal sealed class MsiOfficeInstallationInfo : IOfficeInstallationInfo
    {
        private static readonly ILog mLogger = LogManager.GetLogger(typeof(MsiOfficeInstallationInfo));
        
        public bool Available => true;

        public OfficeInstallType InstallType => OfficeInstallType.MSI;

        public required string ProductName { get; init; }
        public required Version Version { get; init; }

        public required string InstallPath { get; init; }
        public required OfficeInstallArch InstallArch { get; init; }

        public override string ToString() => $"{ProductName} (Version: {Version}, Arch: {InstallArch}, Type: {InstallType})";

        #region Validation Methods

        internal static MsiOfficeInstallationInfo? TryFindMsiInstallation(int majorVersion, bool wow64)
        {
            // Used only in the log message.
            var arch = wow64 ? "WoW64" : "Native";

            mLogger.Debug($"Searching for Office MSI installation: {majorVersion} ({arch}).");

            // The install path is read and checked before the version, so a version without Word
            // on disk is never parsed.
            if (!TryGetInstallRoot(majorVersion, wow64, out var installPath)) { return null; }

            if (!ValidateInstallRoot(installPath))
            {
                mLogger.Warn("Word binary not found in Office MSI installation path: " + installPath);
                return null;
            }

            if (!TryGetProductVersion(majorVersion, wow64, out var versionName)) { return null; }
            if (!OfficeSupportedVersions.HasValidVersion(versionName, out var version)) { return null; }

            // Example: wow64=false on a 64-bit OS gives x64, and wow64=true gives x86; on a 32-bit
            // OS the result is always x86.
            var installArch = Environment.Is64BitOperatingSystem && !wow64
                ? OfficeInstallArch.x64
                : OfficeInstallArch.x86;

            return new MsiOfficeInstallationInfo()
            {
                ProductName = OfficeSupportedVersions.GetNativeProductName(version, OfficeInstallType.MSI),
                Version = version,
                InstallPath = installPath,
                InstallArch = installArch,
            };
        }

        private static string GetInstallRootKeyPath(int majorVersion, bool wow64) => GetCommonKeyPath(majorVersion, wow64) + @"\InstallRoot";
        private static string GetProductVersionKeyPath(int majorVersion, bool wow64) => GetCommonKeyPath(majorVersion, wow64) + @"\ProductVersion";

        /// <summary>
        /// Example: majorVersion 15 with wow64=true gives
        /// Software\Wow6432Node\Microsoft\Office\15.0\Common, and the helpers above append
        /// \InstallRoot or \ProductVersion to it.
        /// </summary>
        private static string GetCommonKeyPath(int majorVersion, bool wow64)
        {
            return wow64 switch
            {
                false => $@"Software\Microsoft\Office\{majorVersion}.0\Common",
                _ => $@"Software\Wow6432Node\Microsoft\Office\{majorVersion}.0\Common",
            };
        }

        private static bool TryGetInstallRoot(int majorVersion, bool wow64, [NotNullWhen(true)] out string? installPath)
        {
            var keyPath = GetInstallRootKeyPath(majorVersion, wow64);
            // A missing key is the usual result when this version is not installed in this view,
            // so it returns false without logging.
            if (!Registry.LocalMachine.TryOpenSubKey(keyPath, false, out var key))
            {
                installPath = null;
                return false;
            }

            using var _ = key;
            // The key is disposed on return, and the result of reading "Path" is passed through
            // unchanged.
            return key.TryGetStringValue("Path", out installPath);
        }

        private static bool TryGetProductVersion(int majorVersion, bool wow64, [NotNullWhen(true)] out string? versionName)
        {
            var keyPath = GetProductVersionKeyPath(majorVersion, wow64);
            if (!Registry.LocalMachine.TryOpenSubKey(keyPath, false, out var key))
            {
                versionName = null;
                return false;
            }

            using var _ = key;
            // "LastProduct" holds the version string that TryFindMsiInstallation later parses with
            // HasValidVersion.
            return key.TryGetStringValue("LastProduct", out versionName);
        }

        private static bool ValidateInstallRoot(string installPath)
        {
            return File.Exists(Path.Combine(installPath, "WINWORD.EXE"));
        }

        #endregion
    }
}
