/*
 * Connects the shell transport to SharePoint account management. Attach stores the transport and
 * settings binder, builds a connections controller whose setting-change callback pushes keys
 * through the binder, and registers command channels that forward to that controller.
 * CreateSettings exposes read-only settings that are computed on each read from the enabled
 * setting, the auth coordinator, the SharePoint service and the last connect error. Commands can
 * only register after Attach, because OnCommand does nothing while the transport is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;
using Lornetec.Sweeper.UI.Shell.Dms.Metadata;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// Registers the SharePoint settings, the SharePoint connections
/// metadata (account list, last-connect error, status), and the
/// dms.sharepoint.* command handlers.
/// </summary>
internal sealed class ShellSharePointConnectionsHandler : IShellTransportContributor, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ShellSharePointConnectionsHandler));

    private readonly SharePointConnectionsControllerFactory _connectionsFactory;
    private readonly ISharePointService _sharePointService;
    private readonly IAuthCoordinator _auth;

    private TransportHost? _transport;
    private SettingsBinder? _binder;
    private SharePointConnectionsController? _controller;

    public ShellSharePointConnectionsHandler(
        SharePointConnectionsControllerFactory connectionsFactory,
        ISharePointService sharePointService,
        IAuthCoordinator auth)
    {
        _connectionsFactory = connectionsFactory;
        _sharePointService = sharePointService;
        _auth = auth;
    }

    public void Attach(TransportHost transport, SettingsBinder binder)
    {
        _transport = transport;
        _binder = binder;

        // SharePoint OAuth popup parents to the main window.
        _controller?.Dispose();
        // A repeated Attach disposes the previous controller before building a new one, so only
        // the latest controller stays live. The push callback reads _binder when it is invoked, so
        // it always targets the most recently attached binder.
        _controller = _connectionsFactory(
            key => _binder?.PushSetting(key),
            IdentityParentWindow.ResolveMainWindowHandle);

        // The returned tasks are not awaited, so the command returns as soon as the controller
        // call starts. Only exceptions thrown before the task is returned reach the logging
        // wrapper in OnCommand.
        OnCommand("dms.sharepoint.connect", _ => _controller?.ConnectAsync());
        OnCommand("dms.sharepoint.disconnect", _ => _controller?.DisconnectAsync());
        OnCommand("dms.sharepoint.addAccount", _ => _controller?.AddAccountAsync());
        OnCommand("dms.sharepoint.signOutAccount", payload =>
        {
            // A null payload, a missing homeAccountId key or an empty value ends the command
            // without touching the controller.
            var id = payload?["homeAccountId"]?.ToString();
            if (string.IsNullOrEmpty(id)) return;
            _controller?.SignOutAccountAsync(id);
        });
        OnCommand("dms.sharepoint.refreshAccountValidity", payload =>
        {
            var id = payload?["homeAccountId"]?.ToString();
            if (string.IsNullOrEmpty(id)) return;
            _controller?.RefreshAccountValidityAsync(id);
        });
        OnCommand("dms.sharepoint.refreshAccounts", _ => _controller?.RefreshAllAccountsAsync());
        OnCommand("dms.sharepoint.setEnabled", payload =>
        {
            // A missing or null enabled field reads as false. When policy locks the setting, the
            // write is skipped, but both settings are still pushed so the UI receives the current
            // value either way.
            bool value = payload?["enabled"]?.Value<bool>() ?? false;
            if (SweeperSharePointSettings.Enabled.IsReadOnly)
            {
                Log.Warn("Ignoring dms.sharepoint.setEnabled — policy-locked");
            }
            else
            {
                SweeperSharePointSettings.Enabled.Value = value;
            }
            _binder?.PushSetting("dms.sharepoint.status");
            _binder?.PushSetting("settings.sharePointEnabled");
        });
    }

    public IEnumerable<ISetting> CreateSettings()
    {
        yield return new ReadOnlySetting<bool>(
            "settings.sharePointEnabled",
            () => SweeperSharePointSettings.Enabled.Value);

        // Whether the toggle is user-editable.
        yield return new ReadOnlySetting<bool>(
            "settings.sharePointEnabledEditable",
            () => SweeperSharePointSettings.Enabled.IsUserEditable);

        // connected is true when the service reports a non-empty username or at least one stored
        // account. For example, no username and accountCount 2 gives true, while no username and 0
        // accounts gives false.
        yield return new ReadOnlySetting("dms.sharepoint.status", () =>
        {
            int accountCount = SharePointConnectionsController.SafeAccountCount(_auth);
            string username = _sharePointService.CurrentUsername;
            return new
            {
                enabled = SweeperSharePointSettings.Enabled.Value,
                policyLocked = SweeperSharePointSettings.Enabled.IsReadOnly,
                connected = !string.IsNullOrEmpty(username) || accountCount > 0,
                username,
                accountCount,
            };
        });

        // Multi-account list.
        yield return new ReadOnlySetting("dms.sharepoint.accounts", () =>
            SharePointConnectionsController.ReadAccounts(_auth)
                .Select(ShellSharePointAccount.From)
                .ToArray());

        // Read from shared static state each time the setting is pushed, so it reflects whichever
        // connect attempt last recorded an error.
        yield return new ReadOnlySetting<string>(
            "dms.sharepoint.lastConnectError",
            () => SharePointConnectErrorState.LastError);
    }

    /// <summary>
    /// Each handler is wrapped so that an exception is logged with its channel name instead of
    /// propagating into the transport.
    /// </summary>
    private void OnCommand(string channel, Action<JToken?> handler)
    {
        _transport?.OnCommand(channel, payload =>
        {
            try { handler(payload); }
            catch (Exception ex) { Log.Error($"Command '{channel}' failed", ex); }
        });
    }

    /// <summary>
    /// Only the controller is released here; the transport and binder were handed in through Attach
    /// and are left as they are.
    /// </summary>
    public void Dispose()
    {
        _controller?.Dispose();
    }
}
