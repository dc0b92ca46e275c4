/*
 * Receives settings-page commands from TransportHost for the document-management integrations.
 * Each command is carried out on the matching service, session, controller or stored setting, and
 * the affected setting paths are then pushed back through the binder so the page shows the new
 * state. Register must run before the SharePoint commands can do anything, because it builds
 * _sharePoint from the factory; DisposeCore releases it. The Imanage endpoint list and the
 * Quaritra tenant list are stored as JSON strings. Each change reads the whole list, builds a new
 * list through a static helper, and writes that list back. Enable toggles push their status
 * together with quickCompare.availableActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers
{
    // Bridge commands for the document-management systems (iManage, NetDocuments, SharePoint,
    // Worldox, Renvobex, Renvobex 365): connect / disconnect, iManage endpoint and Renvobex 365 tenant
    // management, and the enable toggles.
    public class DmsCommandHandler : CommandHandlerBase
    {
        private readonly IImanageService _imanageService;
        private readonly IImanageEndpointStore _imanageEndpointStore;
        private readonly INetDocsSession _netDocsSession;
        private readonly SharePointConnectionsControllerFactory _sharePointFactory;
        /// <summary>
        /// Not readonly because Register creates it rather than the constructor; it stays null when
        /// the factory is null, and then every SharePoint handler below does nothing.
        /// </summary>
        private SharePointConnectionsController _sharePoint;

        /// <summary>
        /// Only copies dependencies out of deps; no service is called here, and the SharePoint
        /// controller is not built yet.
        /// </summary>
        public DmsCommandHandler(
            TransportHost transport,
            SettingsBinder binder,
            ILog log,
            DmsDependencies deps)
            : base(transport, binder, log)
        {
            _imanageService = deps.ImanageService;
            _imanageEndpointStore = deps.ImanageEndpointStore;
            _netDocsSession = deps.NetDocsSession;
            _sharePointFactory = deps.SharePointConnectionsFactory;
        }

        public override void Register()
        {
            // This command bypasses OnSafeCommand; ImanageConnect catches its own exceptions so it
            // can store the message in ImanageConnectErrorState and push it to the page.
            Transport.OnCommand("dms.imanage.connect", ImanageConnect);
            OnSafeCommand("dms.imanage.disconnect", ImanageDisconnect);
            OnSafeCommand("dms.imanage.addEndpoint", ImanageAddEndpoint);
            OnSafeCommand("dms.imanage.removeEndpoint", ImanageRemoveEndpoint);
            OnSafeCommand("dms.imanage.setDefault", ImanageSetDefault);

            OnSafeCommand("dms.netdocuments.connect", NetDocsConnect);
            OnSafeCommand("dms.netdocuments.disconnect", NetDocsDisconnect);

            // The factory receives PushDmsSetting and the ResolveMainWindowHandle method itself,
            // not a resolved handle, so the controller decides when to call it.
            _sharePoint = _sharePointFactory?.Invoke(PushDmsSetting, IdentityParentWindow.ResolveMainWindowHandle);
            OnSafeCommand("dms.sharepoint.connect", SharePointConnect);
            OnSafeCommand("dms.sharepoint.disconnect", SharePointDisconnect);
            OnSafeCommand("dms.sharepoint.addAccount", SharePointAddAccount);
            OnSafeCommand("dms.sharepoint.cancelSignIn", SharePointCancelSignIn);
            OnSafeCommand("dms.sharepoint.signOutAccount", SharePointSignOutAccount);
            OnSafeCommand("dms.sharepoint.refreshAccountValidity", SharePointRefreshAccountValidity);
            OnSafeCommand("dms.sharepoint.refreshAccounts", SharePointRefreshAccounts);

            OnSafeCommand("dms.imanage.setEnabled", ImanageSetEnabled);
            OnSafeCommand("dms.netdocuments.setEnabled", NetDocumentsSetEnabled);
            OnSafeCommand("dms.sharepoint.setEnabled", SharePointSetEnabled);
            OnSafeCommand("dms.worldox.setEnabled", WorldoxSetEnabled);
            OnSafeCommand("dms.renvobex.setEnabled", RenvobexSetEnabled);
            OnSafeCommand("dms.quaritra.setEnabled", QuaritraSetEnabled);
            // The tenant commands use RegisterSafeCommand rather than OnSafeCommand, so a failure
            // also re-pushes the tenant settings.
            RegisterSafeCommand("dms.quaritra.addTenant", QuaritraAddTenant);
            RegisterSafeCommand("dms.quaritra.removeTenant", QuaritraRemoveTenant);
            RegisterSafeCommand("dms.quaritra.setDefaultTenant", QuaritraSetDefaultTenant);
        }

        /// <summary>The endpoint list with <paramref name="rawUrl"/> appended, named by host. Null
        /// when the URL is malformed or already listed; the first entry becomes the default.</summary>
        internal static List<ImanageEndpoint> AddedImanageEndpoint(IReadOnlyList<ImanageEndpoint> healed, string rawUrl)
        {
            // Normalization runs first so that both the duplicate check and the stored URL use the
            // canonical form. A malformed URL and a duplicate both yield null, so callers that
            // need to tell them apart normalize again.
            if (!ImanageServerUrls.TryNormalizeEndpoint(rawUrl, out var normalizedUrl))
                return null;
            if (healed.Any(e => EndpointUrlEquals(e.Url, normalizedUrl)))
                return null;

            var endpoints = healed.ToList();
            // IsDefault is evaluated before Add. With an empty input, Count is 0 and the single
            // new entry becomes the default; with two existing entries, Count is 2 and the new one
            // is not.
            endpoints.Add(new ImanageEndpoint
            {
                Name = new Uri(normalizedUrl).Host,
                Url = normalizedUrl,
                IsDefault = endpoints.Count == 0
            });
            return endpoints;
        }

        private static bool EndpointUrlEquals(string a, string b)
        {
            // Every endpoint match in this class goes through here, so changing the comparison
            // changes duplicate detection, removal and default selection together.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // A failing tenant command is logged and the tenant settings are pushed again, so the
        // page shows the stored state.
        private void RegisterSafeCommand(string command, Action<JToken> handler)
        {
            // Any exception from the handler is caught here and never reaches the transport; the
            // re-push brings the page back to the stored tenant list after a failed add, remove or
            // default change.
            Transport.OnCommand(command, payload =>
            {
                try
                {
                    handler(payload);
                }
                catch (Exception ex)
                {
                    Log.Error($"Command '{command}' failed", ex);
                    PushQuaritraTenantSettings();
                }
            });
        }

        // Tenant list updates are a whole-list read-modify-write on the durable store; a
        // policy-managed store makes the update a no-op.
        private void MutateQuaritraTenants(
            string action,
            Func<IReadOnlyList<QuaritraTenant>, IReadOnlyList<QuaritraTenant>> mutation)
        {
            // The bool result is ignored. The push below runs whether the write happened, was
            // refused for a managed store, or was skipped because the mutation returned null.
            TryMutateQuaritraTenants(FeatureConfigurationRegistry.QuaritraTenantsJson, action, mutation, Log);
            PushQuaritraTenantSettings();
        }

        /// <summary>Read-modify-write of the store through <paramref name="mutation"/>; null from
        /// the function, or a managed store, skips the write.</summary>
        internal static bool TryMutateQuaritraTenants(
            Lornetec.Settings.StringSetting store,
            string action,
            Func<IReadOnlyList<QuaritraTenant>, IReadOnlyList<QuaritraTenant>> mutation,
            log4net.ILog log)
        {
            // Checked before parsing, so a managed store is neither read nor written and the
            // mutation function is never called.
            if (store.IsReadOnly)
            {
                log.Warn($"Renvobex 365 {action} tenant refused: the tenant list is managed by policy.");
                return false;
            }
            // log.Warn is handed to Parse along with the stored string, and the mutation works on
            // whatever list Parse returns.
            var tenants = mutation(QuaritraTenants.Parse(store.Value, log.Warn));
            // A null result (duplicate add, unknown tenant) leaves the stored string exactly as it
            // was.
            if (tenants == null)
                return false;
            store.Value = QuaritraTenants.Serialize(tenants);
            return true;
        }

        /// <summary>The tenant list with <paramref name="normalizedUrl"/> appended under
        /// <paramref name="name"/> (the host when blank); null when already listed. The first
        /// tenant becomes the default.</summary>
        internal static IReadOnlyList<QuaritraTenant> AddedQuaritraTenant(
            IReadOnlyList<QuaritraTenant> tenants, string normalizedUrl, string name)
        {
            // Duplicates are found with SameTenant rather than string equality, so any equivalence
            // SameTenant applies also blocks a re-add.
            if (tenants.Any(t => QuaritraTenants.SameTenant(t.Url, normalizedUrl)))
                return null;
            var next = tenants.ToList();
            // Same first-entry rule as AddedImanageEndpoint: only an add to an empty list creates
            // a default. name must not be null, since its Length is read.
            next.Add(new QuaritraTenant
            {
                Url = normalizedUrl,
                Name = name.Length > 0 ? name : QuaritraTenants.DeriveName(normalizedUrl),
                IsDefault = next.Count == 0
            });
            return next;
        }

        /// <summary>The tenant list without <paramref name="url"/>; a new default is promoted when
        /// the removed tenant was the default. Null when the tenant is not listed.</summary>
        internal static IReadOnlyList<QuaritraTenant> RemovedQuaritraTenant(
            IReadOnlyList<QuaritraTenant> tenants, string url)
        {
            var next = tenants.ToList();
            // Captured before RemoveAll, because the default entry no longer exists afterwards.
            var wasDefault = next.Any(t => t.IsDefault && QuaritraTenants.SameTenant(t.Url, url));
            // RemoveAll drops every entry that SameTenant matches, not only the first one.
            if (next.RemoveAll(t => QuaritraTenants.SameTenant(t.Url, url)) == 0)
                return null;
            // Example with tenants A, B (default) and C: removing B leaves A and C with no
            // default, so A is promoted. Removing C leaves B's flag untouched. Removing the only
            // tenant leaves an empty list with no default.
            if (wasDefault && next.Count > 0 && !next.Any(t => t.IsDefault))
                next[0].IsDefault = true;
            return next;
        }

        /// <summary>The tenant list with the default set to <paramref name="normalizedUrl"/> (the
        /// single-default invariant); null when no such tenant is listed.</summary>
        internal static IReadOnlyList<QuaritraTenant> DefaultQuaritraTenantSetTo(
            IReadOnlyList<QuaritraTenant> tenants, string normalizedUrl)
        {
            // Checked first so that an unknown URL clears no flags; otherwise the old default
            // would be lost and no new one set.
            if (!tenants.Any(t => QuaritraTenants.SameTenant(t.Url, normalizedUrl)))
                return null;
            var next = tenants.ToList();
            // Each flag is rewritten from the comparison, so only matching entries stay default,
            // whatever the stored flags were. The entries are the same objects the input list
            // holds, because ToList copies references of this class type.
            foreach (var t in next)
            {
                t.IsDefault = QuaritraTenants.SameTenant(t.Url, normalizedUrl);
            }
            return next;
        }

        /// <summary>
        /// Runs after every tenant command, including refused and failed ones.
        /// </summary>
        private void PushQuaritraTenantSettings()
        {
            Binder.PushSetting("dms.quaritra.tenants");
            Binder.PushSetting("dms.quaritra.tenantsEditable");
            // The status is pushed with quickCompare.availableActions because the set of Renvobex 365
            // tenants affects which quick-compare actions are offered.
            PushDmsAndQuickCompareSetting("dms.quaritra.status");
        }

        private void PushDmsAndQuickCompareSetting(string path)
        {
            Binder.PushSetting(path);
            Binder.PushSetting("quickCompare.availableActions");
        }

        /// <summary>
        /// _sharePoint is null here when Register never ran or the factory was null.
        /// </summary>
        protected override void DisposeCore()
        {
            _sharePoint?.Dispose();
            base.DisposeCore();
        }

        private void ImanageConnect(JToken payload)
        {
            try
            {
                // An absent or empty endpointUrl becomes a null Uri, leaving the choice of server
                // to the service. A non-empty value that is not an absolute URI makes new Uri
                // throw, and the catch below turns that into LastError.
                string url = payload?["endpointUrl"]?.ToString();
                Log.Info($"iManage connect: url={url ?? "<default>"}");
                var result = _imanageService?.Connect(string.IsNullOrEmpty(url) ? null : new Uri(url));
                var error = (result as ImanageFailure)?.ErrorMessage;
                Log.Info($"iManage connect result: succeeded={result?.Succeeded} error={error ?? "<none>"}");
                // A failed result stores its message, or the generic text when the result is not
                // an ImanageFailure or carries no message. A success, or a null result because
                // _imanageService is null, clears LastError to empty.
                ImanageConnectErrorState.LastError = result is { Succeeded: false }
                    ? error ?? "Connection failed"
                    : string.Empty;
                // In the catch block only lastConnectError is pushed, so status and endpoints keep
                // their last pushed values.
                PushDmsSetting("dms.imanage.lastConnectError");
                PushDmsSetting("dms.imanage.status");
                PushDmsSetting("dms.imanage.endpoints");
            }
            catch (Exception ex)
            {
                Log.Error("iManage connect failed", ex);
                ImanageConnectErrorState.LastError = ex.Message;
                PushDmsSetting("dms.imanage.lastConnectError");
            }
        }

        private void ImanageDisconnect(JToken payload)
        {
            string url = payload?["endpointUrl"]?.ToString();
            // A given endpointUrl disconnects only that endpoint; without one, the whole service
            // is disconnected.
            if (!string.IsNullOrEmpty(url))
                _imanageService?.DisconnectEndpoint(new Uri(url));
            else
                _imanageService?.Disconnect();

            PushDmsSetting("dms.imanage.status");
            PushDmsSetting("dms.imanage.endpoints");
        }

        private void ImanageAddEndpoint(JToken payload)
        {
            // Casting a missing token yields null, so an empty string stands in and the helpers
            // never receive null.
            string rawUrl = (string)payload?["url"] ?? "";
            var endpoints = AddedImanageEndpoint(
                ImanageServerUrls.HealedEndpoints(ImanageConfigurationRegistry.ImanageEndpointsJson.Value), rawUrl);
            if (endpoints == null)
            {
                // A malformed URL must not be reported as "already listed".
                if (ImanageServerUrls.TryNormalizeEndpoint(rawUrl, out var normalizedUrl))
                    Log.Info($"iManage add endpoint skipped, server already listed: {normalizedUrl}");
                else
                    Log.Warn("iManage add endpoint refused, not an https server URL");
            }
            else
            {
                // AddedImanageEndpoint appends last, so the final entry is the one just added.
                var added = endpoints[^1];
                Log.Info($"iManage add endpoint: {added.Name} ({added.Url})");
                ImanageConfigurationRegistry.ImanageEndpointsJson.Value = JsonConvert.SerializeObject(endpoints);
                // Only a first endpoint, which the helper marked as default, also becomes the
                // selected endpoint; later additions leave the selection alone.
                if (added.IsDefault)
                    _imanageEndpointStore?.SetSelectedEndpoint(new Uri(added.Url));
            }

            // Pushed in every case, including a refused or duplicate add.
            PushDmsSetting("dms.imanage.endpoints");
        }

        private void ImanageRemoveEndpoint(JToken payload)
        {
            string url = (string)payload?["url"] ?? "";
            Log.Info($"iManage remove endpoint: {url}");
            // Match by canonical URL: the client may send the raw URL while the store keeps the
            // healed form.
            ImanageServerUrls.TryNormalizeEndpoint(url, out var normalizedUrl);
            var endpoints = ImanageServerUrls.HealedEndpoints(ImanageConfigurationRegistry.ImanageEndpointsJson.Value);
            // Every entry matching the canonical URL is removed, and the list is written back even
            // when nothing matched.
            endpoints.RemoveAll(e => EndpointUrlEquals(e.Url, normalizedUrl));
            ImanageConfigurationRegistry.ImanageEndpointsJson.Value = JsonConvert.SerializeObject(endpoints);

            // If the removed endpoint was the selected one, fall back to the first remaining
            // endpoint (or null).
            if (ImanageServerUrls.TryNormalizeEndpoint(_imanageEndpointStore?.GetSelectedEndpoint()?.AbsoluteUri, out var selectedUrl)
                && EndpointUrlEquals(selectedUrl, normalizedUrl))
            {
                // The fallback is the first remaining entry in stored order, not the one flagged
                // as default. An empty list, or a Url that fails Uri.TryCreate, sets the selection
                // to null instead of throwing.
                var fallback = endpoints.FirstOrDefault();
                _imanageEndpointStore?.SetSelectedEndpoint(fallback != null && Uri.TryCreate(fallback.Url, UriKind.Absolute, out var fallbackUri)
                    ? fallbackUri
                    : null);
            }

            PushDmsSetting("dms.imanage.endpoints");
        }

        private void ImanageSetDefault(JToken payload)
        {
            string url = (string)payload?["url"] ?? "";
            Log.Info($"iManage set default endpoint: {url}");
            // Only a URL that normalizes changes the selection; the flag loop below runs
            // regardless.
            if (ImanageServerUrls.TryNormalizeEndpoint(url, out var normalizedUrl))
                _imanageEndpointStore?.SetSelectedEndpoint(new Uri(normalizedUrl));

            var endpoints = ImanageServerUrls.HealedEndpoints(ImanageConfigurationRegistry.ImanageEndpointsJson.Value);
            // Rewriting every flag keeps a single default: with A (default) and B, setting B
            // clears A and marks B.
            foreach (var ep in endpoints)
            {
                ep.IsDefault = EndpointUrlEquals(ep.Url, normalizedUrl);
            }

            ImanageConfigurationRegistry.ImanageEndpointsJson.Value = JsonConvert.SerializeObject(endpoints);
            PushDmsSetting("dms.imanage.endpoints");
        }

        private void NetDocsConnect(JToken payload)
        {
            // Initialize always precedes Login, and the status is pushed only after both have
            // returned.
            _netDocsSession?.Initialize();
            _netDocsSession?.Login();
            PushDmsSetting("dms.netdocuments.status");
        }

        private void NetDocsDisconnect(JToken payload)
        {
            // Disconnecting is done by forcing a token refresh on the session; the status is then
            // re-pushed.
            _netDocsSession?.ForceTokenRefresh();
            PushDmsSetting("dms.netdocuments.status");
        }

        /// <summary>
        /// This is also the callback handed to the SharePoint controller in Register.
        /// </summary>
        private void PushDmsSetting(string path)
        {
            Binder.PushSetting(path);
        }

        private void SharePointConnect(JToken payload)
        {
            // The returned task is not awaited, so the handler returns at once and pushes nothing
            // itself.
            _sharePoint?.ConnectAsync();
        }

        private void SharePointDisconnect(JToken payload)
        {
            _sharePoint?.DisconnectAsync();
        }

        private void SharePointAddAccount(JToken payload)
        {
            _sharePoint?.AddAccountAsync();
        }

        private void SharePointCancelSignIn(JToken payload)
        {
            _sharePoint?.CancelSignIn();
        }

        private void SharePointSignOutAccount(JToken payload)
        {
            string accountId = payload?["homeAccountId"]?.ToString();
            // Without homeAccountId the command is ignored and nothing is pushed.
            if (string.IsNullOrEmpty(accountId)) return;
            _sharePoint?.SignOutAccountAsync(accountId);
        }

        private void SharePointRefreshAccountValidity(JToken payload)
        {
            string accountId = payload?["homeAccountId"]?.ToString();
            if (string.IsNullOrEmpty(accountId)) return;
            _sharePoint?.RefreshAccountValidityAsync(accountId);
        }

        private void SharePointRefreshAccounts(JToken payload)
        {
            _sharePoint?.RefreshAllAccountsAsync();
        }

        private void ImanageSetEnabled(JToken payload)
        {
            // A missing payload or a missing enabled field counts as false, so the integration is
            // switched off; the other toggles below follow the same rule.
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.IsImanageEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.imanage.status");
        }

        private void NetDocumentsSetEnabled(JToken payload)
        {
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.NetDocsEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.netdocuments.status");
        }

        private void SharePointSetEnabled(JToken payload)
        {
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.IsSharePointEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.sharepoint.status");
        }

        private void WorldoxSetEnabled(JToken payload)
        {
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.IsWorldoxEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.worldox.status");
        }

        private void RenvobexSetEnabled(JToken payload)
        {
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.IsRenvobexEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.renvobex.status");
        }

        private void QuaritraSetEnabled(JToken payload)
        {
            bool enabled = payload?["enabled"]?.Value<bool>() ?? false;
            FeatureConfigurationRegistry.IsQuaritraEnabled.Value = enabled;
            PushDmsAndQuickCompareSetting("dms.quaritra.status");
        }

        // Renvobex 365 tenant commands. The tenant list holds a server URL and an optional name per
        // tenant.
        private void QuaritraAddTenant(JToken payload)
        {
            string url = (string)payload?["url"] ?? "";
            // Trimmed here, so a name made only of spaces reaches AddedQuaritraTenant empty and a
            // name is derived from the URL.
            string name = ((string)payload?["name"] ?? "").Trim();
            // The trailing slash is trimmed, so stored tenant URLs carry none. An exception from
            // normalization is caught by RegisterSafeCommand, which logs it and re-pushes the
            // tenant settings.
            string normalizedUrl = QuaritraTenantUrl.Normalize(url).AbsoluteUri.TrimEnd('/');
            Log.Info($"Renvobex 365 add tenant: {(name.Length > 0 ? name : "<derived>")} ({normalizedUrl})");
            // MutateQuaritraTenants calls this lambda with the freshly parsed stored list.
            MutateQuaritraTenants("add", tenants => AddedQuaritraTenant(tenants, normalizedUrl, name));
        }

        private void QuaritraRemoveTenant(JToken payload)
        {
            string url = (string)payload?["url"] ?? "";
            Log.Info($"Renvobex 365 remove tenant: {url}");
            // The raw URL is passed on unnormalized, and matching is left to
            // QuaritraTenants.SameTenant.
            MutateQuaritraTenants("remove", tenants => RemovedQuaritraTenant(tenants, url));
        }

        private void QuaritraSetDefaultTenant(JToken payload)
        {
            string url = (string)payload?["url"] ?? "";
            // Normalized the same way as when adding, so the default is compared against the form
            // in which tenants were stored.
            string normalizedUrl = QuaritraTenantUrl.Normalize(url).AbsoluteUri.TrimEnd('/');
            Log.Info($"Renvobex 365 set default tenant: {normalizedUrl}");
            MutateQuaritraTenants("set default", tenants => DefaultQuaritraTenantSetTo(tenants, normalizedUrl));
        }
    }
}
