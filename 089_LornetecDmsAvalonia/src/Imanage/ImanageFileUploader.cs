/*
 * Uploads local files to iManage, either through interactive iManage web dialogs or silently to a
 * folder already known. Each interactive flow creates a new ImanageDialogContext from the stored
 * token, endpoint, app ID and browser setup. It initializes the context, gets a dialog token,
 * builds a picker URL, shows it, and parses the returned message data into a library plus a folder
 * or document. That data becomes a doc_profile JSON holding only allowed fields, updated from the
 * local file, which goes with the file to PostDocument or PostVersion. An empty dialog result
 * gives Cancel, and missing data gives Failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Avalonia.Imanage
{
    /// <summary>
    /// Handles the iManage integrated file picker and document upload flow:
    /// 1. Opens the save picker so the user selects where to store the file
    /// 2. Reads the selected folder and profile from the save picker response
    /// 3. Uploads the local file to the selected iManage folder
    /// </summary>
    internal sealed class ImanageFileUploader
    {
        private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(ImanageFileUploader));

        /// <summary>
        /// These values are set once in the constructor and reused unchanged for every dialog
        /// context and REST call that this instance makes, so a token that is no longer valid stays
        /// in use for the life of the object.
        /// </summary>
        private readonly ImanageRestClient restClient;
        private readonly string accessToken;
        private readonly string endpointUrl;
        private readonly string appId;
        private readonly ImanageDialogStrings strings;
        private readonly IDmsDialogBrowserSetup browserSetup;

        /// <summary>
        /// Stores each argument as given, with no validation or copying.
        /// </summary>
        public ImanageFileUploader(
            ImanageRestClient restClient,
            string accessToken,
            string endpointUrl,
            string appId,
            ImanageDialogStrings strings,
            IDmsDialogBrowserSetup browserSetup)
        {
            this.restClient = restClient;
            this.accessToken = accessToken;
            this.endpointUrl = endpointUrl;
            this.appId = appId;
            this.strings = strings;
            this.browserSetup = browserSetup;
        }

        /// <summary>
        /// Opens the iManage save picker, waits for the user to select a folder,
        /// and returns the response data containing the selected folder and profile.
        /// </summary>
        /// <param name="fileName">The file name to suggest in the save picker (e.g., "document.pdf").</param>
        /// <param name="initialFolder">Optional initial folder ID for the picker.</param>
        private ImanageResponse<SaveDialogSelection> CaptureSaveDialogSelection(string fileName, string initialFolder)
        {
            // A new context is built on every call, so no dialog state carries over between flows;
            // a failed InitializeContext stops the flow before any token request.
            var context = new ImanageDialogContext(this.restClient, this.accessToken, this.endpointUrl, this.appId, this.browserSetup);
            if (!context.InitializeContext())
                return ImanageResponse.Failure<SaveDialogSelection>("Could not initialize iManage dialog context.");

            // Only an empty or null token is rejected here; the token itself is passed through
            // unchanged into the picker URL.
            var dialogToken = context.GetDialogToken();
            if (string.IsNullOrEmpty(dialogToken))
                return ImanageResponse.Failure<SaveDialogSelection>("Could not get dialog token.");

            // Open the integrated file picker with the save tool.
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            // For "report.final.docx" this gives base name "report.final" and extension "docx"; a
            // name without an extension yields "", which GetInitialDocProfile maps to "".
            var fileExtension = Path.GetExtension(fileName).TrimStart('.');

            var initialDocProfile = GetInitialDocProfile(fileExtension);
            // Builds the save-tool URL with the suggested base name and the extension-based
            // initial profile; initialFolder may be null, and the other literals are passed
            // through unchanged.
            var pickerUrl = context.BuildFilePickerUrl(
                dialogToken,
                "save",
                initialFolder,
                fileNameWithoutExt,
                false,
                "Save@1",
                initialDocProfile,
                "folder");

            Logger.Info($"iManage upload: opening save dialog at {ImanageDialogUrl.PathOnly(pickerUrl)}");

            // Shows the picker under the localized save title and returns the collected messages;
            // both type sets here contain save and select.
            var saveDialogData = context.ShowDialog(
                pickerUrl,
                this.strings.SaveDocumentTitle,
                new HashSet<string> { "save", "select" },
                new HashSet<string> { "save", "select" });

            // An empty message list is treated as the user closing the dialog, so the result is
            // Cancel rather than Failure.
            if (saveDialogData.Count == 0)
            {
                // User closed the dialog without saving.
                return ImanageResponse.Cancel<SaveDialogSelection>();
            }

            // Only the first message's data payload is read; any later messages are ignored.
            var saveData = saveDialogData[0]["data"];
            if (saveData == null)
                return ImanageResponse.Failure<SaveDialogSelection>("No data received from save dialog.");

            Logger.Info($"iManage upload: save dialog response: {saveData}");

            // Name and extension from the caller's file name serve as fallbacks when the dialog
            // profile omits them.
            var (returnedLibrary, returnedFolder, docName, docType, docExtension) =
                ExtractSaveDialogResult(saveData, fileNameWithoutExt, fileExtension);

            // Both a library and a folder are required; a missing one turns the whole selection
            // into a Failure, even though a profile may have been returned.
            if (string.IsNullOrEmpty(returnedLibrary) || string.IsNullOrEmpty(returnedFolder))
                return ImanageResponse.Failure<SaveDialogSelection>("Could not determine target folder from save dialog.");

            // Return the dialog data plus the parsed library, folder and document name.
            return ImanageResponse.Success(new SaveDialogSelection(saveData, returnedLibrary, returnedFolder, docName));
        }

        /// <summary>
        /// Lets the user choose a destination via the save dialog, uploads the file there
        /// and returns the resulting document metadata.
        /// </summary>
        public ImanageResponse<ImanageSimplifiedDocument> UploadFile(string localFilePath, string fileName, string initialFolder = null)
        {
            // Failures are converted with As so their message carries over into the document
            // response type.
            var save = CaptureSaveDialogSelection(fileName, initialFolder);

            if (save is ImanageFailure<SaveDialogSelection> failure)
                return failure.As<ImanageSimplifiedDocument>();

            // Any result that is neither failure nor success, such as the Cancel from a closed
            // dialog, becomes a Cancel of the document type.
            if (save is not ImanageSuccess<SaveDialogSelection> success)
                return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

            // Upload the actual file to the selected folder
            var fileExtension = Path.GetExtension(fileName).TrimStart('.');
            // The document name comes from the dialog, while the extension above comes from the
            // caller's fileName, not from the dialog profile.
            success.Result.Deconstruct(out var msgData, out var targetLibrary, out var targetFolder, out var docName);

            // The raw dialog payload is reused here so its profile fields and trustee lists reach
            // the upload request.
            var docProfileJson = BuildDocProfileJsonFromDialogData(msgData, localFilePath, docName, fileExtension);
            Logger.Info($"iManage upload: uploading to library={targetLibrary}, folder={targetFolder}, name={docName}, ext={fileExtension}");

            // The REST client's response is returned as is, so its success, failure or cancel
            // state is what the caller sees.
            return this.restClient.PostDocument(
                this.accessToken,
                this.endpointUrl,
                targetLibrary,
                targetFolder,
                docProfileJson,
                localFilePath);
        }

        /// <summary>
        /// Opens an iManage folder picker (browse tool) so the user can browse their
        /// work folders and select a destination folder. Returns the library ID and folder ID.
        /// </summary>
        /// <param name="startFolder">Optional folder ID to start the browser at.</param>
        public ImanageResponse<(string libraryId, string folderId)> ShowFolderPickerDialog(string? startFolder = null)
        {
            // Same setup as the save flow, but the picker uses the browse tool with no suggested
            // name and no initial profile.
            var context = new ImanageDialogContext(this.restClient, this.accessToken, this.endpointUrl, this.appId, this.browserSetup);
            if (!context.InitializeContext())
                return ImanageResponse.Failure<(string, string)>("Could not initialize iManage dialog context.");

            var dialogToken = context.GetDialogToken();
            if (string.IsNullOrEmpty(dialogToken))
                return ImanageResponse.Failure<(string, string)>("Could not get dialog token.");

            var pickerUrl = context.BuildFilePickerUrl(
                dialogToken,
                "browse",
                startFolder,
                null,
                false,
                "Select@1",
                null,
                "folder");

            Logger.Info($"iManage bulk upload: opening folder picker at {ImanageDialogUrl.PathOnly(pickerUrl)}");

            var dialogData = context.ShowDialog(
                pickerUrl,
                this.strings.SelectFolderTitle,
                new HashSet<string> { "select" },
                new HashSet<string> { "select" });

            // Closing the folder picker without a selection gives Cancel.
            if (dialogData.Count == 0)
                return ImanageResponse.Cancel<(string, string)>();

            var folderData = dialogData[0]["data"];
            if (folderData == null)
                return ImanageResponse.Failure<(string, string)>("No data received from folder picker.");

            Logger.Info($"iManage bulk upload: folder picker response: {folderData}");

            // Library and folder come from the first message's data only, parsed by the shared
            // folder-location parser.
            var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(folderData);

            // Both IDs must be present; otherwise the selection is reported as a Failure.
            if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(folderId))
                return ImanageResponse.Failure<(string, string)>("Could not determine target folder from folder picker.");

            return ImanageResponse.Success((libraryId, folderId));
        }

        /// <summary>
        /// Uploads a file silently to a known iManage folder, skipping the save dialog.
        /// Used for bulk uploads where the destination was already chosen via folder picker.
        /// </summary>
        public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(string libraryId, string folderId, string localFilePath, string fileName)
        {
            // For "memo.txt" this yields name "memo" and extension "txt"; no dialog context or
            // dialog token is needed on this path.
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            var fileExtension = Path.GetExtension(fileName).TrimStart('.');

            // The minimal profile is built from the file path, base name and extension only, with
            // no dialog data and no trustee lists.
            var docProfileJson = ImanageUploadProfileBuilder.BuildMinimalProfileJson(localFilePath, fileNameWithoutExt, fileExtension, null);
            Logger.Info($"iManage bulk upload: uploading to library={libraryId}, folder={folderId}, name={fileNameWithoutExt}, ext={fileExtension}");

            return this.restClient.PostDocument(
                this.accessToken,
                this.endpointUrl,
                libraryId,
                folderId,
                docProfileJson,
                localFilePath);
        }

        /// <summary>
        /// Opens the iManage integrated picker (open tool, document shortcuts enabled) so the user can
        /// select a target document, then opens the native new-version dialog (doc_properties with
        /// toolID=newVersion) with the local file, and uploads the new version to the selected document.
        /// </summary>
        public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(string localFilePath)
        {
            // Runs two dialogs in order on the same context: first a picker to choose the target
            // document, then a new-version properties dialog for it.
            var context = new ImanageDialogContext(this.restClient, this.accessToken, this.endpointUrl, this.appId, this.browserSetup);
            if (!context.InitializeContext())
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not initialize iManage dialog context.");

            var dialogToken = context.GetDialogToken();
            if (string.IsNullOrEmpty(dialogToken))
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not get dialog token.");

            // The open tool is limited to the listed kinds: documents, emails and shortcuts to
            // either; the remaining arguments are passed through unchanged.
            var pickerUrl = context.BuildFilePickerUrl(
                dialogToken,
                "open",
                null,
                null,
                false,
                "Select@1",
                null,
                "document,email,document_shortcut,email_shortcut");

            Logger.Info($"iManage version upload: opening picker to select target document at {ImanageDialogUrl.PathOnly(pickerUrl)}");

            var dialogData = context.ShowDialog(
                pickerUrl,
                this.strings.SelectDocumentForNewVersionTitle,
                new HashSet<string> { "select" },
                new HashSet<string> { "select" });

            // Closing the picker gives Cancel, the same as in the other flows.
            if (dialogData.Count == 0)
                return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

            var pickerData = dialogData[0]["data"];
            if (pickerData == null)
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("No data received from picker.");

            // Shortcut selections are resolved inside ParseSelectedDocument; an unresolved
            // shortcut returns null IDs and ends here as a Failure.
            var (libraryId, documentId) = ParseSelectedDocument(pickerData);
            if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(documentId))
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not determine target document.");

            // Unlike UploadFile, the extension here comes from the local file path itself, because
            // no separate file name is given.
            var fileExtension = Path.GetExtension(localFilePath).TrimStart('.');
            var initialDocProfile = GetInitialDocProfile(fileExtension);

            // Fresh dialog token for the new-version dialog.
            var newVersionToken = context.GetDialogToken();
            // The same context is reused, but a second token is requested; if it comes back empty,
            // the document already chosen is dropped with a Failure.
            if (string.IsNullOrEmpty(newVersionToken))
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not get dialog token for new-version dialog.");

            // Opens the properties dialog for the chosen documentId with the newVersion tool and
            // the extension-based initial profile.
            var newVersionUrl = context.BuildDocumentPropertiesUrl(newVersionToken, documentId, "newVersion", initialDocProfile);
            Logger.Info($"iManage version upload: opening new-version dialog at {ImanageDialogUrl.PathOnly(newVersionUrl)}");

            // Only new_version appears in the first set; edit_profile messages may also be
            // collected but are not used as the result.
            var newVersionData = context.ShowDialog(
                newVersionUrl,
                this.strings.SaveNewVersionTitle,
                new HashSet<string> { "new_version" },
                new HashSet<string> { "new_version", "edit_profile" });

            JObject? newVersionResult = null;
            // Scans backwards so the last new_version message wins; for messages [edit_profile,
            // new_version, edit_profile] index 1 is chosen. The match ignores case, and a missing
            // "type" never matches.
            for (var i = newVersionData.Count - 1; i >= 0; i--)
            {
                if (string.Equals(newVersionData[i]["type"]?.ToString(), "new_version", StringComparison.OrdinalIgnoreCase))
                {
                    newVersionResult = newVersionData[i];
                    break;
                }
            }

            // If no new_version message arrived, for example when only edit_profile messages came
            // back, the flow is reported as Cancel.
            if (newVersionResult == null)
                return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

            var newVersionDataToken = newVersionResult["data"];
            if (newVersionDataToken == null)
                return ImanageResponse.Failure<ImanageSimplifiedDocument>("No data received from new-version dialog.");

            // Name and extension are both taken from the local file, not from the picked document,
            // and they override what the dialog profile holds.
            var newDocProfileJson = BuildDocProfileJsonFromDialogData(
                newVersionDataToken,
                localFilePath,
                Path.GetFileNameWithoutExtension(localFilePath),
                fileExtension);

            Logger.Info($"iManage version upload: uploading new version to library={libraryId}, doc={documentId}");

            // Posts the new version to the library and document chosen in the first dialog, with
            // the profile from the second dialog.
            return this.restClient.PostVersion(
                this.accessToken,
                this.endpointUrl,
                libraryId,
                documentId,
                newDocProfileJson,
                localFilePath);
        }

        /// <summary>
        /// Extracts library, folder, and profile info from save dialog response data.
        /// </summary>
        private static (string libraryId, string folderId, string docName, string docType, string docExtension)
            ExtractSaveDialogResult(JToken data, string fallbackName, string fallbackExt)
        {
            // Starts from the caller's fallbacks, so a payload with no profile still yields a
            // name, a type mapped from the extension, and the extension itself.
            var docName = fallbackName;
            var docType = ImanageUploadProfileBuilder.MapExtensionToType(fallbackExt);
            var docExtension = fallbackExt;

            // The dialog may return the profile at the top level or nested under output_data.
            var profile = data["profile"] ?? data["output_data"]?["profile"];
            if (profile != null)
            {
                // Each field is replaced only when present; a field that is present but empty
                // passes through, and an empty name is restored after the folder lookup below.
                docName = profile["name"]?.ToString() ?? docName;
                docType = profile["type"]?.ToString() ?? docType;
                docExtension = profile["extension"]?.ToString() ?? docExtension;
            }

            // Library and folder are parsed from the whole payload, not from the profile object.
            var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(data);
            // Guarantees a non-empty name whenever fallbackName is non-empty.
            if (string.IsNullOrEmpty(docName))
                docName = fallbackName;

            return (libraryId, folderId, docName, docType, docExtension);
        }

        /// <summary>
        /// Parses the document selected in the open-tool picker into database (library) and
        /// work-document ID. Prefers output_data.selected[]; falls back to the legacy "selected" string.
        /// Shortcut entries are resolved to their target first.
        /// </summary>
        internal static (string libraryId, string documentId) ParseSelectedDocument(JToken data)
        {
            // Payloads that are not JSON objects skip both lookups and end with null IDs.
            var dataObject = data as JObject;
            var selectedArray = dataObject?["output_data"]?["selected"];
            // Only the first selected entry is used; an empty or missing array falls through to
            // the legacy string.
            if (selectedArray is JArray array && array.Count > 0 && array[0] != null)
            {
                var entry = array[0]!;
                // The entry is resolved through ImanageSelectionParser before its id and database
                // are read.
                var target = ImanageSelectionParser.ResolveTarget(entry, 3);
                if (ImanageSelectionParser.IsUnresolvedShortcut(target))
                {
                    Logger.Warn($"iManage version upload: shortcut with no resolvable target wstype={entry["wstype"]}, id={entry["id"]}.");
                    return (null!, null!);
                }

                var id = target["id"]?.ToString();
                var database = target["database"]?.ToString();
                // When the target has no database field, the library is taken from the first part
                // that ParseResourceId returns for the id.
                if (string.IsNullOrEmpty(database))
                    database = ImanageSelectionParser.ParseResourceId(id ?? string.Empty).Item1;

                return (database!, id!);
            }

            // Legacy form: for "lib!123" the library is "lib" and the document ID is the whole
            // string "lib!123", not just "123".
            var legacySelected = dataObject?["selected"]?.ToString();
            if (!string.IsNullOrEmpty(legacySelected) && legacySelected.Contains('!'))
            {
                var parts = legacySelected.Split('!');
                return (parts[0], legacySelected);
            }

            // Null IDs signal that no document could be found; the caller turns them into a
            // Failure.
            return (null!, null!);
        }

        /// <summary>
        /// Builds the document profile JSON for an upload request from the dialog response data.
        /// </summary>
        private static string BuildDocProfileJsonFromDialogData(JToken data, string localFilePath, string docName, string docExtension)
        {
            // The order matters: the profile is found and copied, unlisted fields are dropped, and
            // then name, extension, type, size and dates are overwritten so that argument and file
            // values always win.
            var docProfile = CreateTargetedDocProfile(data, docName, docExtension);
            var profile = SanitizeProfileForCreateOrIgnore(docProfile);

            // Get local file info for size, type, dates
            var localFile = System.IO.File.Exists(localFilePath) ? new FileInfo(localFilePath) : null;

            profile["name"] = docName;
            profile["extension"] = docExtension;
            // A blank type, or the generic "Documents" in any case, is replaced by the type mapped
            // from the extension; any other dialog type is kept.
            if (string.IsNullOrWhiteSpace(profile["type"]?.ToString()) || string.Equals(profile["type"]?.ToString(), "Documents", StringComparison.OrdinalIgnoreCase))
            {
                profile["type"] = ImanageUploadProfileBuilder.MapExtensionToType(docExtension);
            }
            profile["size"] = localFile?.Length ?? 0;
            if (localFile != null)
            {
                // Dates are written as UTC in the round-trip "o" format.
                profile["file_create_date"] = localFile.CreationTimeUtc.ToString("o");
                profile["file_edit_date"] = localFile.LastWriteTimeUtc.ToString("o");
            }

            // The profile is wrapped with the warnings flag set to true.
            var result = new JObject
            {
                ["warnings_for_required_and_disabled_fields"] = true,
                ["doc_profile"] = profile
            };

            // Trustee lists are copied only when the dialog returned them, at the top level or
            // under output_data; otherwise the keys are omitted.
            var userTrustees = ExtractTrusteesToken(data, "user_trustees");
            if (userTrustees != null) result["user_trustees"] = userTrustees;
            var groupTrustees = ExtractTrusteesToken(data, "group_trustees");
            if (groupTrustees != null) result["group_trustees"] = groupTrustees;

            // Serialized without indentation for the request body.
            return result.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Builds a new object rather than editing the source, so the copied dialog profile stays
        /// unchanged; each kept value is deep-cloned.
        /// </summary>
        private static JObject SanitizeProfileForCreateOrIgnore(JObject sourceProfile)
        {
            var sanitized = new JObject();
            foreach (var property in sourceProfile.Properties())
            {
                if (IsAllowedProfileProperty(property.Name))
                    sanitized[property.Name] = property.Value.DeepClone();
            }

            return sanitized;
        }

        /// <summary>
        /// "custom1" through "custom31" pass, with the prefix matched case-insensitively; "custom0"
        /// and "custom32" fail, and a non-numeric suffix such as "customX" falls through to the
        /// exact, case-sensitive name list.
        /// </summary>
        private static bool IsAllowedProfileProperty(string propertyName)
        {
            if (propertyName.StartsWith("custom", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(propertyName.Substring("custom".Length), out var customIndex))
            {
                return customIndex >= 1 && customIndex <= 31;
            }

            return propertyName is "name"
                or "extension"
                or "size"
                or "type"
                or "author"
                or "operator"
                or "class"
                or "subclass"
                or "sub_class"
                or "comment"
                or "database"
                or "default_security"
                or "file_create_date"
                or "file_edit_date"
                or "has_attachment"
                or "msg_id"
                or "sent_date";
        }

        /// <summary>
        /// Looks for a profile in this order: doc_profile, profile, output_data.doc_profile, then
        /// output_data.profile; the first one that is a JSON object wins.
        /// </summary>
        private static JObject CreateTargetedDocProfile(JToken data, string docName, string docExtension)
        {
            var sourceProfile = data["doc_profile"] as JObject
                                ?? data["profile"] as JObject
                                ?? data["output_data"]?["doc_profile"] as JObject
                                ?? data["output_data"]?["profile"] as JObject;

            // If there is no nested profile, the payload itself is used as the profile when it has
            // a name, extension or class field.
            if (sourceProfile == null && data is JObject objectData
                                     && (objectData["name"] != null || objectData["extension"] != null || objectData["class"] != null))
            {
                sourceProfile = objectData;
            }

            // The source is deep-cloned so later edits never change the dialog payload; no source
            // gives an empty profile.
            var profile = sourceProfile != null
                ? (JObject)sourceProfile.DeepClone()
                : new JObject();

            // Name and extension are filled only when absent, though
            // BuildDocProfileJsonFromDialogData overwrites both afterwards anyway.
            if (profile["name"] == null)
                profile["name"] = docName;
            if (profile["extension"] == null)
                profile["extension"] = docExtension;

            return profile;
        }

        /// <summary>
        /// The top-level property is checked before output_data, and the result is a deep copy, so
        /// the request never shares tokens with the dialog payload.
        /// </summary>
        private static JToken? ExtractTrusteesToken(JToken data, string propertyName)
        {
            var tokenFromDialog = data[propertyName]?.DeepClone();
            if (tokenFromDialog != null)
                return tokenFromDialog;

            var outputData = data["output_data"];
            if (outputData == null)
                return null;

            var tokenFromOutput = outputData[propertyName];
            if (tokenFromOutput == null)
                return null;

            return tokenFromOutput.DeepClone();
        }

        /// <summary>
        /// Matching ignores case, so "Docx" and "DOCX" give the same string; any extension not
        /// listed, including "", yields "".
        /// </summary>
        private static string GetInitialDocProfile(string fileExtension)
        {
            var ext = fileExtension.ToUpperInvariant();
            return ext switch
            {
                "PDF" => "PDF Documents@1|ACROBAT",
                "DOC" => "Word Documents@1|WORD",
                "DOCX" => "Word Documents@1|WORDX",
                "XLS" => "Excel Spreadsheets@1|EXCEL",
                "XLSX" => "Excel Spreadsheets@1|EXCELX",
                "PPT" => "PowerPoint@1|PPT",
                "PPTX" => "PowerPoint@1|PPTX",
                _ => ""
            };
        }

        /// <summary>
        /// The positional record supplies the Deconstruct used in UploadFile; MsgData keeps the raw
        /// dialog payload for building the profile.
        /// </summary>
        private sealed record SaveDialogSelection(JToken MsgData, string LibraryId, string FolderId, string DocName);
    }
}
