/*
 * Install and Uninstall drive the per-scope registry work: each calls one register or remove
 * helper per shell item and ANDs the results, so one failed item makes the whole call return
 * false. Register helpers open or create the keys, write the values, close the keys and, when a
 * write throws, delete the whole entry tree again. Remove helpers delete the tree and treat a
 * missing key as success. Verify helpers reopen the keys read-only and compare each value with
 * what registration writes for the running executable. On MSI installs, Startup uses the verify
 * helpers and command readers to delete user-scope copies that duplicate machine-scope entries or
 * outlive their executable.
 */
using System;
using System.IO;
using System.Linq;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Ipc;
using log4net;
using log4net.Core;
using Microsoft.Win32;

namespace Lornetec.CompareTool.Setup
{
    /// <summary>
    /// Creates, removes and checks the per-scope registry entries under Software\Classes for the
    /// folder and file context menus, the lornetec URL protocol and the .lornetec extension; every
    /// write and delete goes through the root key of the given scope.
    /// </summary>
    internal static class WindowsShell
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsShell));

        /// <summary>
        /// These paths are shared by registration, removal, verification and the command reader, so
        /// changing one here moves all of them together.
        /// </summary>
        public const string ContextMenuFileRegKeyPath = @"Software\Classes\*\shell\Lornetec";
        public const string ContextMenuQuickRegKeyPath = @"Software\Classes\*\shell\LornetecQuick";

        /// <returns><c>true</c>: Success, <c>false</c>: Failure.</returns>
        internal static bool Install(SetupShared.InstallScope scope, bool includeClassicContextMenu)
        {
            // Starts true, so the .lornetec step counts as success when its feature flag is off
            // and the step is skipped.
            bool pdfExtensionSuccess = true;
            bool contextMenuDirectoryEntrySuccess, contextMenuFileEntrySuccess;
            // When the classic menu is excluded, the directory entry and both file entries are
            // removed instead. An install without the classic menu therefore also clears entries
            // left by one that had it.
            if (includeClassicContextMenu)
            {
                // Directory and file registration both run, and neither depends on the other's
                // result.
                contextMenuDirectoryEntrySuccess = RegisterContextMenuDirectoryEntry(scope);
                contextMenuFileEntrySuccess = RegisterContextMenuFileEntry(scope);
            }
            else
            {
                contextMenuDirectoryEntrySuccess = RemoveContextMenuDirectoryEntry(scope);
                // The && short-circuits: if removing the classic entry fails, the quick entry is
                // not attempted and the result is false.
                contextMenuFileEntrySuccess =
                    RemoveContextMenuFileEntry(scope, ContextMenuFileRegKeyPath) &&
                    RemoveContextMenuFileEntry(scope, ContextMenuQuickRegKeyPath);
            }
            // The URL scheme is registered whatever the context menu option is, and even when
            // earlier steps failed.
            var urlSchemeSuccess = RegisterLornetecUrlScheme(scope);
            if (Configuration.FeatureConfigurationRegistry.LornetecProjectFileExtensionEnabled.Value)
            {
                pdfExtensionSuccess = RegisterLornetecFileExtension(scope);
            }
            // Every step has already run, so this line only reports whether all of them succeeded.
            return contextMenuDirectoryEntrySuccess && contextMenuFileEntrySuccess && urlSchemeSuccess && pdfExtensionSuccess;
        }

        internal static void Startup()
        {
            // Only MSI installs prune user-scope entries. Each pruning helper repeats this check,
            // so it can also be called on its own.
            if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi)
            {
                RemoveRedundantContextMenuDirectoryEntry();
                RemoveRedundantContextMenuFileEntry();
                RemoveRedundantLornetecUrlScheme();
            }
        }

        /// <returns><c>true</c>: Success, <c>false</c>: Failure.</returns>
        internal static bool Uninstall(SetupShared.InstallScope scope)
        {
            // Each removal result is stored before the results are combined, so every removal runs
            // even when an earlier one fails, unlike the short-circuited removal in Install.
            var contextMenuDirectoryEntrySuccess = RemoveContextMenuDirectoryEntry(scope);
            var classicContextMenuFileEntrySuccess = RemoveContextMenuFileEntry(scope, ContextMenuFileRegKeyPath);
            var quickContextMenuFileEntrySuccess = RemoveContextMenuFileEntry(scope, ContextMenuQuickRegKeyPath);
            var urlSchemeSuccess = RemoveLornetecUrlScheme(scope);
            // The .lornetec extension is removed even when the feature flag that controls its
            // registration is off.
            var projectFileSuccess = RemoveLornetecFileExtension(scope);
            return contextMenuDirectoryEntrySuccess && classicContextMenuFileEntrySuccess
                && quickContextMenuFileEntrySuccess && urlSchemeSuccess && projectFileSuccess;
        }

        /// <summary>
        /// Reads the default value of the directory entry's command subkey, or null when it cannot
        /// be read; RemoveRedundantContextMenuDirectoryEntry compares these strings across scopes.
        /// </summary>
        private static string GetContextMenuDirectoryEntryCommand(SetupShared.InstallScope scope)
        {
            var rootKey = scope.GetRootRegistryKey();
            var path = Path.Combine(@"Software\Classes\Directory\shell\Lornetec", @"command");
            return rootKey.TryGetSubKeyStringValue(path, out string value) ? value : null;
        }

        /// <returns><c>true</c>: Registered or already registered, <c>false</c>: Failed.</returns>
        internal static bool RegisterContextMenuDirectoryEntry(SetupShared.InstallScope scope)
        {
            Log.Info($"Registering context menu directory entry (Scope: {scope}) ...");

            // attemptedCreate records that both keys were opened or created, and failed records
            // that a value write threw. If only the parent key is obtained, nothing is written, no
            // rollback runs and false is returned, while the parent key stays in place.
            bool attemptedCreate = false;
            bool failed = false;

            var rootKey = scope.GetRootRegistryKey();
            RegistryKey dirCommandKey = null;

            // The command subkey is opened only once the parent key exists, because the && stops
            // at the first failure.
            if (rootKey.TryOpenOrCreateSubKey(@"Software\Classes\Directory\shell\Lornetec",
                    out var dirKey)
                && dirKey.TryOpenOrCreateSubKey("command", out dirCommandKey))
            {
                attemptedCreate = true;
            }

            if (attemptedCreate)
            {
                try
                {
                    // The command quotes both the executable path and %1, so a path containing
                    // spaces stays a single argument.
                    var exePath = PathExtensions.ExecutablePath;
                    dirKey.SetValue(null, "Start Lornetec");
                    dirKey.SetValue("Icon", exePath);
                    dirCommandKey.SetValue(null, $"\"{exePath}\" \"%1\"");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception registering context menu directory entry.", ex);
                    failed = true;
                }
            }

            // Handles are closed before any rollback, so the tree deletion below runs with none of
            // this method's keys still open.
            dirCommandKey?.Dispose();
            dirKey?.Dispose();

            if (failed)
            {
                // Rollback deletes the whole entry tree, including values written before the
                // throw. Its own result is ignored, and the method still returns false.
                RemoveContextMenuDirectoryEntry(scope);
            }

            return attemptedCreate && !failed;
        }

        /// <returns><c>true</c>: Removed or not present, <c>false</c>: Failed.</returns>
        internal static bool RemoveContextMenuDirectoryEntry(SetupShared.InstallScope scope)
        {
            Log.Info($"Removing context menu directory entry (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            try
            {
                // The false argument makes a missing key a no-op rather than an exception, so
                // removing an entry that was never registered succeeds.
                rootKey.DeleteSubKeyTree(@"Software\Classes\Directory\shell\Lornetec", false);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception deleting registry key: {rootKey.GetShortRootKeyString()}\\Software\\Classes\\Directory\\shell\\Lornetec", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decision trace: the machine entry must verify for this executable and the user command
        /// must exist. If the user command equals the machine command, the user entry is a
        /// duplicate and is deleted. If the commands differ, for example a user command pointing at
        /// A.exe and a machine command at B.exe, the user entry is deleted only when A.exe is
        /// missing; otherwise it is kept and a warning is logged.
        /// </summary>
        internal static void RemoveRedundantContextMenuDirectoryEntry()
        {
            // Only applicable to MSI install
            if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi)
                return;

            // If machine context menu directory entry doesn't exist for this version, just ignore
            if (!VerifyContextMenuDirectoryEntry(SetupShared.InstallScope.Machine))
                return;

            // Read after verification succeeded, so this holds the exact command that registration
            // writes for the running executable.
            var machineCmd = GetContextMenuDirectoryEntryCommand(SetupShared.InstallScope.Machine);

            // Redundant entry (User) must exist
            string redundantCmd = GetContextMenuDirectoryEntryCommand(SetupShared.InstallScope.User);
            if (redundantCmd is null)
                return;

            // If not using the same executable path, don't remove it
            if (machineCmd != redundantCmd)
            {
                // Remove if the executable is gone (eg. uninstalled a development build)
                if (ProtocolHandlerCommand.IsExecutableMissing(redundantCmd))
                {
                    Log.Info($"Removing stale user context menu directory entry (target missing): {redundantCmd}");
                    // The removal result is not checked, because pruning returns nothing to its
                    // caller.
                    RemoveContextMenuDirectoryEntry(SetupShared.InstallScope.User);
                }
                else
                {
                    Log.Warn($"Not removing user context menu directory entry as command is different: {redundantCmd}");
                }
                return;
            }

            // Remove the redundant entry
            Log.Info($"Removing redundant context menu directory entry (Scope: {SetupShared.InstallScope.User}) ...");
            RemoveContextMenuDirectoryEntry(SetupShared.InstallScope.User);
        }

        /// <summary>
        /// Returns true only when both keys open read-only and the label, icon and command match
        /// what RegisterContextMenuDirectoryEntry writes for the running executable. A read that
        /// throws also yields false.
        /// </summary>
        internal static bool VerifyContextMenuDirectoryEntry(SetupShared.InstallScope scope)
        {
            Log.Debug($"Verifying context menu directory entry (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            RegistryKey dirKey = null, dirCommandKey = null;

            try
            {
                if (!rootKey.TryOpenSubKey(@"Software\Classes\Directory\shell\Lornetec", false, out dirKey))
                {
                    return false;
                }

                if (!dirKey.TryOpenSubKey("command", false, out dirCommandKey))
                {
                    return false;
                }

                if (!dirKey.TryGetStringValue(null, out var defaultValue)
                    || defaultValue != "Start Lornetec")
                {
                    return false;
                }

                // The icon is compared as FilePath values, while the label and command are
                // compared as exact strings, so a command written for a different executable path
                // fails verification.
                if (!dirKey.TryGetStringValue("Icon", out var iconValue)
                    || (FilePath) iconValue != PathExtensions.ExecutablePath)
                {
                    return false;
                }

                if (!dirCommandKey.TryGetStringValue(null, out var commandValue)
                    || commandValue != $"\"{PathExtensions.ExecutablePath}\" \"%1\"")
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception verifying context menu directory entry.", ex);
                return false;
            }
            finally
            {
                // The finally closes whichever keys were opened, on every early return as well as
                // on success.
                dirCommandKey?.Dispose();
                dirKey?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reads only the classic file entry's command; the quick entry is never read here.
        /// </summary>
        private static string GetContextMenuFileEntryCommand(SetupShared.InstallScope scope)
        {
            var rootKey = scope.GetRootRegistryKey();
            var path = Path.Combine(ContextMenuFileRegKeyPath, @"command");
            return rootKey.TryGetSubKeyStringValue(path, out string value) ? value : null;
        }

        /// <summary>
        /// The quick entry is registered only if the classic one succeeded. If the quick one then
        /// fails, the classic entry stays registered while the method returns false.
        /// </summary>
        internal static bool RegisterContextMenuFileEntry(SetupShared.InstallScope scope) =>
            RegisterContextMenuCore(scope, "Compare in Lornetec", ContextMenuFileRegKeyPath)
            && RegisterContextMenuCore(scope, "1-Click in Lornetec", ContextMenuQuickRegKeyPath, extraParam: "-run");

        /// <summary>
        /// Shared writer for both file entries: entryRegKeyPath picks both the key that is written
        /// and the rollback target, and extraParam is inserted before %1.
        /// </summary>
        private static bool RegisterContextMenuCore(SetupShared.InstallScope scope, string label,
            string entryRegKeyPath, string extraParam = "")
        {
            Log.Info($"Registering context menu file entry (Scope: {scope}) ...");

            bool attemptedCreate = false;
            bool failed = false;

            var rootKey = scope.GetRootRegistryKey();
            RegistryKey entryCommandKey = null;

            if (rootKey.TryOpenOrCreateSubKey(entryRegKeyPath, out var entryKey)
                && entryKey.TryOpenOrCreateSubKey("command", out entryCommandKey))
            {
                attemptedCreate = true;
            }

            if (attemptedCreate)
            {
                try
                {
                    var exePath = PathExtensions.ExecutablePath;
                    entryKey.SetValue(null, label);
                    entryKey.SetValue("Icon", exePath);
                    entryKey.SetValue("MultiSelectModel", "Player");
                    // With extraParam "-run", the command is the quoted executable path, then
                    // -run, then quoted %1. With the default empty value, the command is the
                    // quoted path followed by quoted %1, with only a single space between them.
                    var command = $"\"{exePath}\" {(string.IsNullOrWhiteSpace(extraParam) ? "" : extraParam + " ")}\"%1\"";
                    entryCommandKey.SetValue(null, command);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception registering context menu file entry.", ex);
                    failed = true;
                }
            }

            entryCommandKey?.Dispose();
            entryKey?.Dispose();

            if (failed)
            {
                // Only this entry's own key tree is deleted, so a failed quick entry leaves the
                // classic entry registered.
                RemoveContextMenuFileEntry(scope, entryRegKeyPath);
            }

            return attemptedCreate && !failed;
        }

        /// <summary>
        /// Deletes the one file entry tree named by entryRegKeyPath. A missing key counts as
        /// success, and a deletion that throws returns false.
        /// </summary>
        internal static bool RemoveContextMenuFileEntry(SetupShared.InstallScope scope, string entryRegKeyPath)
        {
            Log.Info($"Removing context menu file entry (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            try
            {
                rootKey.DeleteSubKeyTree(entryRegKeyPath, false);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception deleting registry key: {rootKey.GetShortRootKeyString()}\\{entryRegKeyPath}", ex);
                return false;
            }

            return true;
        }

        internal static void RemoveRedundantContextMenuFileEntry()
        {
            // Only applicable to MSI install
            if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi)
                return;

            // If machine context menu file entry doesn't exist for this version, just ignore
            if (!VerifyContextMenuFileEntry(SetupShared.InstallScope.Machine))
                return;

            // Only the classic entry decides here: its machine verification and its command
            // comparison govern the removal of both user-scope entries, classic and quick.
            var machineCmd = GetContextMenuFileEntryCommand(SetupShared.InstallScope.Machine);

            // Redundant entry (User) must exist
            var redundantCmd = GetContextMenuFileEntryCommand(SetupShared.InstallScope.User);
            if (redundantCmd is null)
                return;

            // If not using the same executable path, don't remove it
            if (machineCmd != redundantCmd)
            {
                // Remove if the executable is gone (eg. uninstalled a development build)
                if (ProtocolHandlerCommand.IsExecutableMissing(redundantCmd))
                {
                    Log.Info($"Removing stale user context menu file entry (target missing): {redundantCmd}");
                    RemoveUserContextMenuFileEntries();
                }
                else
                {
                    Log.Warn($"Not removing user context menu file entry as command is different: {redundantCmd}");
                }
                return;
            }

            // Remove the redundant entry
            Log.Info($"Removing redundant context menu file entry (Scope: {SetupShared.InstallScope.User}) ...");
            RemoveUserContextMenuFileEntries();
        }

        /// <summary>
        /// Both removal results are discarded, and a failure on the classic entry does not stop the
        /// quick one.
        /// </summary>
        private static void RemoveUserContextMenuFileEntries()
        {
            RemoveContextMenuFileEntry(SetupShared.InstallScope.User, ContextMenuFileRegKeyPath);
            RemoveContextMenuFileEntry(SetupShared.InstallScope.User, ContextMenuQuickRegKeyPath);
        }

        /// <summary>
        /// Checks only the classic entry, expecting its label and a command with no extra parameter
        /// between the executable path and %1.
        /// </summary>
        internal static bool VerifyContextMenuFileEntry(SetupShared.InstallScope scope)
        {
            Log.Debug($"Verifying context menu file entry (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            RegistryKey entryKey = null, entryCommandKey = null;

            try
            {
                if (!rootKey.TryOpenSubKey(ContextMenuFileRegKeyPath, false, out entryKey))
                {
                    return false;
                }

                if (!entryKey.TryOpenSubKey("command", false, out entryCommandKey))
                {
                    return false;
                }

                if (!entryKey.TryGetStringValue(null, out var defaultValue)
                    || defaultValue != "Compare in Lornetec")
                {
                    return false;
                }

                if (!entryKey.TryGetStringValue("Icon", out var iconValue)
                    || (FilePath)iconValue != PathExtensions.ExecutablePath)
                {
                    return false;
                }

                // MultiSelectModel must also read Player, matching what RegisterContextMenuCore
                // writes.
                if (!entryKey.TryGetStringValue("MultiSelectModel", out var multiSelectModelValue)
                    || multiSelectModelValue != "Player")
                {
                    return false;
                }

                if (!entryCommandKey.TryGetStringValue(null, out var commandValue)
                    || commandValue != $"\"{PathExtensions.ExecutablePath}\" \"%1\"")
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception verifying context menu file entry.", ex);
                return false;
            }
            finally
            {
                entryCommandKey?.Dispose();
                entryKey?.Dispose();
            }

            return true;
        }

        /// <returns><c>true</c>: Registered or already registered, <c>false</c>: Failed.</returns>
        internal static bool RegisterLornetecFileExtension(SetupShared.InstallScope scope)
        {
            Log.Info($"Registering .lornetec file extension (Scope: {scope}) ...");

            // Uses the same open or create, write, close and roll-back sequence as the other
            // register methods, applied to the .lornetec key and its OpenWithProgids subkey.
            bool attemptedCreate = false;
            bool failed = false;

            var rootKey = scope.GetRootRegistryKey();
            RegistryKey extProgidsKey = null;

            if (rootKey.TryOpenOrCreateSubKey(@"Software\Classes\.lornetec", out var extKey)
                && extKey.TryOpenOrCreateSubKey(@"OpenWithProgids", out extProgidsKey))
            {
                attemptedCreate = true;
            }

            if (attemptedCreate)
            {
                try
                {
                    extKey.SetValue(null, "Lornetec");
                    // An empty value named after the lornetec class lists it under OpenWithProgids
                    // for this extension.
                    extProgidsKey.SetValue("lornetec", "");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception registering .lornetec file extension.", ex);
                    failed = true;
                }
            }

            extProgidsKey?.Dispose();
            extKey?.Dispose();

            if (failed)
            {
                RemoveLornetecFileExtension(scope);
            }

            return attemptedCreate && !failed;
        }

        /// <returns><c>true</c>: Removed or not present, <c>false</c>: Failed.</returns>
        internal static bool RemoveLornetecFileExtension(SetupShared.InstallScope scope)
        {
            Log.Info($"Removing .lornetec file extension (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            try
            {
                // A missing key is not an error here either, so Uninstall succeeds where the
                // extension was never registered.
                rootKey.DeleteSubKeyTree(@"Software\Classes\.lornetec", false);
            }
            catch (Exception ex)
            {
                Log.Error($@"Exception deleting registry key: {scope}\Software\Classes\.lornetec", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when Classes cannot be opened for writing or a value write throws. An
        /// extension whose OpenWithProgids key cannot be opened or created is skipped without
        /// changing the result.
        /// </summary>
        internal static bool RegisterSupportedFileExtensions(SetupShared.InstallScope scope)
        {
            Log.Info($"Registering supported file extensions (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            if (!rootKey.TryOpenSubKey(@"Software\Classes", true, out var classesKey))
                return false;

            bool success = true;

            // ToArray takes a snapshot before the loop, and a failing extension does not stop the
            // remaining ones.
            foreach (string ext in FileExtensions.SupportedDocumentExtensions.ToArray())
            {
                // Only the lornetec value is added under OpenWithProgids; existing defaults for
                // these extensions are not changed.
                if (classesKey.TryOpenOrCreateSubKey($@".{ext}\OpenWithProgids", out var extProgidsKey))
                {
                    try
                    {
                        extProgidsKey.SetValue("lornetec", "");
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Exception registering .{ext} file extension.", ex);
                        success = false;
                    }
                    finally
                    {
                        extProgidsKey.Dispose();
                    }
                }
            }

            // Writes Position=Top on the lornetec class's shell key; if that key cannot be opened
            // or created, this step is skipped without affecting success.
            if (classesKey.TryOpenOrCreateSubKey(@"lornetec\shell", out var shellKey))
            {
                try
                {
                    shellKey.SetValue("Position", "Top");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception setting context menu verb position.", ex);
                    success = false;
                }
                finally
                {
                    shellKey.Dispose();
                }
            }

            // Classes is closed only after both sections have run, because every subkey above is
            // opened relative to it.
            classesKey.Dispose();

            return success;
        }

        /// <summary>
        /// Reads the open command of the lornetec class, or null if it cannot be read, so user and
        /// machine scopes can be compared.
        /// </summary>
        private static string GetLornetecUrlSchemeCommand(SetupShared.InstallScope scope)
        {
            var rootKey = scope.GetRootRegistryKey();
            var path = Path.Combine(@"Software\Classes\lornetec", @"shell\open\command");
            return rootKey.TryGetSubKeyStringValue(path, out string value) ? value : null;
        }

        /// <returns><c>true</c>: Registered or already registered, <c>false</c>: Failed.</returns>
        internal static bool RegisterLornetecUrlScheme(SetupShared.InstallScope scope)
        {
            Log.Info($"Registering Lornetec URL scheme (Scope: {scope}) ...");

            // Four keys are needed. If any open or create fails, no values are written and false
            // is returned, though keys already created stay in place.
            bool attemptedCreate = false;
            bool failed = false;

            var rootKey = scope.GetRootRegistryKey();
            RegistryKey appProperties = null, openKey = null, iconKey = null;

            if (rootKey.TryOpenOrCreateSubKey(@"Software\Classes\lornetec", out var mainKey)
                && mainKey.TryOpenOrCreateSubKey(@"Application", out appProperties)
                && mainKey.TryOpenOrCreateSubKey(@"shell\open\command", out openKey)
                && mainKey.TryOpenOrCreateSubKey(@"DefaultIcon", out iconKey))
            {
                attemptedCreate = true;
            }

            if (attemptedCreate)
            {
                try
                {
                    var exePath = PathExtensions.ExecutablePath;
                    mainKey.SetValue(null, "URL:Lornetec Protocol");
                    // URL Protocol is written as an empty string, and VerifyLornetecUrlScheme
                    // rejects any non-empty value here.
                    mainKey.SetValue("URL Protocol", "");
                    appProperties.SetValue("ApplicationName", "Lornetec");
                    appProperties.SetValue("ApplicationCompany", "Lornetec");
                    appProperties.SetValue("ApplicationDescription", "Compare documents");
                    appProperties.SetValue("ApplicationIcon", exePath);
                    // Removes any default value from the Application key; the false argument keeps
                    // a missing value from throwing.
                    appProperties.DeleteValue(string.Empty, false);
                    openKey.SetValue(null, $"\"{exePath}\" \"%1\"");
                    iconKey.SetValue(null, exePath);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception registering Lornetec URL scheme.", ex);
                    failed = true;
                }
            }

            // All four handles are closed before the rollback below deletes the whole lornetec
            // tree.
            appProperties?.Dispose();
            openKey?.Dispose();
            iconKey?.Dispose();
            mainKey?.Dispose();

            if (failed)
            {
                RemoveLornetecUrlScheme(scope);
            }

            return attemptedCreate && !failed;
        }

        /// <returns><c>true</c>: Removed or not present, <c>false</c>: Failed.</returns>
        internal static bool RemoveLornetecUrlScheme(SetupShared.InstallScope scope)
        {
            Log.Info($"Removing Lornetec URL scheme (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            try
            {
                // Deleting the lornetec class tree also removes its Application,
                // shell\open\command and DefaultIcon subkeys.
                rootKey.DeleteSubKeyTree(@"Software\Classes\lornetec", false);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception deleting registry key: {rootKey.GetShortRootKeyString()}\\Software\\Classes\\lornetec", ex);
                return false;
            }

            return true;
        }

        internal static void RemoveRedundantLornetecUrlScheme()
        {
            // Only applicable to MSI install
            if (AppInstall.AppInstaller != AppInstall.InstallerType.Msi)
                return;

            // If machine Lornetec URL scheme doesn't exist for this version, just ignore
            if(!VerifyLornetecUrlScheme(SetupShared.InstallScope.Machine).Item1)
                return;

            // Uses the same decision as the other pruners, keyed on the open command: the user
            // scheme is removed when it duplicates the machine command or when its executable is
            // missing. Only the boolean of the machine verification is used above; its message is
            // ignored.
            var machineCmd = GetLornetecUrlSchemeCommand(SetupShared.InstallScope.Machine);

            // Redundant scheme (User) must exist
            string redundantCmd = GetLornetecUrlSchemeCommand(SetupShared.InstallScope.User);
            if (redundantCmd is null)
                return;

            // If not using the same executable path, don't remove it
            if (machineCmd != redundantCmd)
            {
                // Remove if the executable is gone (eg. uninstalled a development build)
                if (ProtocolHandlerCommand.IsExecutableMissing(redundantCmd))
                {
                    Log.Info($"Removing stale user Lornetec URL scheme (target missing): {redundantCmd}");
                    RemoveLornetecUrlScheme(SetupShared.InstallScope.User);
                }
                else
                {
                    Log.Warn($"Not removing user Lornetec URL scheme as command is different: {redundantCmd}");
                }
                return;
            }

            // Remove the redundant scheme
            Log.Info($"Removing redundant Lornetec URL scheme (Scope: {SetupShared.InstallScope.User}) ...");
            RemoveLornetecUrlScheme(SetupShared.InstallScope.User);
        }

        /// <summary>
        /// Returns (true, null) only when every key and value matches what
        /// RegisterLornetecUrlScheme writes for this executable; every failure, read errors
        /// included, returns the same message.
        /// </summary>
        internal static (bool, string) VerifyLornetecUrlScheme(SetupShared.InstallScope scope)
        {
            Log.Info($"Verifying Lornetec URL scheme (Scope: {scope}) ...");

            var rootKey = scope.GetRootRegistryKey();

            // Keys are opened read-only in the order main, Application, open command, DefaultIcon.
            // The first missing key returns false, and finally closes whichever keys were opened.
            RegistryKey mainKey = null, appProperties = null, openKey = null, iconKey = null;

            try
            {
                if (!rootKey.TryOpenSubKey(@"Software\Classes\lornetec", false, out mainKey))
                    return (false, "Lornetec URL scheme is not registered.");

                if (!mainKey.TryOpenSubKey(@"Application", false, out appProperties))
                    return (false, "Lornetec URL scheme is not registered.");

                if (!mainKey.TryOpenSubKey(@"shell\open\command", false, out openKey))
                    return (false, "Lornetec URL scheme is not registered.");

                if (!mainKey.TryOpenSubKey(@"DefaultIcon", false, out iconKey))
                    return (false, "Lornetec URL scheme is not registered.");

                if (!mainKey.TryGetStringValue(null, out string mainValue)
                    || mainValue != "URL:Lornetec Protocol")
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                // URL Protocol must exist and be empty: an empty string passes, and any text
                // fails.
                if (!mainKey.TryGetStringValue("URL Protocol", out string urlProtocolValue)
                    || !string.IsNullOrEmpty(urlProtocolValue))
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                if (!appProperties.TryGetStringValue("ApplicationName", out string applicationNameValue)
                    || applicationNameValue != "Lornetec")
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                if (!appProperties.TryGetStringValue("ApplicationCompany", out string applicationRegistrarValue)
                    || applicationRegistrarValue != "Lornetec")
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                if (!appProperties.TryGetStringValue("ApplicationDescription", out string applicationDescriptionValue)
                    || applicationDescriptionValue != "Compare documents")
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                // Icon paths are compared as FilePath values, whereas the open command must equal
                // the exact string written at registration, quotes included.
                if (!appProperties.TryGetStringValue("ApplicationIcon", out string applicationIconValue)
                    || (FilePath)applicationIconValue != PathExtensions.ExecutablePath)
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                if (!openKey.TryGetStringValue(null, out string openValue)
                    || openValue != $"\"{PathExtensions.ExecutablePath}\" \"%1\"")
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }

                if (!iconKey.TryGetStringValue(null, out string iconValue)
                    || (FilePath)iconValue != PathExtensions.ExecutablePath)
                {
                    return (false, "Lornetec URL scheme is not registered.");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception verifying Lornetec URL scheme.", ex);
                return (false, "Lornetec URL scheme is not registered.");
            }
            finally
            {
                appProperties?.Dispose();
                openKey?.Dispose();
                iconKey?.Dispose();
                mainKey?.Dispose();
            }
            
            return (true, null);
        }
    }
}
