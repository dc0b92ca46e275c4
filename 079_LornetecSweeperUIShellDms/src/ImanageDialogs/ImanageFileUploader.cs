/*
 * Uploads local files into iManage by pairing browser-hosted iManage dialogs with REST calls. Each
 * interactive path builds a fresh ImanageDialogContext, initializes it, gets a dialog token,
 * builds a picker URL, shows the dialog and reads the "data" of a returned message; setup errors
 * and missing data become Failure, while a dialog that returns no usable message becomes Cancel. A
 * single upload goes ResolveSaveSelection, then PrepareUploadProfile, then PostDocument; a new
 * version picks a document, opens a second new-version dialog, then calls PostVersion. Bulk
 * uploads call ShowFolderPickerDialog once and then UploadFileToFolderSilent per file with no
 * dialog.
 */
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;
using log4net;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs;

internal sealed class ImanageFileUploader
{
    /// <summary>
    /// One static logger for all instances; dialog URLs and raw dialog responses are written at
    /// Info level.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageFileUploader));

    /// <summary>
    /// These values are passed unchanged into every dialog context and REST call, and the instance
    /// keeps no per-upload state, so its public methods can be called in any order and repeatedly.
    /// </summary>
    private readonly ImanageRestClient _restClient;
    private readonly string _accessToken;
    private readonly string _endpointUrl;
    private readonly string _appId;
    private readonly ImanageDialogStrings _strings;
    private readonly IDmsDialogBrowserSetup _browserSetup;

    public ImanageFileUploader(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        ImanageDialogStrings strings,
        IDmsDialogBrowserSetup browserSetup)
    {
        _restClient = restClient;
        _accessToken = accessToken;
        _endpointUrl = endpointUrl;
        _appId = appId;
        _strings = strings;
        _browserSetup = browserSetup;
    }

    /// <summary>
    /// Shows the save-type dialog and returns the selected library, folder and document name
    /// together with the dialog's response data.
    /// </summary>
    private ImanageResponse<SaveDialogSelection> ResolveSaveSelection(string fileName, string? initialFolder)
    {
        // A new context is built per call and must initialize before a token can be requested;
        // either failure ends the call before any dialog is shown.
        var context = new ImanageDialogContext(_restClient, _accessToken, _endpointUrl, _appId, _browserSetup);
        if (!context.InitializeContext())
        {
            return ImanageResponse.Failure<SaveDialogSelection>("Could not initialize iManage dialog context.");
        }

        var selectToken = context.GetDialogToken();
        if (string.IsNullOrEmpty(selectToken))
        {
            return ImanageResponse.Failure<SaveDialogSelection>("Could not get dialog token.");
        }

        // For "Report.final.docx" this gives documentName "Report.final" and extension "docx",
        // because GetExtension returns ".docx" and TrimStart drops the dot; a name with no
        // extension gives "", which MapContentType turns into an empty filter.
        var documentName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName).TrimStart('.');
        // Opens in save mode with only folders selectable, the local name suggested, a single
        // "Save@1" action and a type filter chosen from the extension.
        var selectUrl = context.BuildFilePickerUrl(
            selectToken, "save",
            startFolder: initialFolder,
            fileName: documentName,
            multiSelect: false,
            actions: "Save@1",
            typeFilters: MapContentType(extension),
            types: "folder");

        Log.Info($"iManage upload: opening save dialog at {selectUrl}");
        var selectMessages = context.ShowDialog(
            selectUrl,
            _strings.SaveDocumentTitle,
            new HashSet<string> { "save", "select" },
            new HashSet<string> { "save", "select" });

        // An empty message list is read as the user closing the dialog, so it returns Cancel
        // rather than Failure.
        if (selectMessages.Count == 0)
            return ImanageResponse.Cancel<SaveDialogSelection>();

        // Only the first returned message is read; any later ones are ignored.
        var selectData = selectMessages[0]["data"];
        if (selectData == null)
            return ImanageResponse.Failure<SaveDialogSelection>("No data received from save dialog.");

        Log.Info($"iManage upload: save dialog response: {selectData}");
        // Only the library, folder and name are kept; the type and extension read from the dialog
        // profile are discarded here.
        var (selectLibrary, selectFolder, defaultName, _, _) =
            ExtractSaveSelectData(selectData, documentName, extension);

