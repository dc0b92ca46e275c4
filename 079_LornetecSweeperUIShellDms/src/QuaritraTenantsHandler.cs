using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms {
    /// <summary>
    /// Bridge-side handler for the Renvobex 365 tenant list: surfaces the roster and its sign-in
    /// states, and owns the enable switch and add / remove / set-default. Everything persists
    /// through <c>SweeperQuaritraSettings.TenantsJson</c>; tenant-list mutations are refused
    /// while that setting is policy-locked.
    /// </summary>
    internal sealed partial class QuaritraTenantsHandler : IShellTransportContributor, IDisposable {
        static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraTenantsHandler));

        readonly QuaritraSignInState      _signIn;
        readonly IQuaritraRemovedTenantCleanup _removedTenantCleanup;
        TransportHost?                        _transport;
        SettingsBinder?                       _binder;

        public QuaritraTenantsHandler(
            QuaritraSignInState      signInState,
            IQuaritraRemovedTenantCleanup removedTenantCleanup) {
            _signIn             = signInState;
            _removedTenantCleanup = removedTenantCleanup;
        }

        public void Attach(TransportHost transport, SettingsBinder binder) {
            _transport = transport;
            _binder    = binder;

            // Unsubscribe first so a repeated Attach never leaves two handlers on the event.
            _signIn.Changed -= OnSignInChanged;
            _signIn.Changed += OnSignInChanged;

            OnCommand("dms.quaritra.setEnabled", SetEnabled);
            OnCommand("dms.quaritra.addTenant", AddTenant);
            OnCommand("dms.quaritra.removeTenant", RemoveTenant);
            OnCommand("dms.quaritra.setDefaultTenant", SetDefaultTenant);
        }

        public void Dispose() {
            _signIn.Changed -= OnSignInChanged;
        }

        /// <summary>Tell the section the tenant list / sign-in states changed.</summary>
        void OnSignInChanged() {
            // Sign-in changes may arrive from outside the command path; a push failure is logged
            // rather than allowed to escape into the event source.
            try {
                _binder?.PushSetting("dms.quaritra.tenants");
            } catch (Exception ex) {
                Log.Warn("Failed to push the Renvobex 365 sign-in state", ex);
            }
        }

        // ---------------- transport settings ----------------

        /// <summary>The settings pushed down to the section: the enable switch and whether the
        /// user may edit it, the status, the tenant list and whether it is editable.</summary>
        public System.Collections.Generic.IEnumerable<ISetting> CreateSettings() {
            yield return new ReadOnlySetting<bool>  ("settings.quaritraEnabled",         () => QuaritraEnablement.IsEffectivelyEnabled);
            yield return new ReadOnlySetting<bool>  ("settings.quaritraEnabledEditable", () => SweeperQuaritraSettings.Enabled.IsUserEditable);
            yield return new ReadOnlySetting        ("dms.quaritra.status",              ()  => new { enabled      = SweeperQuaritraSettings.Enabled.Value,
                                                                                        editable     = !SweeperQuaritraSettings.Enabled.IsReadOnly,
                                                                                        needsConfirm = false,
                                                                                        error        = (string?) null,
                                                                                        tenantCount  = ProjectedTenants().Length });
            yield return new ReadOnlySetting        ("dms.quaritra.tenants",             ()  => ProjectedTenants());
            yield return new ReadOnlySetting<bool>  ("dms.quaritra.tenantsEditable",     () => !SweeperQuaritraSettings.TenantsJson.IsReadOnly);
        }

        object[] ProjectedTenants() =>
            ProjectTenants(SweeperQuaritraSettings.TenantsJson.Value,
                           SweeperQuaritraSettings.TenantsJson.IsReadOnly,
                           _signIn);

        // ---------------- tenant-list mutations ----------------

        /// <summary>Add a tenant by normalized URL — no-op (<c>null</c>) if it's already in the
        /// list. The first tenant becomes the default. A custom <c>name</c> labels the tenant
        /// (else derived from the URL).</summary>
        internal static IReadOnlyList<QuaritraTenant>? Added(IReadOnlyList<QuaritraTenant> tenants, string normalizedUrl, string name) {
            // Duplicate check uses SameTenant rather than string equality, so a URL differing only
            // in the way SameTenant tolerates is treated as already present.
            if (tenants.Any(t => QuaritraTenants.SameTenant(t.Url, normalizedUrl))) return null;
            var list = tenants.ToList();
            list.Add(new QuaritraTenant {
                Url      = normalizedUrl,
                Name     = name.Length > 0 ? name : QuaritraTenants.DeriveName(normalizedUrl),
                // the first tenant becomes the default
                IsDefault = list.Count == 0
            });
            return list;
        }

        /// <summary>Remove one tenant by URL — no-op (<c>null</c>) if absent. When the removed
        /// tenant was the default, the first remaining entry becomes the default.</summary>
        internal static IReadOnlyList<QuaritraTenant>? Removed(IReadOnlyList<QuaritraTenant> tenants, string url) {
            var list        = tenants.ToList();
            // ReSharper disable once PossibleMultipleEnumeration — tenants is a materialized list here.
            var removedWasDefault = tenants.Any(t => t.IsDefault && QuaritraTenants.SameTenant(t.Url, url));
            // RemoveAll counts every entry matching the URL, so duplicates are all dropped; a zero
            // count means the tenant was absent and nothing is persisted or cleaned up.
            if (list.RemoveAll(t => QuaritraTenants.SameTenant(t.Url, url)) == 0) return null;
            // Promotion happens only when the removed entry held the default and no survivor still
            // does; removing the last tenant leaves an empty list with no default.
            if (removedWasDefault && list.Count > 0 && list.All(t => !t.IsDefault))
                list[0].IsDefault = true; // promote the first remaining entry
            return list;
        }

        /// <summary>Set the default tenant by normalized URL — no-op (<c>null</c>) if absent.</summary>
        internal static IReadOnlyList<QuaritraTenant>? DefaultSetTo(IReadOnlyList<QuaritraTenant> tenants, string normalizedUrl) {
            if (tenants.All(t => !QuaritraTenants.SameTenant(t.Url, normalizedUrl))) return null;
            var list = tenants.ToList();
            // Sets the matching entry and clears every other, so after the call exactly the
            // matching tenants are default; entries are mutated in place, as ToList copies only
            // the references.
            foreach (var t in list) t.IsDefault = QuaritraTenants.SameTenant(t.Url, normalizedUrl);
            return list;
        }

        /// <summary>Flip the Renvobex 365 switch (refused when policy-locked) and push the
        /// state so the section status updates immediately.</summary>
        void SetEnabled(JToken? cmd) {
            // A missing or null "enabled" value turns the integration off.
            var enabled = (bool?) cmd?["enabled"] ?? false;
            if (SweeperQuaritraSettings.Enabled.IsReadOnly)
                Log.Warn("Ignoring dms.quaritra.setEnabled — policy-locked");
            else
                SweeperQuaritraSettings.Enabled.Value = enabled;
            // Pushed even when the change was refused, so a locked switch snaps back to the saved
            // value on the page.
            _binder?.PushSetting("dms.quaritra.status");
            _binder?.PushSetting("settings.quaritraEnabled");
        }

        // ---------------- commands ----------------

        void AddTenant(JToken? cmd) {
            var url  = (string?) cmd?["url"] ?? "";
            var name = ((string?) cmd?["name"] ?? "").Trim();
            // Normalize runs before the lock check and the mutation; an invalid URL throws here,
            // and the OnCommand wrapper logs it and re-pushes state so the page reverts.
            var normalized = QuaritraTenantUrl.Normalize(url).AbsoluteUri.TrimEnd('/'); // validates the URL
            Log.Info($"Renvobex 365 add tenant: {(name.Length > 0 ? name : "<derived>")} ({normalized})");
            MutateTenants("add", tenants => Added(tenants, normalized, name));
        }

        void RemoveTenant(JToken? cmd) {
            // Unlike add and set-default, the URL is passed on as received, with no normalization,
            // both to Removed and to the cleanup.
            var url = (string?) cmd?["url"] ?? "";
            Log.Info($"Renvobex 365 remove tenant: {url}");
            // Cleanup runs only when an entry was actually removed; a refused or absent removal
            // leaves session state untouched.
            if (!MutateTenants("remove", tenants => Removed(tenants, url))) return;

            // forget the removed tenant's session state; fire-and-forget.
            _removedTenantCleanup.ForgetAsync(url);
        }

        void SetDefaultTenant(JToken? cmd) {
            var url = (string?) cmd?["url"] ?? "";
            // Normalized the same way as AddTenant so the stored URL and this one compare
            // consistently.
            var normalized = QuaritraTenantUrl.Normalize(url).AbsoluteUri.TrimEnd('/');
            Log.Info($"Renvobex 365 set default tenant: {normalized}");
            MutateTenants("set default", tenants => DefaultSetTo(tenants, normalized));
        }

        // ---------------- plumbing ----------------

        void OnCommand(string name, Action<JToken?> handler) {
            // Every handler runs inside this wrapper; a thrown exception is logged and the full
            // state pushed, so the page never holds an unconfirmed change.
            _transport?.OnCommand(name, payload => {
                try {
                    handler(payload);
                } catch (Exception ex) {
                    Log.Error($"Command '{name}' failed", ex);
                    // Pushes all four settings, since the failing command could have touched
                    // either the tenant list or the enable switch.
                    PushState();
                }
            });
        }

        /// <summary>Load → run <paramref name="mutation"/> → persist + push when it changed the
        /// list (a null result is a deliberate no-op). Returns whether it changed.</summary>
        bool MutateTenants(string what, Func<IReadOnlyList<QuaritraTenant>, IReadOnlyList<QuaritraTenant>?> mutation) {
            // Backstop for the editable flag: the page may still send mutations while the setting
            // is read-only.
            if (TenantsLocked(what)) return false;
            var updated = mutation(LoadTenants());
            if (updated != null) PersistTenants(updated);
            // Pushed even when the mutation was a no-op, so the page re-renders from the saved
            // list rather than its own optimistic state.
            PushState();
            return updated != null;
        }

        /// <summary>True (and logged) when the tenant-list setting is policy-locked — the
        /// editable signal's backstop.</summary>
        bool TenantsLocked(string what) {
            // Only TenantsJson's lock matters here; the enable switch has its own check in
            // SetEnabled.
            if (!SweeperQuaritraSettings.TenantsJson.IsReadOnly) return false;
            Log.Warn($"Renvobex 365 {what} tenant refused: the tenant list is managed by policy.");
            PushState();
            return true;
        }

        static void PersistTenants(IEnumerable<QuaritraTenant> tenants) =>
            SweeperQuaritraSettings.TenantsJson.Value = QuaritraTenants.Serialize(tenants);

        // Push the tenant list, its editability, the status and the enabled flag down to the section.
        void PushState() {
            _binder?.PushSetting("dms.quaritra.tenants");
            _binder?.PushSetting("dms.quaritra.tenantsEditable");
            _binder?.PushSetting("dms.quaritra.status");
            _binder?.PushSetting("settings.quaritraEnabled");
        }
    }
}
