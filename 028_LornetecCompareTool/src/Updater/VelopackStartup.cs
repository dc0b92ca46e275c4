using System;
using log4net;
using Velopack;
using Velopack.Locators;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.Setup;
using static Lornetec.CompareTool.Setup.SetupShared;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.Updater;

/// <summary>
/// Custom Velopack install / update / uninstall hooks - create and remove shortcuts.
///
/// It is on application startup because velopack start app with their custom arguments - e.g. for install operaiton etc. 
/// See the page of velopack for more details
/// </summary>
public static class VelopackStartup
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(VelopackStartup));

    public static void Run()
    {
        // This must run first at startup. Velopack may handle its own command-line hooks here and
        // exit before the rest of the app starts.
        VelopackApp.Build().Run();
    }

    /// <summary>
    /// Called at app startup to handle velopack hooks.
    /// </summary>
    public static void HandleHooks(VelopackOptions options)
    {
        // Velopack-specific hooks
        string hookName = "unknown";
        // Any exception is logged and swallowed, so a failing hook never stops startup. hookName
        // records the last hook that was entered.
        try
        {
            var locator = new WindowsVelopackLocator(null, new Log4NetLoggerWrapper());
            if (options.Install is not null)
            {
                hookName = "Install";
                HandleInstall(locator);
            }
            // The checks are independent ifs, so several hooks run in order if several options are
            // set.
            if(options.Updated is not null)
            {
                hookName = "Updated";
                HandleUpdate();
            }
            if (options.Uninstall is not null)
            {
                hookName = "Uninstall";
                HandleUninstall(locator);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Velopack {hookName} hook failed", ex);
        }
    }

    private static void HandleInstall(IVelopackLocator locator)
    {
        var shortcutLocations = global::Velopack.Windows.ShortcutLocation.StartMenuRoot;
        // Start menu root shortcuts are always created; a desktop shortcut is added only when the
        // installer setting asks for one.
        if (InstallerConfigurationRegistry.CreateDesktopShortcut.Value)
        {
            shortcutLocations |= global::Velopack.Windows.ShortcutLocation.Desktop;
        }

        var shortcuts = new global::Velopack.Windows.Shortcuts(locator);
        shortcuts.CreateShortcutForThisExe(shortcutLocations);
    }
    
    private static void HandleUpdate()
    {
        AppInstall.UpdateVelopackUninstallDisplayIcon();
    }

    private static void HandleUninstall(IVelopackLocator locator)
    {
        // The app's own uninstall cleanup runs first. Velopack shortcut removal then covers every
        // location, even one that was not created.
        DesktopInitializationHelper.Uninstall(InstallScope.User);

        // Still clean up the StartMenuRoot too in case of irregular uninstall
        var shortcutLocations = global::Velopack.Windows.ShortcutLocation.StartMenuRoot
            | global::Velopack.Windows.ShortcutLocation.Desktop
            | global::Velopack.Windows.ShortcutLocation.StartMenu;
        var shortcuts = new global::Velopack.Windows.Shortcuts(locator);
        shortcuts.RemoveShortcutForThisExe(shortcutLocations);
    }
}
