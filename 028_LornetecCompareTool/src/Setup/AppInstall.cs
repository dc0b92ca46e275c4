/*
 * Works out, once per process, where the running application lives, how it was installed and which
 * version it is. The static constructor records the entry assembly's folder, tries Velopack
 * detection before MSI detection, and reads the version from the matching installer. It falls back
 * to the entry assembly's product version and finally to a fixed 2.0.0.0. The results are exposed
 * through read-only properties, and a Velopack-only helper rewrites the uninstall icon.
 */
using System.IO;
using log4net;
using Microsoft.Win32;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Velopack;
using SSHelpers = Lornetec.CompareTool.Setup.SetupShared;
using Velopack.Locators;
using System.Diagnostics;
using System.Reflection;

namespace Lornetec.CompareTool.Setup;

internal static class AppInstall
{
    internal enum InstallerType
    {
        Unknown = 0,
        Velopack = 1,
        Msi = 2,
    }

    private static readonly ILog Log = LogManager.GetLogger(typeof(AppInstall));

    private static readonly string _appPath;
    private static readonly Version _appVersion;
    private static readonly InstallerType _appInstaller;

    internal static string AppPath => _appPath;

    internal static Version AppVersion => _appVersion;

    internal static InstallerType AppInstaller => _appInstaller;

    /// <summary>
    /// Runs once, before first use of any member, so every value is fixed for the process. The
    /// order matters: CheckIsMsi asserts _appPath is already set, and each version reader asserts
    /// _appInstaller already holds its type.
    /// </summary>
    static AppInstall()
    {
        Log.Debug("Retrieving installation information ...");

        // Get base application path.
        _appPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!)
                      .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // Reconstruct the Application's base version.
        Version? appVersion;

        // Velopack is tested first, so a folder that has an Update.exe one level up and also
        // matches the MSI install location is reported as Velopack.
        if (CheckIsVelopack())
        {
            _appInstaller = InstallerType.Velopack;
            appVersion = GetVelopackVersion();
        }
        else if (CheckIsMsi())
        {
            _appInstaller = InstallerType.Msi;
            appVersion = GetMsiVersion();
        }
        else
        {
            _appInstaller = InstallerType.Unknown;
            Log.Warn("Unable to determine installation type.");
            appVersion = GetFileProductVersion();
        }

        // A recognised installer that yields no version falls back to the same file product
        // version that Unknown uses.
        if (AppInstaller != InstallerType.Unknown && appVersion == null)
        {
            Log.Warn($"Failed to retrieve {AppInstaller} installer version ...");
            appVersion = GetFileProductVersion();
        }

        if (appVersion == null)
        {
            appVersion = new Version(2, 0, 0, 0);
            Log.Error($"Defaulting to version {appVersion} as a last resort.");
        }

        _appVersion = appVersion;

