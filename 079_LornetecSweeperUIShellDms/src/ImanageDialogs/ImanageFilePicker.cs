using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs
{
    /// <summary>
    /// Opens the native iManage "Select Document" dialog via the embedded dialog
    /// host, and parses the result into <see cref="ImanageFileDescriptor"/>s ready
    /// to pass to the Sweeper.
    ///
    /// The picker offers REST entity types only: documents, emails, and their shortcuts.
    /// Each item is resolved down to the real target (see
    /// <see cref="ImanageSelectionParser.ResolveTarget"/>).
    /// </summary>
    internal sealed class ImanageFilePicker
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImanageFilePicker));

        /// <summary>REST-valid entity types the picker may return.</summary>
        private const string SelectSingleItemTypes = "document,email,document_shortcut,email_shortcut";
        private readonly ImanageRestClient _restClient;
        private readonly string _accessToken;
        private readonly string _endpointUrl;
        private readonly string _appId;
        private readonly IDmsDialogBrowserSetup _browserSetup;

        public ImanageFilePicker(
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

        /// <summary>
        /// Shows the native iManage dialog in single-select mode and returns the
        /// chosen file as an <see cref="ImanageResponse{T}"/>.
        /// </summary>
        public ImanageResponse<ImanageFileDescriptor> SelectFile()
        {
            var response = ShowNativeDialogAndParse(multiSelect: false);
            if (response is ImanageSuccess<IEnumerable<ImanageFileDescriptor>> s)
            {
                // Even in single-select mode the dialog may yield several items; only the first is
                // kept.
                var first = s.Result.FirstOrDefault();
                if (first == null) return ImanageResponse.Failure<ImanageFileDescriptor>("No file selected.");
                return ImanageResponse.Success(first);
            }
            if (response is ImanageFailure f)
                return ImanageResponse.Failure<ImanageFileDescriptor>(f.ErrorMessage);
            // Reached only for a response that is neither a success nor a failure.
            return ImanageResponse.Failure<ImanageFileDescriptor>("No file selected.");
        }

        /// <summary>
        /// Shows the native iManage dialog in multi-select mode and returns
        /// all chosen files as an <see cref="ImanageResponse{T}"/>.
        /// </summary>
        public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
        {
            return ShowNativeDialogAndParse(multiSelect: true);
        }

        private ImanageResponse<IEnumerable<ImanageFileDescriptor>> ShowNativeDialogAndParse(bool multiSelect)
        {
            try
            {
                var fileDescriptors = ShowNativeDialog(multiSelect);
                // Both null and an empty list from ShowNativeDialog mean nothing usable was
                // picked.
                if (fileDescriptors != null && fileDescriptors.Count > 0)
                {
                    Log.Info($"iManage picker: {fileDescriptors.Count} file(s) selected.");
                    return ImanageResponse.Success((IEnumerable<ImanageFileDescriptor>)fileDescriptors);
                }

                return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>(
                    "File selection was cancelled.");
            }
            catch (Exception ex)
            {
                Log.Error("iManage picker: failed to show native dialog.", ex);
                return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>(
                    "Failed to show file picker: " + ex.Message);
            }
        }

        private List<ImanageFileDescriptor> ShowNativeDialog(bool multiSelect)
        {
            var context = new ImanageDialogContext(
                _restClient, _accessToken, _endpointUrl, _appId, _browserSetup);

            // A failed context set-up returns null, which the caller reports as a cancel rather
            // than an error.
            if (!context.InitializeContext())
            {
                return null;
            }

            var dialogToken = context.GetDialogToken();
            // Without a dialog token the picker URL cannot be built, so the dialog is not shown.
            if (string.IsNullOrEmpty(dialogToken))
            {
                Log.Error("iManage picker: could not get dialog token.");
                return null;
            }

            // The dialog's "{select}" action closes the dialog and delivers
            // output_data.selected as the picked entity.  Only REST-valid
            // entity types are allowed here.
            var url = context.BuildFilePickerUrl(
                dialogToken,
                "open",
                null,
                null,
                multiSelect,
                "Select@1",
                null,
                SelectSingleItemTypes);

            Log.Info("iManage picker: opening native dialog.");

            // The JS action {select} closes the dialog; the host captures it.
            var dialogResults = context.ShowDialog(
                url,
                "iManage – Select Document",
                new HashSet<string> { "select" },
                new HashSet<string> { "select" });

            // An empty result set means the dialog was closed without a select action.
            if (dialogResults.Count == 0)
            {
                // Cancelled or closed without a selection.
                return null;
            }

            var results = new List<ImanageFileDescriptor>();
            foreach (var result in dialogResults)
            {
                var data = result["data"];
                // Results without a data payload are ignored rather than failing the whole
                // selection.
                if (data == null) continue;
                ParseSelectedItems(data, results);
            }

            // An empty list is reported as null so the caller treats "everything was skipped" the
            // same as a cancel.
            return results.Count > 0 ? results : null;
        }

        /// <summary>
        /// Parses the {select} message into file descriptors.  Each selected entity is
        /// resolved to its target (see <see cref="ImanageSelectionParser.ResolveTarget"/>),
        /// so a shortcut picked here downloads its real target document.
        /// </summary>
        internal static void ParseSelectedItems(JToken data, List<ImanageFileDescriptor> results)
        {
            // The selection array lives at output_data.selected.  Fall back to a bare array.
            JToken selected = data.Type == JTokenType.Array
                ? data
                : (data as JObject)?["output_data"]?["selected"];

            // Covers both an object lacking output_data.selected and a non-array value there;
            // either way nothing is added and the caller's list stays as it was.
            if (selected == null || selected.Type != JTokenType.Array)
            {
                Log.Warn("iManage picker: no output_data.selected array found in message data.");
                return;
            }

            foreach (var item in selected)
            {
                try
                {
                    // The second argument is passed through unchanged; what it limits is decided
                    // inside ResolveTarget.
                    var docTarget = ImanageSelectionParser.ResolveTarget(item, 3);

                    // A shortcut whose target could not be reached is dropped rather than returned
                    // as a descriptor of the shortcut itself.
                    if (ImanageSelectionParser.IsUnresolvedShortcut(docTarget))
                    {
                        Log.Warn($"iManage picker: skipping shortcut with no resolvable target " +
                                 $"wstype={item["wstype"]}, id={item["id"]}.");
                        continue;
                    }

                    var rawId = docTarget["id"]?.ToString() ?? "";
                    var baseName = ImanageSelectionParser.FirstNonEmpty(
                        docTarget["name"]?.ToString(), item["name"]?.ToString());
                    var database = docTarget["database"]?.ToString() ?? "";
                    var extension = ImanageSelectionParser.FirstNonEmpty(
                        docTarget["extension"]?.ToString(), item["extension"]?.ToString());

                    // The flat database/document_number/version props take precedence;
                    // values parsed from the resource id are used when they are absent.
                    var (library, docNumber, version) = ImanageSelectionParser.ParseResourceId(rawId);
                    // A non-empty flat database overrides the library parsed from the id, but an
                    // empty or missing one keeps the parsed value, so an id-only item is still
                    // usable.
                    if (!string.IsNullOrEmpty(database)) library = database;

                    var docNumToken = docTarget["document_number"];
                    var versionToken = docTarget["version"];
                    // Value<long?> yields null for a JSON null, so a present-but-null
                    // document_number falls back to the number parsed from the resource id; a
                    // non-numeric value throws and the item is skipped by the catch below.
                    long? docNumberInt = docNumToken?.Value<long?>() ?? docNumber;
                    long? versionInt = versionToken?.Value<long?>() ?? version;

                    // A library and a document number are both required; a missing version is
                    // allowed and is logged as "latest".
                    if (string.IsNullOrEmpty(library) || docNumberInt == null)
                    {
                        Log.Warn($"iManage picker: skipping unusable item " +
                                 $"wstype={item["wstype"]}, id={rawId}.");
                        continue;
                    }

                    // With no extension the name is the base name alone, never with a trailing
                    // dot; for example "Brief" and "docx" give "Brief.docx".
                    var name = string.IsNullOrEmpty(extension)
                        ? baseName
                        : baseName + "." + extension;

                    var descriptor = ImanageFileDescriptor.FromRestDocument(
                        name, library, docNumberInt.Value, versionInt);

                    Log.Info($"iManage picker: selected id={rawId}, name={name}, library={library}, " +
                             $"doc={docNumberInt}, ver={versionInt?.ToString(CultureInfo.InvariantCulture) ?? "latest"}");
                    results.Add(descriptor);
                }
                catch (Exception ex)
                {
                    Log.Warn("iManage picker: failed to parse selected item.", ex);
                }
            }
        }
    }
}
