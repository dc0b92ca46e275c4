using System;

using log4net;
using Microsoft.Win32;

using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Ipc;

namespace Lornetec.Sweeper.UI.Setup;

/// <summary>
/// Creates, removes and checks the per-scope registry entries under Software\Classes for the
/// classic file context-menu entry and the zalderex:// URL scheme; every write and delete goes
/// through the root key of the given scope.
/// </summary>
internal static class WindowsShell
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsShell));

    internal const string ContextMenuFileRegKeyPath = @"Software\Classes\*\shell\LornetecClean";

    internal const string UrlSchemeRegKeyPath = @"Software\Classes\zalderex";

    private const string ContextMenuFileLabel = "Clean with Lornetec";

    private const string UrlSchemeDescription = "URL:ZaldeRex Protocol";

    /// <summary>
    /// With the context menu left out, install removes any file entry already there, so turning the
    /// option off on a reinstall clears it. The URL scheme is registered either way. Every step runs
    /// even after an earlier one fails.
    /// </summary>
    /// <returns><c>true</c>: Success, <c>false</c>: Failure.</returns>
    internal static bool Install(SetupShared.InstallScope scope, bool includeContextMenu)
    {
        var contextMenuSuccess = includeContextMenu
            ? RegisterContextMenuFileEntry(scope)
            : RemoveContextMenuFileEntry(scope);
        var urlSchemeSuccess = RegisterUrlScheme(scope);
        return contextMenuSuccess && urlSchemeSuccess;
    }

    /// <summary>
    /// Under MSI only, per-user entries that duplicate the machine-wide ones are cleared on each
    /// start.
    /// </summary>
    internal static void Startup()
    {
        if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi)
        {
            RemoveRedundantUserEntry("context menu file entry", ContextMenuFileRegKeyPath + @"\command",
                VerifyContextMenuFileEntry, RemoveContextMenuFileEntry);
            RemoveRedundantUserEntry("URL scheme", UrlSchemeRegKeyPath + @"\shell\open\command",
                VerifyUrlScheme, RemoveUrlScheme);
        }
    }

    /// <returns><c>true</c>: Success, <c>false</c>: Failure.</returns>
    internal static bool Uninstall(SetupShared.InstallScope scope)
    {
        // Each removal is stored in its own variable, so every removal runs even when an earlier
        // one fails.
        var contextMenuSuccess = RemoveContextMenuFileEntry(scope);
        var urlSchemeSuccess = RemoveUrlScheme(scope);
        return contextMenuSuccess && urlSchemeSuccess;
    }

    /// <returns><c>true</c>: Registered or already registered, <c>false</c>: Failed.</returns>
    internal static bool RegisterContextMenuFileEntry(SetupShared.InstallScope scope)
    {
        Log.Info($"Registering context menu file entry (Scope: {scope}) ...");

        var rootKey = SetupShared.GetRootRegistryKey(scope);
        RegistryKey entryKey = null, commandKey = null;
        bool attemptedCreate = rootKey.TryOpenOrCreateSubKey(ContextMenuFileRegKeyPath, out entryKey)
            && entryKey.TryOpenOrCreateSubKey("command", out commandKey);
        bool failed = false;

        if (attemptedCreate)
        {
            try
            {
                var exePath = PathExtensions.ExecutablePath;
                entryKey.SetValue(null, ContextMenuFileLabel);
                entryKey.SetValue("Icon", exePath.ToString());
                // Several selected files reach one process as separate arguments.
                entryKey.SetValue("MultiSelectModel", "Player");
                commandKey.SetValue(null, FileCommand());
            }
            catch (Exception ex)
            {
                Log.Error("Exception registering context menu file entry.", ex);
                failed = true;
            }
        }

        commandKey?.Dispose();
        entryKey?.Dispose();

        // Rollback after a partial write, so a half-written menu entry does not stay behind.
        if (failed)
        {
            RemoveContextMenuFileEntry(scope);
        }

        return attemptedCreate && !failed;
    }

    /// <returns><c>true</c>: Removed or not present, <c>false</c>: Failed.</returns>
    internal static bool RemoveContextMenuFileEntry(SetupShared.InstallScope scope)
    {
        Log.Info($"Removing context menu file entry (Scope: {scope}) ...");
        return DeleteTree(scope, ContextMenuFileRegKeyPath);
    }

    /// <summary>
    /// True only when the label, icon and command all match what this executable would write; any
    /// mismatch or read error gives false.
    /// </summary>
    internal static bool VerifyContextMenuFileEntry(SetupShared.InstallScope scope)
    {
        Log.Debug($"Verifying context menu file entry (Scope: {scope}) ...");

        var rootKey = SetupShared.GetRootRegistryKey(scope);
        RegistryKey entryKey = null, commandKey = null;

        try
        {
            return rootKey.TryOpenSubKey(ContextMenuFileRegKeyPath, false, out entryKey)
                && entryKey.TryOpenSubKey("command", false, out commandKey)
                && entryKey.TryGetStringValue(null, out var label) && label == ContextMenuFileLabel
                && entryKey.TryGetStringValue("Icon", out var icon) && (FilePath)icon == PathExtensions.ExecutablePath
                && commandKey.TryGetStringValue(null, out var command) && command == FileCommand();
        }
        catch (Exception ex)
        {
            Log.Error("Exception verifying context menu file entry.", ex);
            return false;
        }
        finally
        {
            commandKey?.Dispose();
            entryKey?.Dispose();
        }
    }

    /// <returns><c>true</c>: Registered or already registered, <c>false</c>: Failed.</returns>
    internal static bool RegisterUrlScheme(SetupShared.InstallScope scope)
    {
        Log.Info($"Registering zalderex URL scheme (Scope: {scope}) ...");

        var rootKey = SetupShared.GetRootRegistryKey(scope);
        RegistryKey schemeKey = null, commandKey = null, iconKey = null;
        bool attemptedCreate = rootKey.TryOpenOrCreateSubKey(UrlSchemeRegKeyPath, out schemeKey)
            && schemeKey.TryOpenOrCreateSubKey(@"shell\open\command", out commandKey)
            && schemeKey.TryOpenOrCreateSubKey("DefaultIcon", out iconKey);
        bool failed = false;

        if (attemptedCreate)
        {
            try
            {
                var exePath = PathExtensions.ExecutablePath;
                schemeKey.SetValue(null, UrlSchemeDescription);
                // An empty "URL Protocol" value is what marks the class as a URL scheme.
                schemeKey.SetValue("URL Protocol", "");
                iconKey.SetValue(null, exePath.ToString());
                commandKey.SetValue(null, FileCommand());
            }
            catch (Exception ex)
            {
                Log.Error("Exception registering zalderex URL scheme.", ex);
                failed = true;
            }
        }

        iconKey?.Dispose();
        commandKey?.Dispose();
        schemeKey?.Dispose();

        if (failed)
        {
            RemoveUrlScheme(scope);
        }

        return attemptedCreate && !failed;
    }

    /// <returns><c>true</c>: Removed or not present, <c>false</c>: Failed.</returns>
    internal static bool RemoveUrlScheme(SetupShared.InstallScope scope)
    {
        Log.Info($"Removing zalderex URL scheme (Scope: {scope}) ...");
        return DeleteTree(scope, UrlSchemeRegKeyPath);
    }

    /// <summary>
    /// True only when the description, URL Protocol marker, icon and command all match what
    /// <see cref="RegisterUrlScheme"/> writes for this executable.
    /// </summary>
    internal static bool VerifyUrlScheme(SetupShared.InstallScope scope)
    {
        Log.Debug($"Verifying zalderex URL scheme (Scope: {scope}) ...");

        var rootKey = SetupShared.GetRootRegistryKey(scope);
        RegistryKey schemeKey = null, commandKey = null, iconKey = null;

        try
        {
            return rootKey.TryOpenSubKey(UrlSchemeRegKeyPath, false, out schemeKey)
                && schemeKey.TryOpenSubKey(@"shell\open\command", false, out commandKey)
                && schemeKey.TryOpenSubKey("DefaultIcon", false, out iconKey)
                && schemeKey.TryGetStringValue(null, out var description) && description == UrlSchemeDescription
                && schemeKey.TryGetStringValue("URL Protocol", out var marker) && string.IsNullOrEmpty(marker)
                && iconKey.TryGetStringValue(null, out var icon) && (FilePath)icon == PathExtensions.ExecutablePath
                && commandKey.TryGetStringValue(null, out var command) && command == FileCommand();
        }
        catch (Exception ex)
        {
            Log.Error("Exception verifying zalderex URL scheme.", ex);
            return false;
        }
        finally
        {
            iconKey?.Dispose();
            commandKey?.Dispose();
            schemeKey?.Dispose();
        }
    }

    /// <summary>
    /// The executable and %1 are each quoted so that paths with spaces reach the program as one
    /// argument each.
    /// </summary>
    private static string FileCommand() => $"\"{PathExtensions.ExecutablePath}\" \"%1\"";

    private static bool DeleteTree(SetupShared.InstallScope scope, string path)
    {
        var rootKey = SetupShared.GetRootRegistryKey(scope);

        try
        {
            // The false argument makes a missing key no error, so removing an entry that is not
            // there still returns true.
            rootKey.DeleteSubKeyTree(path, false);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception deleting registry key: {rootKey.GetShortRootKeyString()}\\{path}", ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Removes the user-scope copy of an entry the MSI registered machine-wide: only when the
    /// machine entry is in place and the user entry runs the same command, or runs an executable
    /// that no longer exists.
    /// </summary>
    private static void RemoveRedundantUserEntry(
        string name,
        string commandKeyPath,
        Func<SetupShared.InstallScope, bool> verify,
        Func<SetupShared.InstallScope, bool> remove)
    {
        if (!verify(SetupShared.InstallScope.Machine))
        {
            return;
        }

        var machineCmd = ReadCommand(SetupShared.InstallScope.Machine, commandKeyPath);
        var userCmd = ReadCommand(SetupShared.InstallScope.User, commandKeyPath);
        if (userCmd is null)
        {
            return;
        }

        if (machineCmd != userCmd)
        {
            // Remove if the executable is gone (eg. uninstalled a development build)
            if (ProtocolHandlerCommand.IsExecutableMissing(userCmd))
            {
                Log.Info($"Removing stale user {name} (target missing): {userCmd}");
                remove(SetupShared.InstallScope.User);
            }
            else
            {
                Log.Warn($"Not removing user {name} as command is different: {userCmd}");
            }

            return;
        }

        Log.Info($"Removing redundant {name} (Scope: {SetupShared.InstallScope.User}) ...");
        remove(SetupShared.InstallScope.User);
    }

    private static string ReadCommand(SetupShared.InstallScope scope, string commandKeyPath) =>
        SetupShared.GetRootRegistryKey(scope).TryGetSubKeyStringValue(commandKeyPath, out string value) ? value : null;
}