        // Short list of key facts in one line so they are reedily available.
        Log.Info($"AppPath: \"{AppPath}\", AppVersion: {AppVersion}, AppInstaller: {AppInstaller}");
    }

    private static Version? GetFileProductVersion()
    {
        var assembly = Assembly.GetEntryAssembly()!;
        FileVersionInfo fileVersionInfo;

        try
        {
            fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        }
        catch (FileNotFoundException e)
        {
            Log.Error("Failed to retrieve file version info from assembly.", e);
            return null;
        }

        try
        {
            return new Version(fileVersionInfo.ProductMajorPart,
                               fileVersionInfo.ProductMinorPart,
                               fileVersionInfo.ProductBuildPart);
        }
        catch (Exception e) when (e is ArgumentException or FormatException or OverflowException)
        {
            Log.Error($"Assembly product version is malformed: {fileVersionInfo.ProductVersion}");
            return null;
        }
    }

    /// <summary>
    /// True only when the registry install location, normalised like AppPath, equals it ignoring
    /// case; a missing value gives false.
    /// </summary>
    private static bool CheckIsMsi()
    {
        Assert.That(!string.IsNullOrWhiteSpace(AppPath), "AppPath is null or whitespace.");

        string? msiInstallPath = GetMsiInstallPath();
        if (string.IsNullOrEmpty(msiInstallPath))
        {
            return false;
        }

        return msiInstallPath.Equals(AppPath, StringComparison.OrdinalIgnoreCase);
    }

    private static string? GetMsiInstallPath()
    {
        // A missing key or value returns null, and so does a recorded folder that no longer exists
        // on disk.
        if (!Registry.LocalMachine.TryGetSubKeyStringValue(MsiRegKeyPath, "InstallLocation", out var installPath))
        {
            return null;
        }

        if (!Directory.Exists(installPath))
        {
            Log.Warn("MSI install path does not exist: " + installPath);
            return null;
        }

        // Trailing separators are trimmed so that "C:\App\" from the registry compares equal to
        // "C:\App" in AppPath.
        return Path.GetFullPath(installPath)
                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static Version? GetMsiVersion()
    {
        Assert.That(AppInstaller == InstallerType.Msi, "AppInstaller is not MSI.");

        // Read the MSI install version written by our installer at install time.
        if (!Registry.LocalMachine.TryGetSubKeyStringValue(MsiRegKeyPath, "InstallVersion", out var versionValue))
        {
            Log.Error("MSI version not found in registry.");
            return null;
        }

        try
        {
            // Version(string) needs two to four dot-separated numbers: "3.4.5" parses, while "3"
            // or "3.x" is rejected and logged.
            return new Version(versionValue);
        }
        catch (Exception e) when (e is ArgumentException or FormatException or OverflowException)
        {
            Log.Error("MSI version is malformed: " + versionValue);
            return null;
        }
    }

    private static bool CheckIsVelopack()
    {
        // Checks one level above the entry assembly's folder: an app at C:\X\current\app.exe
        // counts as Velopack when C:\X\Update.exe exists.
        return File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location).AssertNotNull()).AssertNotNull().FullName, "Update.exe"));
    }

    private static Version? GetVelopackVersion()
    {
        Assert.That(AppInstaller == InstallerType.Velopack, "AppInstaller is not Velopack.");
        Assert.That(!string.IsNullOrWhiteSpace(AppPath), "AppPath is null or whitespace.");

        ChannelManager manager = new (new WindowsVelopackLocator(null, new Log4NetLoggerWrapper()));

        // This is highly unlikely to fail, but if it does, we want to know about it.
        try
        {
            var semver = manager.CurrentVersion();
            if (semver != null)
            {
                // Only major, minor and patch are kept, so prerelease or build labels on the
                // semantic version are not carried over.
                return new Version(semver.Major, semver.Minor, semver.Patch);
            }
        }
        catch (Exception e) when (e is ArgumentException or FormatException or OverflowException)
        {
            // Intentionally empty, but we don't want to fail the entire app if this fails.
            // We check for null semver anyway.
        }

        return null;
    }

    /// <summary>
    /// Returns false when the current user's uninstall DisplayIcon cannot be read, and true
    /// otherwise, whether or not the value had to be rewritten.
    /// </summary>
    internal static bool UpdateVelopackUninstallDisplayIcon()
    {
        Assert.That(AppInstaller == InstallerType.Velopack, "AppInstaller is not Velopack.");

        if (!Registry.CurrentUser.TryGetSubKeyStringValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ElraVan", "DisplayIcon", out string? displayIcon))
        {
            Log.Warn("Detected a Velopack installation but DisplayIcon could not be read.");
            return false;
        }

        string replacementIcon = Path.GetFullPath(Assembly.GetEntryAssembly()!.Location);

        // The value is written only when it differs from the entry assembly's full path (ignoring
        // case), so repeated calls leave a correct entry alone.
        if (!displayIcon.Equals(replacementIcon, StringComparison.OrdinalIgnoreCase))
        {
            Log.Info("Updating display icon for Velopack installation ...");
            Registry.CurrentUser.TrySetSubKeyStringValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ElraVan", "DisplayIcon", replacementIcon);
        }

        return true;
    }

    /// <summary>
    /// Static field initializers run before the static constructor body even though this field is
    /// declared below it, so the path is set when detection reads it. On 64-bit Windows the
    /// WOW6432Node branch is read, which is where 32-bit installers write their machine keys.
    /// </summary>
    private static readonly string MsiRegKeyPath = Environment.Is64BitOperatingSystem
        ? @"Software\WOW6432Node\Lornetec\ElraVan"
        : @"Software\Lornetec\ElraVan";
}