        if (string.IsNullOrEmpty(selectLibrary) || string.IsNullOrEmpty(selectFolder))
        {
            return ImanageResponse.Failure<SaveDialogSelection>("Could not determine target folder from save dialog.");
        }

        // The null-forgiving operator holds because ExtractSaveSelectData falls back to
        // documentName, so the name is never null.
        return ImanageResponse.Success(new SaveDialogSelection(
            selectData, selectLibrary, selectFolder, defaultName!));
    }

    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(
        string localFilePath,
        string fileName,
        string? initialFolder = null)
    {
        // A failure is re-typed and passed up; any other non-success result, such as a cancel,
        // becomes Cancel.
        var selection = ResolveSaveSelection(fileName, initialFolder);
        if (selection is ImanageFailure<SaveDialogSelection> selectionFailure)
            return selectionFailure.As<ImanageSimplifiedDocument>();
        if (selection is not ImanageSuccess<SaveDialogSelection> selected)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        // The extension is recomputed from fileName because the selection carries only the
        // document name, which may have been edited in the dialog.
        var extension = Path.GetExtension(fileName).TrimStart('.');
        var (selectData, selectLibrary, selectFolder, documentName) = selected.Result;

        // The profile comes from the dialog's raw data, so properties set there, such as class or
        // trustees, reach the upload, while name and extension are then forced to these values.
        var profileJson = PrepareUploadProfile(selectData, localFilePath, documentName, extension);

        Log.Info($"iManage upload: uploading to library={selectLibrary}, folder={selectFolder}, name={documentName}, ext={extension}");

        return _restClient.PostDocument(
            _accessToken,
            _endpointUrl,
            selectLibrary,
            selectFolder,
            profileJson,
            localFilePath);
    }

    /// <summary>
    /// Shows only the folder picker and returns the selected library and folder IDs.
    /// Used for bulk uploads where all files go to the same folder.
    /// </summary>
    public ImanageResponse<(string LibraryId, string FolderId)> ShowFolderPickerDialog()
    {
        var context = new ImanageDialogContext(_restClient, _accessToken, _endpointUrl, _appId, _browserSetup);
        if (!context.InitializeContext())
        {
            return ImanageResponse.Failure<(string, string)>("Could not initialize iManage dialog context.");
        }

        var dialogToken = context.GetDialogToken();
        if (string.IsNullOrEmpty(dialogToken))
        {
            return ImanageResponse.Failure<(string, string)>("Could not get dialog token.");
        }

        // Browse mode with folders only and no type filter, since the files of a bulk upload may
        // differ in type.
        var pickerUrl = context.BuildFilePickerUrl(dialogToken, "browse", types: "folder");

        Log.Info($"iManage bulk upload: opening folder picker at {pickerUrl}");

        var messages = context.ShowDialog(
            pickerUrl,
            _strings.SelectFolderTitle,
            new HashSet<string> { "select" },
            new HashSet<string> { "select" });

        if (messages.Count == 0)
            return ImanageResponse.Cancel<(string, string)>();

        var data = messages[0]["data"];
        if (data == null)
            return ImanageResponse.Failure<(string, string)>("No data received from folder picker.");

        Log.Info($"iManage bulk upload: folder picker response: {data}");

        // Uses the same parser as the save path, so both dialogs give the library and folder in
        // the same form.
        var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(data);

        if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(folderId))
        {
            return ImanageResponse.Failure<(string, string)>("Could not determine target folder from folder picker.");
        }

        return ImanageResponse.Success((libraryId, folderId));
    }

    /// <summary>
    /// Uploads with no dialog to a library and folder already picked, typically by
    /// ShowFolderPickerDialog; the profile is the builder's minimal one, so no dialog-set
    /// properties or trustees are applied.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
        string libraryId,
        string folderId,
        string localFilePath,
        string fileName)
    {
        var documentName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName).TrimStart('.');

        var profileJson = ImanageUploadProfileBuilder.BuildMinimalProfileJson(localFilePath, documentName, extension, null);

        Log.Info($"iManage bulk upload: uploading to library={libraryId}, folder={folderId}, name={documentName}, ext={extension}");

        return _restClient.PostDocument(
            _accessToken,
            _endpointUrl,
            libraryId,
            folderId,
            profileJson,
            localFilePath);
    }

    /// <summary>
    /// Uploads a file as a new version of an existing iManage document.
    /// Shows a picker dialog so the user can navigate to and select the target document.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(string localFilePath)
    {
        var context = new ImanageDialogContext(_restClient, _accessToken, _endpointUrl, _appId, _browserSetup);
        if (!context.InitializeContext())
        {
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not initialize iManage dialog context.");
        }

        var dialogToken = context.GetDialogToken();
        if (string.IsNullOrEmpty(dialogToken))
        {
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not get dialog token.");
        }

        // Open picker to let user select the target document.
        const string iManageNewVersionTypes = "document,email,document_shortcut,email_shortcut";
        // Shortcut types are selectable as well; ParseSelectedDocument resolves a selected
        // shortcut to its target or rejects it.
        var pickerUrl = context.BuildFilePickerUrl(dialogToken, "open", types: iManageNewVersionTypes);

        Log.Info($"iManage version upload: opening picker to select target document at {pickerUrl}");

        var pickerMessages = context.ShowDialog(
            pickerUrl,
            _strings.SelectDocumentForNewVersionTitle,
            new HashSet<string> { "select" },
            new HashSet<string> { "select" });

        if (pickerMessages.Count == 0)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        var pickerData = pickerMessages[0]["data"];
        if (pickerData == null)
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("No data received from picker.");

        // Both IDs must be present, so a shortcut with no resolvable target ends here as Failure.
        var (selectedLibrary, selectedDocument) = ParseSelectedDocument(pickerData);
        if (string.IsNullOrEmpty(selectedLibrary) || string.IsNullOrEmpty(selectedDocument))
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not determine target document.");

        // The extension and, later, the document name come from the local path, not from the
        // selected document.
        var extension = Path.GetExtension(localFilePath).TrimStart('.');
        var openExtension = MapContentType(extension);

        // Need a fresh container token for the new dialog load.
        var externalToken = context.GetDialogToken();
        if (string.IsNullOrEmpty(externalToken))
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not get dialog token for new-version dialog.");

        // The properties dialog opens in "newVersion" mode for the selected document, with the
        // type filter string for the local file's extension.
        var saveUrl = context.BuildDocumentPropertiesUrl(externalToken, selectedDocument, "newVersion", openExtension);
        Log.Info($"iManage version upload: opening new-version dialog at {saveUrl}");
        // Both "new_version" and "edit_profile" messages are collected, but only "new_version"
        // ones are used below.
        var profileMessages = context.ShowDialog(
                saveUrl,
                _strings.SaveNewVersionTitle,
                new HashSet<string> { "new_version" },
                new HashSet<string> { "new_version", "edit_profile" });

        // The last "new_version" message wins, compared case-insensitively; if only "edit_profile"
        // messages arrived, the result is Cancel.
        var newVersionMsg = profileMessages
            .LastOrDefault(m => string.Equals(m["type"]?.ToString(), "new_version", StringComparison.OrdinalIgnoreCase));
        if (newVersionMsg == null)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        var saveData = newVersionMsg["data"];
        if (saveData == null)
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("No data received from new-version dialog.");

        var versionProfileJson = PrepareUploadProfile(
            saveData,
            localFilePath,
            Path.GetFileNameWithoutExtension(localFilePath),
            extension);

        Log.Info($"iManage version upload: uploading new version to library={selectedLibrary}, doc={selectedDocument}");

        // The new version is posted against the selected document ID, and the REST result is
        // returned unchanged.
        return _restClient.PostVersion(
            _accessToken,
            _endpointUrl,
            selectedLibrary,
            selectedDocument,
            versionProfileJson,
            localFilePath);
    }

    /// <summary>
    /// Reads the save dialog's profile from "profile" or "output_data.profile" and falls back,
    /// field by field, to the local name, the mapped type and the local extension; the folder
    /// location comes from the shared parser.
    /// </summary>
    private static (string? libraryId, string? folderId, string? defaultName, string? defaultType, string? defaultExtension) ExtractSaveSelectData(
        JToken data,
        string documentName,
        string extension)
    {
        var recordName = documentName;
        var recordType = ImanageUploadProfileBuilder.MapExtensionToType(extension);
        var recordExtension = extension;

        var profile = data["profile"] ?? data["output_data"]?["profile"];
        if (profile != null)
        {
            recordName = profile["name"]?.ToString() ?? recordName;
            recordType = profile["type"]?.ToString() ?? recordType;
            recordExtension = profile["extension"]?.ToString() ?? recordExtension;
        }

        var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(data);

        // A profile name that is present but empty would otherwise get past the null fallback
        // above, so it is reset to the local name.
        if (string.IsNullOrEmpty(recordName))
        {
            recordName = documentName;
        }

        return (libraryId, folderId, recordName, recordType, recordExtension);
    }

    /// <summary>
    /// Reads the chosen document from either an "output_data.selected" array or a plain "selected"
    /// string; anything else gives two nulls, which callers treat as failure.
    /// </summary>
    internal static (string? libraryId, string? documentId) ParseSelectedDocument(JToken data)
    {
        if (data is JObject obj)
        {
            var selected = obj["output_data"]?["selected"];
            if (selected != null && selected.Type == JTokenType.Array)
            {
                // Only the first selected item is used, matching the single-document pick.
                var item = selected.First;
                if (item != null)
                {
                    var target = Lornetec.Dms.Imanage.Tools.ImanageSelectionParser.ResolveTarget(item, 3);
                    if (Lornetec.Dms.Imanage.Tools.ImanageSelectionParser.IsUnresolvedShortcut(target))
                    {
                        Log.Warn($"iManage version upload: shortcut with no resolvable target wstype={item["wstype"]}, id={item["id"]}.");
                        return (null, null);
                    }

                    var id = target["id"]?.ToString();
                    var db = target["database"]?.ToString();
                    // When the target has no "database", the library is taken from the first part
                    // that ParseResourceId returns for the ID.
                    if (string.IsNullOrEmpty(db))
                    {
                        db = Lornetec.Dms.Imanage.Tools.ImanageSelectionParser.ParseResourceId(id ?? "").Item1;
                    }
                    return (db, id);
                }
            }
            // Reached when there is no selection array or it is empty; for "LIB!123" the library
            // is "LIB" (text before the first '!') and the whole string is the document ID.
            var selected2 = obj["selected"]?.ToString();
            if (!string.IsNullOrEmpty(selected2) && selected2.Contains('!'))
            {
                return (selected2.Split('!')[0], selected2);
            }
        }
        return (null, null);
    }

    /// <summary>
    /// Builds the JSON body for an upload: the dialog profile is filtered to allowed properties
    /// first, then name, extension, type, size and file dates are overwritten, so these values
    /// always win over the dialog's. A blank type or the generic "Documents" is replaced by the
    /// type mapped from the extension.
    /// </summary>
    private static string PrepareUploadProfile(
        JToken data,
        string localFilePath,
        string documentName,
        string extension)
    {
        var profile = FilterProfileProperties(CreateCanonicalInputProfile(data, documentName, extension));
        // A missing local file does not throw here; it gives size 0 and no date fields.
        var fileInfo = File.Exists(localFilePath) ? new FileInfo(localFilePath) : null;

        profile["name"] = documentName;
        profile["extension"] = extension;

        if (string.IsNullOrWhiteSpace(profile["type"]?.ToString()) ||
            string.Equals(profile["type"]?.ToString(), "Documents", StringComparison.OrdinalIgnoreCase))
        {
            profile["type"] = ImanageUploadProfileBuilder.MapExtensionToType(extension);
        }

        profile["size"] = fileInfo?.Length ?? 0L;

        if (fileInfo != null)
        {
            // Dates are written as UTC in the round-trip "o" format, for example
            // "2020-01-02T03:04:05.0000000Z".
            profile["file_create_date"] = fileInfo.CreationTimeUtc.ToString("o");
            profile["file_edit_date"] = fileInfo.LastWriteTimeUtc.ToString("o");
        }

        var root = new JObject
        {
            ["warnings_for_required_and_disabled_fields"] = true,
            ["doc_profile"] = profile,
        };

        // Trustees are copied from the top level of the dialog data or, failing that, from its
        // "output_data".
        var userTrustees = CloneToken(data, "user_trustees");
        if (userTrustees != null)
            root["user_trustees"] = userTrustees;

        var groupTrustees = CloneToken(data, "group_trustees");
        if (groupTrustees != null)
            root["group_trustees"] = groupTrustees;

        return root.ToString(Formatting.None);
    }

    /// <summary>
    /// Copies only allowed properties, deep-cloned so that later edits to the result never change
    /// the dialog data.
    /// </summary>
    private static JObject FilterProfileProperties(JObject profile)
    {
        var filtered = new JObject();
        foreach (var property in profile.Properties())
        {
            if (IsAllowedProfileProperty(property.Name))
                filtered[property.Name] = property.Value.DeepClone();
        }

        return filtered;
    }

    private static bool IsAllowedProfileProperty(string name)
    {
        // "custom1" to "custom31" pass, matched case-insensitively; "custom0", "custom32" and
        // "customX" fail, while plain "custom" fails TryParse and then fails the list below.
        if (name.StartsWith("custom", StringComparison.OrdinalIgnoreCase)
            && int.TryParse(name.Substring("custom".Length), out var index))
        {
            return index >= 1 && index <= 31;
        }

        // This list is matched case-sensitively, so "Name" is dropped while "name" is kept.
        return name switch
        {
            "name" or "extension" or "size" or "type" or "author" or "operator" or "class" or "subclass"
                or "sub_class" or "comment" or "database" or "default_security" or "file_create_date"
                or "file_edit_date" or "has_attachment" or "msg_id" or "sent_date" => true,
            _ => false
        };
    }

    /// <summary>
    /// Finds the profile by trying "doc_profile", then "profile", then the same two under
    /// "output_data", then the raw root; the first that is a JObject is cloned, and missing name or
    /// extension are filled in.
    /// </summary>
    private static JObject CreateCanonicalInputProfile(
        JToken data,
        string documentName,
        string extension)
    {
        var profile = CloneProfile(
            data["doc_profile"] as JObject ?? data["profile"] as JObject ??
            data["output_data"]?["doc_profile"] as JObject ?? data["output_data"]?["profile"] as JObject ??
            ExtractProfileFromRawData(data));

        // Reached when none of the lookups gave an object, so the profile starts empty.
        profile ??= new JObject();

        if (profile["name"] == null)
            profile["name"] = documentName;

        if (profile["extension"] == null)
            profile["extension"] = extension;

        return profile;
    }

    private static JObject? ExtractProfileFromRawData(JToken? rawData)
    {
        if (rawData is not JObject rootObject)
            return null;

        // The root counts as a profile only if it has a name, extension or class; it is returned
        // uncloned, and CloneProfile copies it.
        if (rootObject["name"] != null || rootObject["extension"] != null || rootObject["class"] != null)
            return rootObject;

        return null;
    }

    private static JToken? CloneToken(JToken? source, string propertyName)
    {
        // The copy keeps the new request root from sharing tokens with the dialog data.
        var token = source?[propertyName]?.DeepClone();
        if (token != null)
            return token;

        var outputDocument = source?["output_data"];
        if (outputDocument == null)
            return null;

        var nested = outputDocument[propertyName];
        return nested?.DeepClone();
    }

    private static JObject? CloneProfile(JToken? source)
    {
        if (source == null)
            return null;

        // A source that is not an object yields null, which the caller replaces with an empty
        // profile.
        return source.DeepClone() as JObject;
    }

    /// <summary>
    /// Upper-casing makes the match case-insensitive, so "docx" gives "Word Documents@1|WORDX"; any
    /// other extension gives "", which is passed on as the filter.
    /// </summary>
    private static string MapContentType(string extension) => extension.ToUpperInvariant() switch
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

    /// <summary>
    /// Carries the raw dialog data, which is needed later to build the profile, along with the
    /// resolved IDs and the chosen name; UploadFile deconstructs it in this order.
    /// </summary>
    private sealed record SaveDialogSelection(JToken MsgData, string LibraryId, string FolderId, string DocName);
}
