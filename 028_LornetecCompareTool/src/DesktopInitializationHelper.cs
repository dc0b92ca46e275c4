/*
 * Runs desktop component setup chosen by command-line options: an initialize scope installs the
 * Windows Shell integration, the Office add-in and, when enabled, iManage session token caching,
 * while a cleanup scope uninstalls them. Machine scope needs the administrator role; without it
 * the request is logged and skipped. Unexpected exceptions are logged and passed to
 * ExceptionsPubSub rather than rethrown. Startup runs the per-launch hooks of the same components,
 * and a user-scope uninstall also clears per-user context menu packages.
 */
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Setup;
using Lornetec.CompareTool.Updater;
using Lornetec.ExceptionHandling;
using Lornetec.Setup.ShellExtension;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using WindowsUtils = Lornetec.CompareTool.Updater.WindowsUtils;

namespace Lornetec.CompareTool;

internal static class DesktopInitializationHelper
{
    private static readonly log4net.ILog Log
        = log4net.LogManager.GetLogger(typeof(DesktopInitializationHelper));

    /// <summary>
    /// Initialize is checked first and each matched case returns, so when both options are set only
    /// the install runs; when both are null nothing happens.
    /// </summary>
    internal static void HandleParams(ComponentInitializationOptions options)
    {
        switch (options.Initialize)
        {
            case Scope.User:
                Install(SetupShared.InstallScope.User);
                return;
            case Scope.System:
                Install(SetupShared.InstallScope.Machine);
                return;
            case null:
                break;
            default:
                throw new InvalidCaseException(options.Initialize);
        }

        switch (options.CleanupInit)
        {
            case Scope.User:
                Uninstall(SetupShared.InstallScope.User);
                return;
            case Scope.System:
                Uninstall(SetupShared.InstallScope.Machine);
                return;
            case null:
                break;
            default:
                throw new InvalidCaseException(options.CleanupInit);
        }
    }

    private static void Install(SetupShared.InstallScope scope)
    {
        if (scope == SetupShared.InstallScope.Machine && !SetupShared.HasAdministratorRole())
        {
            Log.Error("Requested system installation but not running with administrator privileges.");
            return;
        }

        try
        {
            // Machine installs always add the right-click options, while a user install skips them
            // once the user removed the default context menu. Example: User scope with the setting
            // true gives false; Machine scope gives true whatever the setting holds.
            bool shouldInstallRightClickOptions =
                scope != SetupShared.InstallScope.User
                || !Configuration.Settings.UserRemovedDefaultContextMenu.Value;
            LogInstallResult("Windows Shell", WindowsShell.Install(scope, shouldInstallRightClickOptions));
            OfficeVsto.Install(scope);

            if (FeatureConfigurationRegistry.IsImanageEnabled.Value)
            {
                LogInstallResult("iManage Http Listener",
                    WindowsUtils.EnableIManageSessionTokenCaching());
            }
        }
        catch (Exception exception)
        {
            Log.Error($"Unexpected error while running install functions (Scope: {scope}).", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception);
        }
    }

    private static void LogInstallResult(string componentName, bool installSucceeded)
    {
        if (installSucceeded)
        {
            Log.Info($"{componentName} successfully installed.");
        }
        else
        {
            Log.Error($"{componentName} was NOT installed.");
        }
    }
    internal static void Startup()
    {
        try
        {
            WindowsCrypt.Startup();
            WindowsShell.Startup();
            OfficeVsto.Startup();
        }
        catch (Exception exception)
        {
            Log.Error("Unexpected error while running startup functions.", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception);
        }
    }

    internal static bool Uninstall(SetupShared.InstallScope scope)
    {
        if (scope == SetupShared.InstallScope.Machine && !SetupShared.HasAdministratorRole())
        {
            Log.Error("Requested system uninstallation but not running with administrator privileges.");
            return false;
        }

        try
        {
            // The non-short-circuiting & runs all three uninstallers even after one returns false;
            // the result is true only if every one succeeds.
            bool result
                = WindowsCrypt.Uninstall(scope)
                  & WindowsShell.Uninstall(scope)
                  & OfficeVsto.Uninstall(scope);
            return result;
        }
        catch (Exception exception)
        {
            Log.Error($"Unexpected error while running uninstall functions (Scope: {scope}).", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception);
            return false;
        }
        finally
        {
            // Running this in finally clears the per-user context menu state whether the
            // uninstallers succeeded, failed or threw.
            if (scope == SetupShared.InstallScope.User)
            {
                RemovePerUserContextMenuState();
            }
        }
    }

    private static void RemovePerUserContextMenuState()
    {
        // Presence is read before the removal, since the packages are gone afterwards; the setting
        // is reset only when packages existed.
        bool hadPackages = ContextMenuState.Win11PackagesPresentForUser();
        ShellExtensionUninstaller.RemoveForCurrentUser(Log);

        if (!hadPackages)
        {
            return;
        }

        try
        {
            // Resetting the flag to false lets a later user-scope install add the right-click
            // options again; a failure here only logs a warning and does not affect the uninstall
            // result.
            Configuration.Settings.UserRemovedDefaultContextMenu
                .SetValueWithoutTelemetry(false);
        }
        catch (Exception exception)
        {
            Log.Warn("Failed to reset UserRemovedDefaultContextMenu during uninstall", exception);
        }
    }
}
