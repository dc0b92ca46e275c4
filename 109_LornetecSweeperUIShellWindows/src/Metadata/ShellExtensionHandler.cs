/*
 * Connects the webapp's Windows context-menu commands to the shell-extension orchestrator and the
 * classic menu registration, and pushes context-menu row states back. Register must run first: it
 * stores the transport and builds the orchestrator, whose callbacks push status through that
 * transport, remove the classic menu, and read or set the user's removed-default setting. Install
 * and uninstall commands run on worker threads and finish by resolving and pushing both row
 * states, which a subscription to either row-state name also triggers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using log4net;
using Lornetec.Sweeper.UI.Setup;
using Lornetec.Sweeper.UI.Settings;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.Setup.ShellExtension;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.Sweeper.UI.Shell.Windows.Metadata;

[SupportedOSPlatform("windows")]
internal sealed class ShellExtensionHandler : IPlatformTransportHandlers
{
    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log = LogManager.GetLogger(
        MethodBase.GetCurrentMethod()!.DeclaringType!
    );

    // The CLSIDs the shell-extension orchestrator requires.
    private static readonly Guid[] ShellExtensions =
    [
        new("9F35A74F-2B26-4677-BD41-3207E1EB0354"),
    ];

    /// <summary>
    /// Transcript path under the user's local app data, rebuilt on each call.
    /// </summary>
    private static string TranscriptPath() =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZaldeRex",
            "zalderex", "shellext-register.log");

    /// <summary>
    /// Both stay null until Register runs; handlers use null-conditional calls, so they do nothing
    /// before then.
    /// </summary>
    private TransportHost? _transport;
    private ShellExtensionOrchestrator? _orchestrator;

    public void Register(TransportHost transport)
    {
        _transport = transport;
        // PushStatus reads the _transport field when it runs rather than capturing the parameter,
        // and IsDefaultMachineManaged is true only for the ManagedByMachine row state.
        _orchestrator = new ShellExtensionOrchestrator(
            new ShellExtensionOrchestratorOptions
            {
                RequiredClsids = ShellExtensions,
                TranscriptPath = TranscriptPath(),
                Log = Log,
                PushStatus = (state, value) => _transport?.PushState(state, value),
                RemoveClassicMenu = UninstallClassicCore,
                IsDefaultMachineManaged = () =>
                    ContextMenuState.ResolveDefaultRowState() ==
                    ContextMenuState.ContextMenuRowState.ManagedByMachine,
                SetUserRemovedDefault = v =>
                    SweeperSetupSettings.UserRemovedDefaultContextMenu.Value = v
            });

        // Each install or uninstall runs on the thread pool through Task.Run, so the command
        // callback returns the pending task at once.
        transport.OnCommand("windows.installShellExt", _ => Task.Run(InstallWin11Safe));
        transport.OnCommand("windows.uninstallShellExt", _ => Task.Run(UninstallWin11Safe));
        transport.OnCommand("windows.installClassicMenu", _ => Task.Run(InstallClassicHandler));
        transport.OnCommand("windows.uninstallClassicMenu", _ => Task.Run(UninstallClassicHandler));
        // Opening the folder and the help page run directly inside the command callback.
        transport.OnCommand(
            "windows.openShellExtInstallerLocation",
            _ => OpenShellExtInstallerLocation()
        );
        transport.OnCommand("windows.openShellExtHelp", _ => OpenShellExtHelp());

        // Only the two row-state names start a resolve; any other subscription is ignored.
        transport.OnSubscribe += (_, state) =>
        {
            if (state == "windows.defaultMenuState" || state == "windows.win11MenuState")
                Task.Run(PushRowStates);
        };
    }

    // Resolved on a worker thread.
    private void PushRowStates()
    {
        try
        {
            // The default row is pushed before the Win11 row, so if resolving the default row
            // throws, neither row is pushed.
            _transport?.PushState(
                "windows.defaultMenuState",
                RowStateToString(ContextMenuState.ResolveDefaultRowState()));
            _transport?.PushState(
                "windows.win11MenuState",
                RowStateToString(ContextMenuState.ResolveWin11RowState()));
        }
        catch (Exception ex)
        {
            Log.Error("Failed to resolve context-menu row states", ex);
        }
    }

    /// <summary>
    /// Maps each row state to the string the webapp expects; any unlisted value falls back to
    /// notInstalled.
    /// </summary>
    private static string RowStateToString(ContextMenuState.ContextMenuRowState state) => state switch
    {
        ContextMenuState.ContextMenuRowState.NotInstalled => "notInstalled",
        ContextMenuState.ContextMenuRowState.InstalledForUser => "installedForUser",
        ContextMenuState.ContextMenuRowState.ManagedByMachine => "managedByMachine",
        ContextMenuState.ContextMenuRowState.BlockedByPolicy => "blockedByPolicy",
        ContextMenuState.ContextMenuRowState.Unsupported => "unsupported",
        _ => "notInstalled"
    };

    /// <summary>
    /// The orchestrator call is not wrapped here, so if it throws, the row-state push is skipped
    /// and the exception ends the worker task.
    /// </summary>
    private void InstallWin11Safe()
    {
        _orchestrator?.InstallWin11();
        PushRowStates();
    }

    private void UninstallWin11Safe()
    {
        _orchestrator?.UninstallWin11();
        PushRowStates();
    }

    private void InstallClassicHandler()
    {
        try
        {
            // The status moves from working to installed or failed, and the catch also pushes
            // failed, so an exception does not leave it at working.
            _transport?.PushState("windows.classicMenuStatus", "working");
            var ok = WindowsShell.RegisterContextMenuFileEntry(SetupShared.InstallScope.User);
            // The Win11 extension is removed and the removed-default setting cleared only after
            // the classic entry registers, so a failed register leaves both unchanged.
            if (ok)
            {
                _orchestrator?.RemoveShellExtCore();
                SweeperSetupSettings.UserRemovedDefaultContextMenu.Value = false;
            }
            _transport?.PushState("windows.classicMenuStatus", ok ? "installed" : "failed");
            PushRowStates();
        }
        catch (Exception ex)
        {
            Log.Error("Classic context-menu install failed", ex);
            _transport?.PushState("windows.classicMenuStatus", "failed");
        }
    }

    // Shared by the orchestrator's remove step and the classic-menu uninstall.
    private static bool UninstallClassicCore() =>
        WindowsShell.RemoveContextMenuFileEntry(SetupShared.InstallScope.User);

    private void UninstallClassicHandler()
    {
        try
        {
            _transport?.PushState("windows.classicMenuStatus", "working");
            var ok = UninstallClassicCore();
            // A successful removal records that the user removed the default menu, the opposite of
            // what the classic install sets.
            if (ok) SweeperSetupSettings.UserRemovedDefaultContextMenu.Value = true;
            _transport?.PushState("windows.classicMenuStatus", ok ? "removed" : "failed");
            PushRowStates();
        }
        catch (Exception ex)
        {
            Log.Error("Classic context-menu uninstall failed", ex);
            _transport?.PushState("windows.classicMenuStatus", "failed");
        }
    }

    private static void OpenShellExtInstallerLocation()
    {
        try
        {
            // Looks for a ShellExtensions folder in the app's base directory; a missing folder is
            // only logged.
            var folder = Path.Combine(AppContext.BaseDirectory, "ShellExtensions");
            if (Directory.Exists(folder))
                WindowsExplorerHelper.OpenFolderInExplorer(folder);
            else
                Log.Warn($"No shell-extension folder found under {AppContext.BaseDirectory}");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to open shell-extension location", ex);
        }
    }

    private static void OpenShellExtHelp()
    {
        try
        {
            // UseShellExecute makes the address open with its default handler instead of being
            // started as an executable.
            Process.Start(
                new ProcessStartInfo(
                    "https://help.example/hc/en-us/articles/Enable-the-Windows-11-right-click-menu"
                )
                {
                    UseShellExecute = true,
                }
            );
        }
        catch (Exception ex)
        {
            Log.Error("Failed to open Win11 context-menu help", ex);
        }
    }

}
