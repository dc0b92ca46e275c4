using System;
using System.Reflection;
using System.Runtime.Versioning;
using log4net;
using Lornetec.Sweeper.UI.Setup;
using Lornetec.Sweeper.UI.Settings;
using Lornetec.Sweeper.UI.Shell.Platform;

namespace Lornetec.Sweeper.UI.Shell.Windows.Setup;

/// <summary>
/// Windows shell integration at startup.
///
/// MSI installs only run the shell startup step; other installs register the shell integration
/// for the resolved install scope, including the context menu unless the user removed it.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsShellStartupTasks : IPlatformStartupTasks
{
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <inheritdoc />
    public void Run()
    {
	    try
	    {
		    // MSI installs skip scope resolution and context-menu handling entirely.
		    if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi)
		    {
			    // MSI installs hooks during package.
			    // There's no need to unregister & re-install.
			    WindowsShell.Startup();
		    }
		    else
		    {
			    SetupShared.InstallScope installScope = SetupShared.ResolveInstallScope();
			    // The context menu is included unless the user has explicitly removed it.
			    var includeContextMenu = !SweeperSetupSettings.UserRemovedDefaultContextMenu.Value;
			    WindowsShell.Install(installScope, includeContextMenu);
		    }
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed, so startup continues without shell integration.
            _log.Error("Failed to install Windows shell integration", ex);
        }
    }
}
