#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Identity;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.WebFrame.Abstractions.Settings;
using LogManager = log4net.LogManager;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Settings schema for the Desktop &gt; DMS section.
/// Exposes DMS integration toggles, server URLs, communication port and logging.
/// </summary>
public static partial class DmsSettingsSchema
{
    private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(DmsSettingsSchema));

    /// <param name="imanageService">
    /// The active <see cref="IImanageService"/>; drives <c>dms.imanage.status</c>.
    /// </param>
    /// <param name="imanageEndpointStore">
    /// Persisted DMS root-URL store; drives the selectable DMS URL list.
    /// </param>
    /// <param name="netDocsSession">
    /// The active <see cref="INetDocsSession"/>; drives <c>dms.netdocuments.status</c>.
    /// </param>
    /// <param name="sharePointService">
    /// The active <see cref="ISharePointService"/>; used with <paramref name="sharePointAuth"/> to drive <c>dms.sharepoint.status</c>.
    /// </param>
    /// <param name="sharePointAuth">Host-owned OAuth coordinator; admin account count contributes to SharePoint status.</param>
    /// <param name="features">
    /// Licence-state resolver; drives <c>dms.sectionVisible</c> from the legal-mode flag.
    /// </param>
    public static IEnumerable<ISetting> CreateSettings(
        IImanageService? imanageService = null,
        IImanageEndpointStore? imanageEndpointStore = null,
        INetDocsSession? netDocsSession = null,
        ISharePointService? sharePointService = null,
        IAuthCoordinator? sharePointAuth = null,
        Func<LicensedFeatures>? features = null)
    {
        // ---- Read-only diagnostic — last DMS connection error ---------------
        yield return new ReadOnlySetting<string?>(
            "dms.imanage.lastConnectError",
            () => ImanageConnectErrorState.LastError);

        yield return new ReadOnlySetting<string?>(
            "dms.sharepoint.lastConnectError",
            () => SharePointConnectErrorState.LastError);

        // ---- Section visibility — follows the legal-mode flag, true when unknown ------------
        yield return new ReadOnlySetting<bool>(
            "dms.sectionVisible",
            () => features?.Invoke().IsLegalMode ?? true);

        // ---- Load latest DMS pair (compare launch payload) ------------------
        yield return new Setting<bool>(
            "dms.loadLatestPair",
            "dms.setLoadLatestPair",
            () => FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value,
            value => FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value = value);

        // Each editable setting has a companion flag that mirrors IsReadOnly on the same registry
        // entry. Adding a setting means adding its flag under the matching key.
        yield return new ReadOnlySetting<bool>(
            "dms.loadLatestPairEditable",
            () => !FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.IsReadOnly);

        // ---- Preferred previous version for DMS → Load latest pair ----------
        yield return new Setting<DmsPreviousVersionStrategy, string>(
            "dms.previousVersionStrategy",
            "dms.setPreviousVersionStrategy",
            () => FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value,
            value => FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value = value,
            toJs: value => value switch
            {
                DmsPreviousVersionStrategy.ImmediatePrevious => "immediatePrevious",
                DmsPreviousVersionStrategy.PreviousMajor     => "previousMajor",
                _                                            => "immediatePrevious",
            },
            fromJs: value => value switch
            {
                "previousMajor" => DmsPreviousVersionStrategy.PreviousMajor,
                _               => DmsPreviousVersionStrategy.ImmediatePrevious,
            });

        // The strategy converters map every unknown value to ImmediatePrevious in both directions.
        // A new enum member would round-trip as ImmediatePrevious until it is added to both
        // switches.
        yield return new ReadOnlySetting<bool>(
            "dms.previousVersionStrategyEditable",
            () => !FeatureConfigurationRegistry.DmsVersionSelectionStrategy.IsReadOnly);

        // ---- Communication Port ---------------------------------------------
        const string defaultPrimaryPort = "4764";

        // The UI edits the port as text while the store holds an int, where 0 means "use the
        // default". Typing "5000" stores 5000, while "4764", "" or "abc" store 0. A stored 0 or
        // negative value reads back as "4764", so the default port never gets persisted as an
        // explicit override.
        yield return new Setting<string, int>(
            "dms.customPort",
            "dms.setCustomPort",
            () => HttpListenerConfigurationRegistry.CommunicationPort.Value,
            value => HttpListenerConfigurationRegistry.CommunicationPort.Value = value,
            toJs:   portStr =>
            {
                // Empty string / unparseable / default → 0 → "Use default"
                return int.TryParse(portStr, out var p) && portStr != defaultPrimaryPort ? p : 0;
            },
            fromJs: port => port > 0
                ? port.ToString(System.Globalization.CultureInfo.InvariantCulture)
                : defaultPrimaryPort);

        yield return new ReadOnlySetting<bool>(
            "dms.customPortEditable",
            () => !HttpListenerConfigurationRegistry.CommunicationPort.IsReadOnly);

        // ---- iManage Work ---------------------------------------------------
        yield return new ReadOnlySetting(
            "dms.imanage.status",
            () =>
            {
                // The identity is read only while connected, and a throwing UserIdentity leaves it
                // null. This keeps the status object readable whatever state the service is in.
                var connected = imanageService?.Connected ?? false;
                string? identity = null;
                if (connected)
                {
                    try { identity = imanageService?.UserIdentity; }
                    catch { /* fall back to null */ }
                }
                return new
                {
                    enabled    = FeatureConfigurationRegistry.IsImanageEnabled.Value,
                    editable   = !FeatureConfigurationRegistry.IsImanageEnabled.IsReadOnly,
                    connected,
                    identity,
                };
            });

        // The getters are lambdas evaluated on each read, so the list reflects the store and
        // connections live rather than a snapshot taken at creation.
        yield return new ReadOnlySetting(
            "dms.imanage.endpoints",
            () => ReadImanageEndpoints(imanageService, imanageEndpointStore));

        yield return new Setting<bool>(
            "dms.imanage.autoLogin",
            "dms.imanage.setAutoLogin",
            () => FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value,
            value => FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value = value);

        yield return new ReadOnlySetting<bool>(
            "dms.imanage.autoLoginEditable",
            () => !FeatureConfigurationRegistry.ImanageAutoLogInEnabled.IsReadOnly);

        yield return new Setting<bool>(
            "dms.imanage.openAfterExport",
            "dms.imanage.setOpenAfterExport",
            () => FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value,
            value => FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value = value);

        yield return new ReadOnlySetting<bool>(
            "dms.imanage.openAfterExportEditable",
            () => !FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.IsReadOnly);

        yield return new Setting<bool>(
            "dms.imanage.useSystemBrowser",
            "dms.imanage.setUseSystemBrowser",
            () => ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.Value,
            value =>
            {
                // The new value is written first. Turning the option off also clears skip-confirm,
                // while turning it on leaves skip-confirm as it was.
                ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.Value = value;

                // Unchecking the advanced option re-enables the in-app sign-in
                // prompt, so a later system-browser sign-in warns again.
                if (!value)
                    ImanageConfigurationRegistry.ImanageSystemBrowserSkipConfirm.Value = false;
            });

        yield return new ReadOnlySetting<bool>(
            "dms.imanage.useSystemBrowserEditable",
            () => !ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.IsReadOnly);

        // This value lives outside the configuration registry, so it has no matching Editable
        // flag. An unknown (null) state reads as off.
        yield return new Setting<bool>(
            "dms.imanage.extraLogging",
            "dms.imanage.setExtraLogging",
            () => Updater.WindowsUtils.GetImanageLogging() ?? false,
            value => Updater.WindowsUtils.SetImanageLogging(value));

        // Null is coerced to empty in both directions, so the UI and the store never see null.
        yield return new Setting<string>(
            "dms.imanage.customClientId",
            "dms.imanage.setCustomClientId",
            () => ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value ?? string.Empty,
            value => ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value = value ?? string.Empty);

        yield return new ReadOnlySetting<bool>(
            "dms.imanage.customClientIdEditable",
            () => !ImanageConfigurationRegistry.ImanageOnPremisesClientId.IsReadOnly);

        // ---- NetDocuments ----------------------------------------------------
        yield return new ReadOnlySetting(
            "dms.netdocuments.status",
            () => new
            {
                enabled  = FeatureConfigurationRegistry.NetDocsEnabled.Value,
                editable = !FeatureConfigurationRegistry.NetDocsEnabled.IsReadOnly,
                connected = !string.IsNullOrEmpty(netDocsSession?.UserName),
                identity  = netDocsSession?.UserName,
            });

        yield return new Setting<bool>(
            "dms.netdocuments.checkIn",
            "dms.netdocuments.setCheckIn",
            () => FeatureConfigurationRegistry.NetDocsCheckInOn.Value,
            value => FeatureConfigurationRegistry.NetDocsCheckInOn.Value = value);

        yield return new ReadOnlySetting<bool>(
            "dms.netdocuments.checkInEditable",
            () => !FeatureConfigurationRegistry.NetDocsCheckInOn.IsReadOnly);

        // ---- SharePoint ------------------------------------------------------
        yield return new ReadOnlySetting(
            "dms.sharepoint.status",
            () =>
            {
                // SharePoint counts as connected when there is either a current username or at
                // least one stored account. Signed-in accounts can therefore exist without an
                // active user session.
                var accountCount = SharePointConnectionsController.SafeAccountCount(sharePointAuth);
                var username     = sharePointService?.CurrentUsername;
                return new
                {
                    enabled  = FeatureConfigurationRegistry.IsSharePointEnabled.Value,
                    editable = !FeatureConfigurationRegistry.IsSharePointEnabled.IsReadOnly,
                    connected = !string.IsNullOrEmpty(username) || accountCount > 0,
                    identity  = username,
                    accountCount,
                };
            });

        yield return new ReadOnlySetting(
            "dms.sharepoint.accounts",
            () => SharePointConnectionsController.ReadAccounts(sharePointAuth!)
                .Select(CompareSharePointAccount.From)
                .ToArray());

        yield return new ReadOnlySetting<bool>(
            "dms.sharepoint.signInPending",
            () => SharePointConnectionsController.IsSignInPending);

        yield return new Setting<bool>(
            "dms.sharepoint.hideMinorVersions",
            "dms.sharepoint.setHideMinorVersions",
            () => FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value,
            value => FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value = value);

        yield return new ReadOnlySetting<bool>(
            "dms.sharepoint.hideMinorVersionsEditable",
            () => !FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.IsReadOnly);

        // ---- OneDrive (placeholder) ------------------------------------------
        yield return new ReadOnlySetting(
            "dms.onedrive.status",
            () => new
            {
                enabled   = false,
                editable  = true,
                connected = false,
                identity  = (string?)null,
            });

        // ---- Worldox (placeholder) ------------------------------------------
        yield return new ReadOnlySetting(
            "dms.worldox.status",
            () => new
            {
                enabled   = FeatureConfigurationRegistry.IsWorldoxEnabled.Value,
                editable  = !FeatureConfigurationRegistry.IsWorldoxEnabled.IsReadOnly,
                connected = false,
                identity  = (string?)null,
            });

        // ---- Renvobex (placeholder) --------------------------------------------
        yield return new ReadOnlySetting(
            "dms.renvobex.status",
            () => new
            {
                enabled   = FeatureConfigurationRegistry.IsRenvobexEnabled.Value,
                editable  = !FeatureConfigurationRegistry.IsRenvobexEnabled.IsReadOnly,
                connected = false,
                identity  = (string?)null,
            });

        // ---- Renvobex 365 (cloud-only; multi-tenant) ---------------------------
        yield return new ReadOnlySetting(
            "dms.quaritra.status",
            () => new
            {
                enabled     = FeatureConfigurationRegistry.IsQuaritraEnabled.Value,
                editable    = !FeatureConfigurationRegistry.IsQuaritraEnabled.IsReadOnly,
                connected   = false,
                identity    = (string?)null,
                tenantCount = ReadQuaritraTenants().Length,
            });

        // Each read re-parses the stored JSON. The status tenantCount comes from a separate parse
        // of the same value.
        yield return new ReadOnlySetting(
            "dms.quaritra.tenants",
            () => ReadQuaritraTenants());

        yield return new ReadOnlySetting<bool>(
            "dms.quaritra.tenantsEditable",
            () => !FeatureConfigurationRegistry.QuaritraTenantsJson.IsReadOnly);
    }

    /// <summary>
    /// Projects the persisted Renvobex 365 tenants JSON list into a display rows array.
    /// </summary>
    internal static object[] ReadQuaritraTenants()
    {
        // The read-only flag is passed along with the JSON so the projection can take the entry's
        // editability into account.
        return ProjectQuaritraTenants(
            FeatureConfigurationRegistry.QuaritraTenantsJson.Value,
            FeatureConfigurationRegistry.QuaritraTenantsJson.IsReadOnly);
    }

    /// <summary>
    /// One row per parsed tenant (url, name, isDefault), each editable unless the stored list is
    /// read-only; unparseable JSON gives no rows and a warning in the log.
    /// </summary>
    private static object[] ProjectQuaritraTenants(string? tenantsJson, bool readOnly)
    {
        return Lornetec.Dms.Quaritra.QuaritraTenants.Parse(tenantsJson, message => Log.Warn(message))
            .Select(tenant => (object)new
            {
                url       = tenant.Url,
                name      = tenant.Name,
                isDefault = tenant.IsDefault,
                editable  = !readOnly,
            })
            .ToArray();
    }

    /// <summary>
    /// Selectable DMS URL list — persisted URLs first, then the policy endpoints the store
    /// reports that are not already listed. De-duplication is on the normalised URL
    /// (see <see cref="NormalizeUrlForCompare"/>). The persisted store is never mutated here.
    /// </summary>
    private static object[] ReadImanageEndpoints(
        IImanageService? imanageService,
        IImanageEndpointStore? imanageEndpointStore)
    {
        try
        {
            // The selected endpoint is normalised once with the same key function as every row.
            // Each row's "selected" flag is then a plain key comparison.
            var selected = NormalizeUrlForCompare(imanageEndpointStore?.GetSelectedEndpoint()?.ToString());

            var persisted = ImanageServerUrls.HealedEndpoints(
                ImanageConfigurationRegistry.ImanageEndpointsJson.Value);

            // GetPolicyEndpoints is best-effort; without a store the persisted list renders as-is.
            var policy = imanageEndpointStore?.GetPolicyEndpoints() ?? Array.Empty<Uri>();
            // These policy keys only flag persisted rows that a policy also supplies. Rows are
            // added or skipped according to the seen set below.
            var policyKeys = new HashSet<string>(
                System.Linq.Enumerable.Select(policy, u => NormalizeUrlForCompare(u.ToString())),
                StringComparer.OrdinalIgnoreCase);

            // The seen set is shared by both loops and the fallback. A URL that appears as a
            // persisted entry and also as a policy endpoint yields a single row, which keeps the
            // persisted name.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var items = new List<object>();

            // Persisted entries go first so their user-given names and order win over policy
            // entries. Entries with an empty key are dropped.
            foreach (var ep in persisted)
            {
                var key = NormalizeUrlForCompare(ep.Url);
                if (string.IsNullOrEmpty(key) || !seen.Add(key))
                    continue;

                items.Add(BuildDmsUrlRow(ep.Url, ep.Name, policyKeys.Contains(key), selected, imanageService));
            }

            // Policy endpoints the user has never typed in.
            foreach (var uri in policy)
            {
                var key = NormalizeUrlForCompare(uri.ToString());
                if (string.IsNullOrEmpty(key) || !seen.Add(key))
                    continue;

                // A policy endpoint has no stored name, so its host is used for display.
                items.Add(BuildDmsUrlRow(uri.ToString(), UrlHost(uri.ToString()), isPolicy: true, selected, imanageService));
            }

            // Defensive: when neither set yields a row, the current selection still shows up.
            var selectedEndpoint = imanageEndpointStore?.GetSelectedEndpoint();
            // This runs only when no row was produced at all, so the current selection is never
            // hidden. A selection that sits alongside other rows but matches none of them is not
            // added.
            if (selectedEndpoint != null && items.Count == 0)
            {
                var key = NormalizeUrlForCompare(selectedEndpoint.ToString());
                if (!string.IsNullOrEmpty(key) && seen.Add(key))
                    items.Add(BuildDmsUrlRow(selectedEndpoint.ToString(), UrlHost(selectedEndpoint.ToString()), isPolicy: false, selected, imanageService));
            }

            return items.ToArray();
        }
        catch
        {
            // Any failure while reading the store, healing the JSON or querying connections yields
            // an empty list instead of breaking the whole settings read.
            return Array.Empty<object>();
        }
    }

    /// <summary>
    /// Builds one selectable server-URL row for the DMS settings list.
    /// </summary>
    /// <param name="url">The endpoint URL.</param>
    /// <param name="name">The display name, or <c>null</c> / empty for none.</param>
    /// <param name="isPolicy">
    /// <c>true</c> when this row is a policy endpoint rather than a custom URL.
    /// </param>
    /// <param name="selectedUrl">
    /// The normalised selected DMS URL, or <c>null</c> when nothing is configured.
    /// </param>
    /// <param name="imanageService">
    /// The active service, used to report which endpoints have a live connection;
    /// <c>null</c> when there is none.
    /// </param>
    private static object BuildDmsUrlRow(
        string url,
        string? name,
        bool isPolicy,
        string? selectedUrl,
        IImanageService? imanageService)
    {
        // With no selection, no row is marked selected.
        var isSelected = selectedUrl != null
            && string.Equals(NormalizeUrlForCompare(url), selectedUrl, StringComparison.OrdinalIgnoreCase);
        // Blank URLs are never passed to IsEndpointConnected, and a missing service reports the
        // row as disconnected.
        var isConnected = !string.IsNullOrWhiteSpace(url)
            && (imanageService?.IsEndpointConnected(url) ?? false);

        return new
        {
            url,
            name,
            isPolicy,
            selected    = isSelected,
            connected   = isConnected,
        };
    }

    /// <summary>
    /// Normalises a DMS root URL to a comparison key up to and including the path, ignoring
    /// query, fragment, and trailing slashes. Falls back to trimmed lower-case on parse failure.
    /// </summary>
    private static string? NormalizeUrlForCompare(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;

        try
        {
            // Leaf-aware so a claim-discovered specific eOffice endpoint
            // (".../eOffice/cs.dll") stays distinct from the base portal URL.
            var uri = new Uri(url!);
            return uri
                .GetLeftPart(UriPartial.Path)
                .TrimEnd('/')
                .ToLowerInvariant();
        }
        catch
        {
            // The fallback only trims trailing slashes and lower-cases the text. Query and
            // fragment are kept, so an unparsable URL matches only text that differs from it in
            // case or trailing slashes.
            return url!.TrimEnd('/').ToLowerInvariant();
        }
    }

    /// <summary>Display-name fallback: the URL's host, else the URL itself.</summary>
    private static string UrlHost(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return string.Empty;

        try
        {
            // Host throws for relative URIs and the constructor throws for malformed text. In both
            // cases the raw URL becomes the display name.
            return new Uri(url!).Host;
        }
        catch
        {
            return url ?? string.Empty;
        }
    }
}
