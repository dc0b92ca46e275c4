/*
 * Runs the context-menu install or removal requested on the component-initialization command line
 * and turns the outcome into a process exit code: 0 for success, 1 for any failure. HandleParams
 * routes to Install or Uninstall with the matching InstallScope. Both refuse machine scope without
 * administrator rights, call WindowsShell, log the result and pass unexpected exceptions to the
 * shared exception handler. A per-user removal also clears the user's shell-extension
 * registrations and, when the Windows 11 package was present, resets the stored choice to remove
 * the default menu.
 */
using System;

using log4net;

using Lornetec.Sweeper.UI.CommandLineOptions;
using Lornetec.Sweeper.UI.Settings;

using ShellExtensionUninstaller = Lornetec.Setup.ShellExtension.ShellExtensionUninstaller;
using InstallScope = Lornetec.Sweeper.UI.Setup.SetupShared.InstallScope;

namespace Lornetec.Sweeper.UI.Setup
{
    /// <summary>
    /// Handles the context-menu parameters <c>--initialize=User|Machine</c> and
    /// <c>--cleanup-init=User|Machine</c> during component initialization.
    /// </summary>
    internal static class CleanInitializationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CleanInitializationHelper));

        /// <summary>
        /// Handle <c>--initialize</c> or <c>--cleanup-init</c> during component initialization.
        /// </summary>
        /// <returns>Exit code: 0 success, 1 failure.</returns>
        internal static int HandleParams(ComponentInitializationOptions options)
        {
            // Initialize is checked first, so if both options are set only the install runs.
            // Scope.System maps to InstallScope.Machine, and any other value falls through to the
            // next switch.
            switch (options.Initialize)
            {
                case Scope.User:
                    return Install(InstallScope.User);
                case Scope.System:
                    return Install(InstallScope.Machine);
            }

            switch (options.CleanupInit)
            {
                case Scope.User:
                    return Uninstall(InstallScope.User);
                case Scope.System:
                    return Uninstall(InstallScope.Machine);
            }

            Log.Error("Component initialization requested without an initialize or cleanup-init action.");
            return 1;
        }

        private static int Install(InstallScope scope)
        {
            if (scope == InstallScope.Machine && !SetupShared.HasAdministratorRole())
            {
                Log.Error("Requested system installation but not running with administrator privileges.");
                return 1;
            }

            try
            {
                // Machine scope always installs the sub-keys; user scope installs them only while
                // UserRemovedDefaultContextMenu is false.
                bool installSubkeys = scope != InstallScope.User
                    || !SweeperSetupSettings.UserRemovedDefaultContextMenu.Value;

                bool shellSuccess =
                    WindowsShell.Install(scope, installSubkeys);
                LogResult("Windows Shell", "installed", shellSuccess);

                return shellSuccess
                    ? 0
                    : 1;
            }
            catch (Exception e)
            {
                Log.Error($"Unexpected error while running install functions (Scope: {scope}).", e);

                Lornetec.ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(e);
                return 1;
            }
        }

        private static int Uninstall(InstallScope scope)
        {
            if (scope == InstallScope.Machine && !SetupShared.HasAdministratorRole())
            {
                Log.Error("Requested system uninstallation but not running with administrator privileges.");
                return 1;
            }

            try
            {
                bool shellSuccess = WindowsShell.Uninstall(scope);
                LogResult("Windows Shell", "removed", shellSuccess);

                return shellSuccess
                    ? 0
                    : 1;
            }
            catch (Exception e)
            {
                Log.Error($"Unexpected error while running uninstall functions (Scope: {scope}).", e);

                Lornetec.ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(e);
                return 1;
            }
            finally
            {
                // A per-user cleanup also drops the per-user context-menu state.
                if (scope == InstallScope.User)
                {
                    // This finally block runs for user scope whether the shell removal succeeded,
                    // failed or threw.
                    RemovePerUserContextMenuState();
                }
            }
        }

        // Removes the current user's shell-extension registrations and, when the
        // Win11 package is present, resets the user-removed memory.
        private static void RemovePerUserContextMenuState()
        {
            // Presence is probed before RemoveForCurrentUser runs, so the result reflects the
            // package as it was before removal. The probe returns false instead of throwing when
            // both of its methods fail.
            bool package = ContextMenuState.Win11PackagesPresentForUser();

            ShellExtensionUninstaller.RemoveForCurrentUser(Log);

            if (!package)
            {
                return;
            }

            try
            {
                // A failure to write the setting only logs a warning, so the uninstall exit code
                // is not affected.
                SweeperSetupSettings.UserRemovedDefaultContextMenu.Value = false;
            }
            catch (Exception e)
            {
                Log.Warn("Failed to reset UserRemovedDefaultContextMenu during uninstall", e);
            }
        }

        /// <summary>
        /// Produces, for example, "Windows Shell successfully installed." at Info level or "Windows
        /// Shell was NOT removed." at Error level.
        /// </summary>
        private static void LogResult(string componentName, string action, bool succeeded)
        {
            if (succeeded)
            {
                Log.Info($"{componentName} successfully {action}.");
            }
            else
            {
                Log.Error($"{componentName} was NOT {action}.");
            }
        }
    }
}
