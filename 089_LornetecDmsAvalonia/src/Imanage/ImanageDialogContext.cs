/*
 * Resolves the signed-in customer and user IDs through the REST client, builds iManage partner-app
 * dialog URLs from them, and shows those dialogs in a browser window whose postMessage traffic is
 * filtered by a DialogMessagePolicy. InitializeContext has to succeed before either URL builder
 * runs, because both read CustomerId with the null-forgiving operator and pass it to
 * Uri.EscapeDataString, which throws on null. The endpoint URL and app ID captured at construction
 * form the base of every dialog URL. ShowDialog reduces the full Show result to the collected
 * messages.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Manages iManage DMS dialog windows in the Avalonia browser and talks to the DMS REST API.
/// </summary>
internal sealed class ImanageDialogContext
{
    static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDialogContext));

    /// <summary>
    /// ShowDialog passes these as the cancellation types to the message policy, alongside the
    /// caller's close and accept types.
    /// </summary>
    static readonly string[] WindowClosingCancellationTypes = { "cancel", "unauthorized" };

    readonly ImanageRestClient _restClient;
    readonly string? _accessToken;
    readonly string? _endpointUrl;
    readonly string? _appId;
    readonly IDmsDialogBrowserSetup _browserSetup;

    public ImanageDialogContext(
        ImanageRestClient restClient,
        string? accessToken,
        string? endpointUrl,
        string appId,
        IDmsDialogBrowserSetup browserSetup)
    {
        _restClient = restClient;
        _accessToken = accessToken;
        _endpointUrl = endpointUrl;
        _appId = appId;
        _browserSetup = browserSetup;
    }

    public string? CustomerId { get; private set; }

    public string? UserId { get; private set; }

    /// <summary>
    /// Returns false and leaves CustomerId and UserId unchanged when the customer ID comes back
    /// null or empty. A null user ID is still stored, and the URL builders then omit the userId
    /// parameter.
    /// </summary>
    public bool InitializeContext()
    {
        (string? customerId, string? userId) = _restClient.GetUserInfo(_accessToken, _endpointUrl);

        if (string.IsNullOrEmpty(customerId))
        {
            Log.Error("iManage dialog: could not resolve customer ID.");
            return false;
        }

        CustomerId = customerId;
        UserId = userId;
        return true;
    }

    public string? GetDialogToken() => _restClient.GetDialogToken(_accessToken, _endpointUrl);

    /// <summary>
    /// Shows a DMS dialog browser window and blocks until it closes, returning the collected
    /// postMessage envelopes (close messages excluded).
    /// </summary>
    public IReadOnlyList<JObject> ShowDialog(
        string dialogUrl,
        string windowTitle,
        HashSet<string> closeOnTypes,
        HashSet<string>? acceptTypes = null,
        TimeSpan? timeout = null)
    {
        // Only the Messages of the DmsDialogResult reach the caller, so callers of this overload
        // cannot tell an empty answer from an unanswered dialog.
        return Show(dialogUrl, windowTitle, closeOnTypes, acceptTypes, WindowClosingCancellationTypes, timeout)
            .Messages;
    }

    public DmsDialogResult Show(
        string dialogUrl,
        string windowTitle,
        HashSet<string> closeOnTypes,
        HashSet<string>? acceptTypes,
        IEnumerable<string>? cancellationTypes,
        TimeSpan? timeout = null)
    {
        // A relative or malformed URL shows no window and yields DmsDialogResult.Unanswered.
        if (!Uri.TryCreate(dialogUrl, UriKind.Absolute, out Uri? dialogUri))
        {
            Log.Warn("iManage dialog: could not parse dialog URL, skipping bridge injection. url=" + ImanageDialogUrl.PathOnly(dialogUrl));
            return DmsDialogResult.Unanswered;
        }

        var policy = new DialogMessagePolicy(dialogUri, acceptTypes, closeOnTypes, cancellationTypes);

        // The host calls this factory with the timeout it computes for the window, so each
        // ImanageDialogWindow shares the same dialog URI, policy and browser setup.
        return DmsDialogWindowHost.Show(
            "iManage",
            windowTimeout => new ImanageDialogWindow(dialogUri, windowTitle, policy, windowTimeout, _browserSetup),
            timeout);
    }

    /// <summary>Builds the file-picker dialog URL.</summary>
    public string BuildFilePickerUrl(string dialogToken, string mode, string? startFolder = null,
        string? fileName = null, bool multiSelect = false, string? actions = null, string? typeFilters = null,
        string? types = null)
    {
        string baseUrl = _endpointUrl!.TrimEnd('/') + "/work/partner-apps/" + _appId + "/dialogs/file-picker/";

        string qs = $"protocol=postmessage" +
                    $"&dialogToken={Uri.EscapeDataString(dialogToken)}&customerId={Uri.EscapeDataString(CustomerId!)}";

        if (!string.IsNullOrEmpty(UserId))
        {
            qs += "&userId=" + Uri.EscapeDataString(UserId);
        }

        // The types value, like typefilters and actions below, is appended without escaping, so
        // "document,email" reaches the query with its comma as written.
        qs += "&types=" + (types ?? "document,email");

        // With mode "open", no options and UserId "u1", the query so far reads
        // protocol=postmessage&dialogToken=…&customerId=…&userId=u1&types=document,email&mode=open.
        qs += "&mode=" + Uri.EscapeDataString(mode);

        if (multiSelect)
        {
            // Both multiselect flags are always sent together.
            qs += "&multiselect=true&multiselectVersion=true";
        }

        if (!string.IsNullOrEmpty(fileName))
        {
            qs += "&filename=" + Uri.EscapeDataString(fileName!);
        }

        if (!string.IsNullOrEmpty(startFolder))
        {
            qs += "&start=" + Uri.EscapeDataString(startFolder!);
        }

        if (!string.IsNullOrEmpty(typeFilters))
        {
            qs += "&typefilters=" + typeFilters;
        }

        if (!string.IsNullOrEmpty(actions))
        {
            qs += "&actions=" + actions;
        }

        Log.Info($"iManage dialog: BuildFilePickerUrl mode={mode}, actions={actions}, typefilters={typeFilters}, filename={fileName}, appId={_appId}");

        return baseUrl + "?" + qs;
    }

    /// <summary>Builds the document-properties dialog URL.</summary>
    public string BuildDocumentPropertiesUrl(
        string dialogToken,
        string documentId,
        string? action = null,
        string? typeFilters = null)
    {
        string baseUrl = _endpointUrl!.TrimEnd('/') + "/work/partner-apps/" + _appId + "/dialogs/document-properties/";
        // Unlike typefilters, the document ID is escaped, so IDs containing '!' or '#' survive as
        // a single parameter.
        string qs = $"protocol=postmessage" +
                    $"&dialogToken={Uri.EscapeDataString(dialogToken)}&customerId={Uri.EscapeDataString(CustomerId!)}" +
                    $"&id={Uri.EscapeDataString(documentId)}";

        if (!string.IsNullOrEmpty(UserId))
        {
            qs += "&userId=" + Uri.EscapeDataString(UserId);
        }

        if (!string.IsNullOrEmpty(action))
        {
            qs += "&action=" + Uri.EscapeDataString(action!);
        }

        if (!string.IsNullOrEmpty(typeFilters))
        {
            qs += "&typefilters=" + typeFilters;
        }

        Log.Info($"iManage dialog: BuildDocumentPropertiesUrl action={action}, typefilters={typeFilters}, id={documentId}, appId={_appId}");

        return baseUrl + "?" + qs;
    }
}
