/*
 * Connects the Windows context-menu commands from the settings UI to the shell-extension
 * orchestrator and to direct classic-menu registry calls, then reports results back as transport
 * state. Install and uninstall commands run on the thread pool. Each one ends by resolving the
 * default and Windows 11 menu row states again and pushing them. The classic-menu commands also
 * push a working, installed, removed or failed status and update the UserRemovedDefaultContextMenu
 * setting. Row states are also republished at app start and whenever the frontend subscribes to
 * either row-state key.
 */
using System.IO;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Setup;
using Lornetec.CompareTool.SettingsUi.WebSettings;
using Lornetec.Setup.ShellExtension;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.CompareTool.Configuration;
using BooleanSetting = Lornetec.Settings.BooleanSetting;
using ConfigurationSettings = Lornetec.CompareTool.Configuration.Settings;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

// Thin facade over the shell-extension orchestrator. The orchestrator owns
// registration policy and mutation decisions; this class owns UI command wiring
// and UI-facing state pushes.
public class ShellExtensionCommandHandler(
    TransportHost transport,
    SettingsBinder binder,
    ILog log) : CommandHandlerBase(transport, binder, log)
{
    /// <summary>
    /// These values are passed to the orchestrator unchanged as its required class IDs.
    /// </summary>
    private static readonly Guid[] RequiredClsids =
    {
        new("BEF9B880-5198-4BAC-90C0-9000181D3545"),
        new("A974EC61-C73C-4F19-9755-93FEDAB7A831")
    };

    /// <summary>
    /// The orchestrator receives callbacks instead of dependencies. Status pushes go through the
    /// transport captured from the constructor, and classic-menu removal reuses
    /// RemoveClassicContextMenu. The default-menu ownership check and the user-removed flag use the
    /// same sources as the rest of this class.
    /// </summary>
    private readonly ShellExtensionOrchestrator _orchestrator = new(new ShellExtensionOrchestratorOptions
    {
        RequiredClsids = RequiredClsids,
        TranscriptPath = TranscriptPath(),
        Log = log,
        PushStatus = (stateKey, status) => transport.PushState(stateKey, status),
        RemoveClassicMenu = RemoveClassicContextMenu,
        IsDefaultMachineManaged = () => ContextMenuState.ResolveDefaultRowState() == ContextMenuState.ContextMenuRowState.ManagedByMachine,
        SetUserRemovedDefault = value => ConfigurationSettings.UserRemovedDefaultContextMenu.Value = value
    });

    public override void Register()
    {
        // Registry work starts with Task.Run, so the command returns before the work finishes; the
        // two open commands run inline.
        OnSafeCommand("windows.installShellExt", _ => Task.Run(ExecInstallShellExt));
        OnSafeCommand("windows.uninstallShellExt", _ => Task.Run(ExecUninstallShellExt));
        OnSafeCommand("windows.installClassicMenu", _ => Task.Run(ExecInstallClassicContextMenu));
        OnSafeCommand("windows.uninstallClassicMenu", _ => Task.Run(ExecUninstallClassicContextMenu));
        OnSafeCommand("windows.openShellExtInstallerLocation", _ => ExecOpenShellExtInstallerLocation());
        OnSafeCommand("windows.openShellExtHelp", _ => ExecOpenShellExtHelp());

        // Re-resolve and re-broadcast the menu states when the wizard finishes subscribing,
        // so a page reopen sees fresh state instead of a snapshot captured before navigation.
        Transport.OnSubscribe += OnTransportSubscribe;
    }

    public override void OnAppReady()
    {
        Task.Run(PublishContextMenuStates);
    }

    protected override void DisposeCore()
    {
        Transport.OnSubscribe -= OnTransportSubscribe;
        base.DisposeCore();
    }

    private void OnTransportSubscribe(object? sender, string stateKey)
    {
        // Only the two row-state keys trigger a refresh; subscribing to any other key, including
        // the classic-menu status, does nothing here.
        if (stateKey == "windows.defaultMenuState" || stateKey == "windows.win11MenuState")
        {
            Task.Run(PublishContextMenuStates);
        }
    }

    private void PublishContextMenuStates()
    {
        // Both states are resolved fresh on each call. If resolving the default state throws, the
        // Windows 11 push is skipped and the error is only logged.
        try
        {
            Transport.PushState("windows.defaultMenuState", RowStateName(ContextMenuState.ResolveDefaultRowState()));
            Transport.PushState("windows.win11MenuState", RowStateName(ContextMenuState.ResolveWin11RowState()));
        }
        catch (Exception ex)
        {
            Log.Error("Failed to resolve context-menu row states", ex);
        }
    }

    /// <summary>
    /// Turns each row state into the string the frontend expects; any value outside the listed
    /// cases falls back to notInstalled.
    /// </summary>
    private static string RowStateName(ContextMenuState.ContextMenuRowState state) => state switch
    {
        ContextMenuState.ContextMenuRowState.NotInstalled => "notInstalled",
        ContextMenuState.ContextMenuRowState.InstalledForUser => "installedForUser",
        ContextMenuState.ContextMenuRowState.ManagedByMachine => "managedByMachine",
        ContextMenuState.ContextMenuRowState.BlockedByPolicy => "blockedByPolicy",
        ContextMenuState.ContextMenuRowState.Unsupported => "unsupported",
        _ => "notInstalled"
    };

    private void ExecInstallShellExt()
    {
        _orchestrator.InstallWin11();
        PublishContextMenuStates();
    }

    private void ExecUninstallShellExt()
    {
        _orchestrator.UninstallWin11();
        PublishContextMenuStates();
    }

    private void ExecInstallClassicContextMenu()
    {
        try
        {
            PushClassicMenuStatus("working");
            // The single & evaluates both registrations even when the first fails, so the file
            // entry is still attempted. The result is true only when both return true.
            bool success = WindowsShell.RegisterContextMenuDirectoryEntry(SetupShared.InstallScope.User)
                & WindowsShell.RegisterContextMenuFileEntry(SetupShared.InstallScope.User);
            if (success)
            {
                // Only after both entries register is the Windows 11 extension removed through the
                // orchestrator and the user-removed flag cleared.
                _orchestrator.RemoveShellExtCore();
                ConfigurationSettings.UserRemovedDefaultContextMenu.Value = false;
            }
            PushClassicMenuStatus(success ? "installed" : "failed");
            PublishContextMenuStates();
        }
        catch (Exception ex)
        {
            // When an exception is thrown, the row-state refresh is skipped and only the failed
            // status reaches the frontend.
            Log.Error("Classic context-menu install failed", ex);
            PushClassicMenuStatus("failed");
        }
    }

    private void ExecUninstallClassicContextMenu()
    {
        try
        {
            PushClassicMenuStatus("working");
            bool success = RemoveClassicContextMenu();
            if (success)
            {
                // A partial removal leaves this flag unchanged and reports failed.
                ConfigurationSettings.UserRemovedDefaultContextMenu.Value = true;
            }
            PushClassicMenuStatus(success ? "removed" : "failed");
            PublishContextMenuStates();
        }
        catch (Exception ex)
        {
            Log.Error("Classic context-menu uninstall failed", ex);
            PushClassicMenuStatus("failed");
        }
    }

    private static bool RemoveClassicContextMenu()
    {
        // Because & does not short-circuit, each removal runs regardless of earlier results. The
        // result is true only if the directory entry and both file-entry keys were removed.
        return WindowsShell.RemoveContextMenuDirectoryEntry(SetupShared.InstallScope.User)
            & WindowsShell.RemoveContextMenuFileEntry(
                SetupShared.InstallScope.User,
                "Software\\Classes\\*\\shell\\Lornetec")
            & WindowsShell.RemoveContextMenuFileEntry(
                SetupShared.InstallScope.User,
                "Software\\Classes\\*\\shell\\LornetecQuick");
    }

    /// <summary>
    /// Builds a log path under the per-user local application data folder and hands it to the
    /// orchestrator as its transcript location.
    /// </summary>
    private static string TranscriptPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ElraVan",
        "elravan",
        "shellext-register.log");

    private void ExecOpenShellExtInstallerLocation()
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "ShellExtensions");
        if (Directory.Exists(folder))
        {
            WindowsExplorerHelper.OpenFolderInExplorer(folder);
        }
        else
        {
            Log.Warn($"No shell-extension folder found under {AppContext.BaseDirectory}");
        }
    }

    private void ExecOpenShellExtHelp()
    {
        // If the knowledge base service does not resolve, the help request is logged and dropped.
        KnowledgeBaseService? kb = ResolveService<KnowledgeBaseService>();
        if (kb is null)
        {
            Log.Warn("KnowledgeBaseService unavailable; cannot open Win11 context-menu help");
            return;
        }

        kb.HandleOpenKnowledgeBaseArticle(HelpArticleKey.Win11ContextMenu);
    }

    private void PushClassicMenuStatus(string status)
    {
        Transport.PushState("windows.classicMenuStatus", status);
    }
}
