/*
 * Shows the iManage file picker in an embedded dialog and turns the user's selection into
 * ImanageFileDescriptor values. Show runs the host steps in their required order (resolve the
 * context, get a dialog token, build the picker URL, show the dialog) and returns null if any step
 * fails or nothing usable was chosen. ParseSelectedItems reads each selected item, resolves
 * shortcuts to their targets, and takes library, document number and version from the target's
 * fields or, where those are missing, from its parsed id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;

using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Rest;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Tools
{
    sealed class ImanageNativePickerDialog
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ImanageNativePickerDialog));

        private readonly ImanageDialogHost _hostShell;
        private readonly bool _multiSelect;
        private readonly string _startFolder;

        public ImanageNativePickerDialog(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, bool multiSelect, string startFolder = null)
        {
            // Each picker owns its own host, so the customer and user IDs are resolved again on
            // every Show.
            _hostShell = new ImanageDialogHost(restClient, accessToken, endpointUrl, appId);
            _multiSelect = multiSelect;
            _startFolder = startFolder;
        }

        /// <summary>
        /// Null, not an empty list, stands for every unsuccessful outcome: no CEF or customer ID,
        /// no token, no messages, or messages with no usable items.
        /// </summary>
        public List<ImanageFileDescriptor> Show()
        {
            if (!_hostShell.InitializeContext())
            {
                return null;
            }

            var dialogToken = _hostShell.GetDialogToken();
            if (string.IsNullOrEmpty(dialogToken))
            {
                _log.Error("iManage picker: could not get dialog token.");
                return null;
            }

            // Opens in "open" mode with the shortcut types included, which ParseSelectedItems then
            // resolves; "Select@1" reaches the URL verbatim as the actions value.
            var url = _hostShell.BuildFilePickerUrl(
                dialogToken, "open", _startFolder,
                multiSelect: _multiSelect,
                actions: "Select@1",
                types: "document,email,document_shortcut,email_shortcut");

            _log.Info("iManage picker: opening native dialog.");

            // A 'select' message carries the selection and ends the dialog.
            var messages = ImanageDialogHost.ShowDialog(url, "iManage – Select Document",
                new HashSet<string>(new[] { "select" }),
                new HashSet<string>(new[] { "select" }));

            // No messages means the dialog produced nothing, as after an abort or for an
            // unparseable URL.
            if (messages.Count == 0)
            {
                return null;
            }

            var results = new List<ImanageFileDescriptor>();
            // Messages without a data property are skipped; items from all remaining messages are
            // collected into one list.
            foreach (var message in messages)
            {
                var data = message["data"];
                if (data == null)
                {
                    continue;
                }

                ParseSelectedItems(data, results);
            }

            return results.Count > 0 ? results : null;
        }

        /// <summary>
        /// Appends to results instead of returning a list, so several messages can feed one result.
        /// A bad item is logged and skipped by the catch, and the other items are kept.
        /// </summary>
        internal static void ParseSelectedItems(JToken data, List<ImanageFileDescriptor> results)
        {
            // Accepts two shapes: data that is itself the array of items, or an object holding it
            // at output_data.selected. Anything else logs a warning and adds nothing.
            var selected = data.Type == JTokenType.Array ? data : (data as JObject)?["output_data"]?["selected"];

            if (selected == null || selected.Type != JTokenType.Array)
            {
                _log.Warn("iManage picker: no output_data.selected array found in message data.");
                return;
            }

            foreach (var item in selected)
            {
                try
                {
                    // Shortcut types come back as pointers, not targets — resolve them to the
                    // linked object; a shortcut without a resolvable target is skipped.
                    var target = ImanageSelectionParser.ResolveTarget(item, 3);
                    if (ImanageSelectionParser.IsUnresolvedShortcut(target))
                    {
                        _log.Warn($"iManage picker: skipping shortcut with no resolvable target wstype={item["wstype"]}, id={item["id"]}.");
                        continue;
                    }

                    // id feeds ParseResourceId, whose parts are used only where the target lacks
                    // database, document_number or version.
                    var id = target["id"]?.ToString() ?? "";
                    var name = ImanageSelectionParser.FirstNonEmpty(target["name"]?.ToString(), item["name"]?.ToString());
                    var databaseName = target["database"]?.ToString() ?? "";
                    var extension = ImanageSelectionParser.FirstNonEmpty(target["extension"]?.ToString(), item["extension"]?.ToString());

                    var (resourceId, resourceDocNumber, resourceVersionNumber) = ImanageSelectionParser.ParseResourceId(id);

                    // Target fields take precedence. For example, a target with database "ACTIVE"
                    // and no document_number takes its library from database and its document
                    // number from the parsed id.
                    var library = !string.IsNullOrEmpty(databaseName) ? databaseName : resourceId;
                    var docNumber = target["document_number"]?.Value<long?>() ?? resourceDocNumber;
                    var versionNumber = target["version"]?.Value<long?>() ?? resourceVersionNumber;

                    // Library and document number are required; a missing version is allowed and
                    // is logged below as "latest".
                    if (string.IsNullOrEmpty(library) || !docNumber.HasValue)
                    {
                        _log.Warn($"iManage picker: skipping unusable item wstype={item["wstype"]}, id={id}.");
                        continue;
                    }

                    // Append extension to name
                    var displayName = !string.IsNullOrEmpty(extension) ? name + "." + extension : name;

                    // The display name gets the extension when one is present, so name "Memo" and
                    // extension "docx" give "Memo.docx".
                    var descriptor = ImanageFileDescriptor.FromRestDocument(
                        displayName,
                        library,
                        docNumber.Value,
                        versionNumber,
                        null);

                    _log.Info($"iManage picker: selected id={id}, name={displayName}, library={library}, doc={docNumber}, ver={(versionNumber.HasValue ? versionNumber.Value.ToString(CultureInfo.InvariantCulture) : "latest")}");
                    results.Add(descriptor);
                }
                catch (Exception ex)
                {
                    _log.Warn("iManage picker: failed to parse selected item.", ex);
                }
            }
        }
    }
}
