/*
 * Wraps the setup for iManage web dialogs shown in an embedded CEF window. InitializeContext
 * resolves and stores the customer and user IDs, GetDialogToken fetches a token, and the
 * Build...Url methods combine both with the endpoint and app ID into dialog URLs.
 * InitializeContext has to succeed first, because the builders escape CustomerId and
 * Uri.EscapeDataString throws on null. The static ShowDialog then opens such a URL and returns the
 * messages the dialog posted, passing AbortMessageTypes to the message policy as its abort set.
 */
using System.Collections.Generic;
using log4net;

using CefSharp;
using Lornetec.Dms.CefDialogs;
using Lornetec.Dms.Imanage.Rest;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Tools
{
    sealed class ImanageDialogHost
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ImanageDialogHost));

        // Message types signalling the user aborted the dialog.
        private static readonly HashSet<string> AbortMessageTypes = new HashSet<string>(
            new[] { "cancel", "unauthorized" });

        private readonly ImanageRestClient _restClient;
        private readonly string _accessToken;
        private readonly string _endpointUrl;
        private readonly string _appId;

        /// <summary>
        /// Null until InitializeContext succeeds; both URL builders read it.
        /// </summary>
        public string CustomerId { get; private set; }

        /// <summary>
        /// May stay null or empty even after a successful InitializeContext; the builders then
        /// leave userId out of the query.
        /// </summary>
        public string UserId { get; private set; }

        public ImanageDialogHost(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId)
        {
            _restClient = restClient;
            _accessToken = accessToken;
            _endpointUrl = endpointUrl;
            _appId = appId;
        }

        /// <summary>
        /// Returns false without setting the properties when CEF is not initialized or no customer
        /// ID comes back; an empty user ID does not fail the call.
        /// </summary>
        public bool InitializeContext()
        {
            if (!Cef.IsInitialized.GetValueOrDefault())
            {
                _log.Error("iManage dialog: CefSharp is not initialized.");
                return false;
            }

            var (customerId, userId) = _restClient.GetUserInfo(_accessToken, _endpointUrl);
            if (string.IsNullOrEmpty(customerId))
            {
                _log.Error("iManage dialog: could not resolve customer ID.");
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
        /// Show a CEF dialog against an iManage dialog URL and collect the postMessages the
        /// dialog emits until it closes. The returned list is the dialog's output; it
        /// may be empty if the user aborted.
        /// </summary>
        public static List<JObject> ShowDialog(string dialogUrl, string formTitle, HashSet<string> closeOnTypes, HashSet<string> acceptTypes = null, System.TimeSpan? timeout = null)
        {
            // Only absolute URLs are accepted; a relative or malformed one returns the same empty
            // list an abort gives.
            if (!System.Uri.TryCreate(dialogUrl, System.UriKind.Absolute, out var frameUri))
            {
                _log.Warn("iManage dialog: could not parse dialog URL, skipping bridge injection. url=" + dialogUrl);
                return new List<JObject>();
            }

            // The parsed frame URI goes to the policy together with the accept, close and abort
            // sets; a null acceptTypes is passed on unchanged.
            var policy = new CefDialogMessagePolicy(
                frameUri,
                acceptTypes,
                closeOnTypes,
                AbortMessageTypes);

            // Copies the returned messages into a new list owned by the caller.
            return new List<JObject>(
                CefDialogHost.ShowDialog(
                    CefDialogContent.Navigate(frameUri),
                    formTitle,
                    policy,
                    timeout));
        }

        /// <summary>
        /// Build the iManage <c>/work/partner-apps/{appId}/dialogs/file-picker/</c> URL.
        /// Sends <c>protocol=postmessage</c> for CEF bridge injection.
        /// </summary>
        public string BuildFilePickerUrl(string dialogToken, string mode, string startFolder = null, string fileName = null, bool multiSelect = false, string actions = null, string typeFilters = null, string types = null)
        {
            string baseUrl = _endpointUrl.TrimEnd('/')
                + "/work/partner-apps/" + _appId + "/dialogs/file-picker/";

            // Parameters are added in a fixed order. dialogToken and CustomerId are escaped, so a
            // null in either throws ArgumentNullException here.
            string url = $"protocol=postmessage" +
                $"&dialogToken={System.Uri.EscapeDataString(dialogToken)}" +
                $"&customerId={System.Uri.EscapeDataString(CustomerId)}";

            if (!string.IsNullOrEmpty(UserId))
            {
                url += "&userId=" + System.Uri.EscapeDataString(UserId);
            }

            // Defaults to "document,email" when types is null; the value is not escaped, so its
            // commas are sent literally.
            url += "&types=" + (types ?? "document,email");
            url += "&mode=" + System.Uri.EscapeDataString(mode);

            if (multiSelect)
            {
                // Multi-select always sets these two flags together.
                url += "&multiselect=true&multiselectVersion=true";
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                url += "&filename=" + System.Uri.EscapeDataString(fileName);
            }

            if (!string.IsNullOrEmpty(startFolder))
            {
                url += "&start=" + System.Uri.EscapeDataString(startFolder);
            }

            // typeFilters and actions are appended as given, unlike the other values, so any
            // escaping is left to the caller; the picker passes "Select@1" this way.
            if (!string.IsNullOrEmpty(typeFilters))
            {
                url += "&typefilters=" + typeFilters;
            }

            if (!string.IsNullOrEmpty(actions))
            {
                url += "&actions=" + actions;
            }

            _log.Info($"iManage dialog: BuildFilePickerUrl mode={mode}, actions={actions}, typefilters={typeFilters}, filename={fileName}, appId={_appId}");

            return baseUrl + "?" + url;
        }

        /// <summary>
        /// Build the iManage document properties dialog URL.
        /// Sends <c>protocol=postmessage</c> for CEF bridge injection.
        /// </summary>
        public string BuildDocumentPropertiesUrl(string dialogToken, string documentId, string action = null, string typeFilters = null)
        {
            // Same base path and parameter layout as the file picker, with the document ID in id
            // and no types or mode parameters.
            string baseUrl = _endpointUrl.TrimEnd('/')
                + "/work/partner-apps/" + _appId + "/dialogs/document-properties/";

            // documentId is escaped unconditionally, so a null document ID throws here.
            string url = $"protocol=postmessage" +
                $"&dialogToken={System.Uri.EscapeDataString(dialogToken)}" +
                $"&customerId={System.Uri.EscapeDataString(CustomerId)}" +
                $"&id={System.Uri.EscapeDataString(documentId)}";

            if (!string.IsNullOrEmpty(UserId))
            {
                url += "&userId=" + System.Uri.EscapeDataString(UserId);
            }

            if (!string.IsNullOrEmpty(action))
            {
                url += "&action=" + System.Uri.EscapeDataString(action);
            }

            if (!string.IsNullOrEmpty(typeFilters))
            {
                url += "&typefilters=" + typeFilters;
            }

            _log.Info($"iManage dialog: BuildDocumentPropertiesUrl action={action}, typefilters={typeFilters}, id={documentId}, appId={_appId}");

            return baseUrl + "?" + url;
        }
    }
}
