/*
 * Works out once, in the static constructor, where the running executable lives, how it was
 * installed and which version it is, and exposes the three results as read-only properties.
 * Velopack is tested first, by looking for Update.exe one folder above the executable's folder.
 * MSI is tested next, by matching the registry InstallLocation against that folder; if neither
 * matches, the type is Unknown. The version comes from the matching installer, then from the entry
 * assembly's product version, and otherwise defaults to 0.0.0. The installer type is stored before
 * the version lookups run, because those lookups assert on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using log4net;
using Microsoft.Win32;

using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using Velopack;
using Velopack.Locators;

using Assert = Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Sweeper.UI.Setup;

internal static class AppInstall
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(AppInstall));

    internal enum InstallerType
    {
        Unknown,
        Velopack,
        Msi,
    }

    /// <summary>
    /// Full path of the entry assembly's folder with trailing separators removed, so it can be
    /// compared with the normalized registry path in CheckIsMsi.
    /// </summary>
    private static readonly string appPath = Path
        .GetFullPath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

    internal static string AppPath
    {
        get
        {
            return appPath;
        }
    }

    private static readonly Version appVersion;

    internal static Version AppVersion
    {
        get
        {
            return appVersion;
        }
    }

    /// <summary>
    /// On a 64-bit OS the 32-bit registry view is read explicitly through WOW6432Node.
    /// </summary>
    private static readonly string MsiRegKeyPath = Environment.Is64BitOperatingSystem
        ? @"Software\WOW6432Node\Lornetec\Lornetec Clean"
        : @"Software\Lornetec\Lornetec Clean";

    private static readonly InstallerType appInstaller;

    internal static InstallerType AppInstaller
    {
        get
        {
            return appInstaller;
        }
    }

    static AppInstall()
    {
        Version version;
        if (CheckIsVelopack())
        {
            appInstaller = InstallerType.Velopack;
            version = GetVelopackVersion();
        }
        else if (CheckIsMsi())
        {
            appInstaller = InstallerType.Msi;
            version = GetMsiVersion();
        }
        else
        {
            appInstaller = InstallerType.Unknown;
            Log.Warn("Unable to determine installation type.");
            version = GetFileProductVersion();
        }

        // Fall back to file versions if needed.
        if (AppInstaller != InstallerType.Unknown && version == null)
        {
            // Unknown is excluded here because its branch already tried the file version, and a
            // second try would repeat the same lookup.
            Log.Warn($"Failed to retrieve {AppInstaller} installer version ...");
            version = GetFileProductVersion();
        }

        // Last Resort: Assume the starting version.
        if (version == null)
        {
            Log.Error("Unable to determine application version; defaulting to 0.0.0 as a last resort.");
            version = new Version(0,0,0);
        }

        appVersion = version; // readonly, so this is the only place here that can be set.

        Log.Info($"AppPath: \"{AppPath}\", AppVersion: {AppVersion}, AppInstaller: {AppInstaller}");
    }


    private static Version GetFileProductVersion()
    {
        var me = Assembly.GetEntryAssembly();

        FileVersionInfo info;
        try
        {
            info = FileVersionInfo.GetVersionInfo(me.Location);
        }
        catch (Exception e)
        {
            Log.Error("Failed to retrieve file version info from assembly.", e);
            return null;
        }

        try
        {
            return new Version(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart);
        }
        catch (Exception e)
        {
            Log.Error($"Assembly product version is malformed: {info.ProductVersion}", e);
            return null;
        }
    }

    private static bool CheckIsMsi()
    {
        Assert.That(!string.IsNullOrWhiteSpace(AppPath), "AppPath is null or whitespace.");

        string path = GetMsiInstallPath();
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // Both sides are full paths without trailing separators, so C:\Apps\Clean\ in the registry
        // matches C:\Apps\Clean, and case is ignored.
        return path.Equals(AppPath, StringComparison.OrdinalIgnoreCase);
    }

    private static string GetMsiInstallPath()
    {
        string installLocation;
        // A missing key or value returns null, which CheckIsMsi treats as not an MSI install.
        if (!Registry.LocalMachine.TryGetSubKeyStringValue(MsiRegKeyPath, "InstallLocation", out installLocation))
        {
            // Likely a Velopack install.
            return null;
        }

        // A recorded folder that no longer exists is rejected, so a leftover registry entry cannot
        // mark this copy as MSI-installed.
        if (!Directory.Exists(installLocation))
        {
            Log.Warn("MSI install path does not exist: " + installLocation);
            return null;
        }

        return Path
            .GetFullPath(installLocation)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static Version GetMsiVersion()
    {
        Assert.That(AppInstaller == InstallerType.Msi, "AppInstaller is not MSI.");

        string installVersion;
        if (!Registry.LocalMachine.TryGetSubKeyStringValue(MsiRegKeyPath, "InstallVersion", out installVersion))
        {
            Log.Error("MSI version not found in registry.");
            return null;
        }

        try
        {
            // Version parsing needs two to four numeric parts, so "2.5.1" parses while "2" or
            // "2.5-beta" throws and is logged as malformed.
            return new Version(installVersion);
        }
        catch (Exception e)
        {
            Log.Error($"MSI version is malformed: {installVersion}", e);
            return null;
        }
    }

    private static bool CheckIsVelopack()
    {
        // For an executable at C:\X\current\app.exe the root is C:\X, so the check looks for
        // C:\X\Update.exe.
        var root = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location).AssertNotNull()).AssertNotNull().FullName;
        string updatePath = Path.Combine(root, "Update.exe");

        return File.Exists(updatePath);
    }

    private static Version GetVelopackVersion()
    {
        Assert.That(AppInstaller == InstallerType.Velopack, "AppInstaller is not Velopack.");
        Assert.That(!string.IsNullOrWhiteSpace(AppPath), "AppPath is null or whitespace.");

        // A null current version or any exception from the channel manager returns null, so the
        // constructor falls back to the file version.
        try
        {
            var velopack = new Lornetec.Velopack.ChannelManager(
                new WindowsVelopackLocator(null, new Lornetec.Velopack.Log4NetLoggerWrapper()));
            var version = velopack.CurrentVersion();
            if (version != null)
            {
                // System.Version ignores the Prerelease and BuildMetadata parts of SemanticVersion.
                return new Version(version.Major, version.Minor, version.Patch);
            }
        }
        catch (Exception e)
        {
            Log.Error("Failed to retrieve Velopack version.", e);
        }

        return null;
    }

}
