/*
 * Holds one iManage session's token, endpoint and app ID, resolves the customer and user IDs,
 * builds partner-app dialog URLs and shows those URLs in a webview window that collects posted
 * messages. InitializeContext must succeed first, because both URL builders read the CustomerId
 * and UserId it sets. GetDialogToken supplies the dialog token those URLs embed. ShowDialog wraps
 * the URL and the caller's type sets in a DialogMessagePolicy and asks DmsDialogWindowHost to
 * create an ImanageDialogWindow, passing the timeout through to the window's factory.
 */
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs;

internal sealed class ImanageDialogContext
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDialogContext));

    /// <summary>
    /// Passed to every DialogMessagePolicy built here, alongside the caller's closeOnTypes.
    /// </summary>
    private static readonly string[] DefaultCloseTypes = { "cancel", "unauthorized" };

    private readonly ImanageRestClient _restClient;
    private readonly string _accessToken;
    private readonly string _endpointUrl;
    private readonly string _appId;
    private readonly IDmsDialogBrowserSetup _browserSetup;

    public ImanageDialogContext(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        IDmsDialogBrowserSetup browserSetup)
    {
        _restClient = restClient;
        _accessToken = accessToken;
        _endpointUrl = endpointUrl;
        _appId = appId;
        _browserSetup = browserSetup;
    }

    public string CustomerId { get; private set; }
    public string UserId { get; private set; }

    /// <summary>
    /// Gets both IDs from one GetUserInfo call. A null or empty customer ID logs an error, returns
    /// false and leaves both properties unchanged. A missing user ID is accepted, which is why the
    /// URL builders add userId only when it is present.
    /// </summary>
    public bool InitializeContext()
    {
        var (customerId, userId) = _restClient.GetUserInfo(_accessToken, _endpointUrl);

        if (string.IsNullOrEmpty(customerId))
        {
            Log.Error("iManage dialog: could not resolve customer ID.");
            return false;
        }

        CustomerId = customerId;
        UserId = userId;
        return true;
    }

    public string GetDialogToken()
    {
        return _restClient.GetDialogToken(_accessToken, _endpointUrl);
    }

    /// <summary>
    /// Opens an embedded webview, loads <paramref name="dialogUrl"/>, and captures postMessage
    /// messages from iManage. Returns when a message with a registered close type arrives or timeout.
    /// </summary>
    /// <param name="acceptTypes">if set, only messages with these types are collected; others are silently ignored</param>
    /// <param name="closeOnTypes">message types that close the dialog</param>
    /// <param name="timeout">maximum time to wait before auto-cancelling</param>
    public IReadOnlyList<JObject> ShowDialog(
        string dialogUrl,
        string windowTitle,
        HashSet<string> closeOnTypes,
        HashSet<string> acceptTypes = null,
        TimeSpan? timeout = null)
    {
        // A relative or malformed URL returns an empty list without opening a window, the same
        // result as a dialog that collected nothing.
        if (!Uri.TryCreate(dialogUrl, UriKind.Absolute, out var url))
        {
            Log.Warn("iManage dialog: could not parse dialog URL, skipping bridge injection. url=" + dialogUrl);
            return Array.Empty<JObject>();
        }

        // The policy keeps the parsed URL, and the window reads its TrustedOrigin to limit which
        // pages and messages the bridge script handles.
        var policy = new DialogMessagePolicy(url, acceptTypes, closeOnTypes, DefaultCloseTypes);

        return DmsDialogWindowHost.ShowDialog("iManage",
            t => new ImanageDialogWindow(url, windowTitle, policy, t, _browserSetup), timeout);
    }

    public string BuildFilePickerUrl(
        string dialogToken,
        string mode,
        string startFolder = null,
        string fileName = null,
        bool multiSelect = false,
        string actions = null,
        string typeFilters = null,
        string types = null)
    {
        // TrimEnd keeps an endpoint that ends in '/' from producing a double slash.
        var baseUrl = _endpointUrl.TrimEnd('/') + "/work/partner-apps/" + _appId + "/dialogs/file-picker/";

        var queryParams = $"protocol=postmessage" +
                          $"&dialogToken={Uri.EscapeDataString(dialogToken)}" +
                          $"&customerId={Uri.EscapeDataString(CustomerId)}";

        if (!string.IsNullOrEmpty(UserId))
        {
            queryParams += $"&userId={Uri.EscapeDataString(UserId)}";
        }

        // types, typeFilters and actions are appended without escaping, so callers must pass
        // values that are already URL-safe. types falls back to "document,email" only when it is
        // null; an empty string is kept as empty.
        queryParams += $"&types={types ?? "document,email"}";
        queryParams += $"&mode={Uri.EscapeDataString(mode)}";

        if (multiSelect)
        {
            // Multi-select always turns on both flags together.
            queryParams += "&multiselect=true&multiselectVersion=true";
        }

        if (!string.IsNullOrEmpty(fileName))
        {
            queryParams += $"&filename={Uri.EscapeDataString(fileName)}";
        }

        if (!string.IsNullOrEmpty(startFolder))
        {
            queryParams += $"&start={Uri.EscapeDataString(startFolder)}";
        }

        if (!string.IsNullOrEmpty(typeFilters))
        {
            queryParams += $"&typefilters={typeFilters}";
        }

        if (!string.IsNullOrEmpty(actions))
        {
            queryParams += $"&actions={actions}";
        }

        Log.Info($"iManage dialog: BuildFilePickerUrl mode={mode}, actions={actions}, typefilters={typeFilters}, filename={fileName}, appId={_appId}");
        return baseUrl + "?" + queryParams;
    }

    /// <summary>
    /// Builds the document-properties URL the same way as the file picker. The escaped document id
    /// is always included, so documentId must be non-null. action is escaped, but typeFilters is
    /// appended as given.
    /// </summary>
    public string BuildDocumentPropertiesUrl(string dialogToken, string documentId,
        string action = null, string typeFilters = null)
    {
        var baseUrl = _endpointUrl.TrimEnd('/') + "/work/partner-apps/" + _appId + "/dialogs/document-properties/";

        var queryParams = $"protocol=postmessage" +
                          $"&dialogToken={Uri.EscapeDataString(dialogToken)}" +
                          $"&customerId={Uri.EscapeDataString(CustomerId)}" +
                          $"&id={Uri.EscapeDataString(documentId)}";

        if (!string.IsNullOrEmpty(UserId))
        {
            queryParams += $"&userId={Uri.EscapeDataString(UserId)}";
        }

        if (!string.IsNullOrEmpty(action))
        {
            queryParams += $"&action={Uri.EscapeDataString(action)}";
        }

        if (!string.IsNullOrEmpty(typeFilters))
        {
            queryParams += $"&typefilters={typeFilters}";
        }

        Log.Info($"iManage dialog: BuildDocumentPropertiesUrl action={action}, typefilters={typeFilters}, id={documentId}, appId={_appId}");
        return baseUrl + "?" + queryParams;
    }
}
