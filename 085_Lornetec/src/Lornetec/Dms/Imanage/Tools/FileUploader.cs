using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Tools;

/// <summary>
/// Handles the iManage dialog-based upload flow:
/// 1. Show save dialog → user picks location → extract target folder ID
/// 2. Upload file metadata to the target folder
/// </summary>
internal sealed class FileUploader
{
    private static readonly log4net.ILog s_log =
        log4net.LogManager.GetLogger(typeof(FileUploader));

    private readonly ImanageRestClient _restClient;
    private readonly string _accessToken;
    private readonly string _endpointUrl;
    private readonly string _appId;
    private readonly ImanageDialogStrings _strings;

    public FileUploader(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId, ImanageDialogStrings strings)
    {
        _restClient = restClient;
        _accessToken = accessToken;
        _endpointUrl = endpointUrl;
        _appId = appId;
        _strings = strings;
    }

    /// <summary>
    /// Saves a file to iManage by:
    /// 1. Opening an iManage save dialog and extracting the target location from the response
    /// 2. Posting the file metadata to the extracted folder ID
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(
        string localFilePath,
        string fileName,
        string? initialFolder = null)
    {
        // Step 1: Show the save dialog and get the target from its response
        var targetResult = GetTargetViaDeviceCodeFlow(fileName, initialFolder);

        // A failure keeps its message through As; anything that is neither failure nor success (a
        // cancel) becomes a cancel of the document type.
        if (targetResult is ImanageFailure<SaveDialogSelection> fail)
            return fail.As<ImanageSimplifiedDocument>();
        if (targetResult is not ImanageSuccess<SaveDialogSelection> success)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        var ext = Path.GetExtension(fileName).TrimStart('.');
        // DocName here comes from the dialog's profile when present, so it can differ from the
        // local fileName, while ext always comes from fileName.
        var (data, libraryId, folderId, docName) = success.Result;

        s_log.Info(string.Concat(["iManage upload: uploading to library=", libraryId, ", folder=", folderId, ", name=", docName, ", ext=", ext]));

        var metadataJson = BuildDocumentProfile(data, localFilePath, docName, ext);
        return _restClient.PostDocument(_accessToken, _endpointUrl, libraryId, folderId, metadataJson, localFilePath);
    }

    /// <summary>
    /// Shows the iManage save dialog and returns the user's selection in a single Result.
    /// Returns Cancel if the user closed the dialog, Failure if the dialog did not respond
    /// or returned unexpected data, Success with the raw save-dialog data otherwise.
    /// </summary>
    private ImanageResponse<SaveDialogSelection> GetTargetViaDeviceCodeFlow(
        string fileName, string? initialFolder)
    {
        var host = new ImanageDialogHost(_restClient, _accessToken, _endpointUrl, _appId);

        if (!host.InitializeContext())
            return ImanageResponse.Failure<SaveDialogSelection>("Could not initialize iManage dialog context.");

        var dialogToken = host.GetDialogToken();
        if (string.IsNullOrEmpty(dialogToken))
            return ImanageResponse.Failure<SaveDialogSelection>("Could not get dialog token.");

        var docName = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName).TrimStart('.');
        var ftFilter = GetFileTypeFilter(ext);

        // Use the "save" action for the document properties dialog, starting at initialFolder.
        var saveDialogUrl = host.BuildFilePickerUrl(dialogToken, "save",
            initialFolder, docName, false, "Save@1",
            ftFilter, "folder");
        s_log.Info(string.Concat("iManage upload: opening save dialog at ", saveDialogUrl));

        // Only "save" and "select" messages are captured; the first one captured is taken as the
        // user's choice.
        var allowedTypes = new HashSet<string> { "save", "select" };
        var messageTypesToCapture = new HashSet<string> { "save", "select" };

        var messages = ImanageDialogHost.ShowDialog(
            saveDialogUrl,
            _strings.SaveDocumentTitle,
            allowedTypes,
            messageTypesToCapture);

        // If no messages captured, user closed the dialog
        if (messages.Count == 0)
            return ImanageResponse.Cancel<SaveDialogSelection>();

        var msg = messages[0];
        var data = msg["data"];
        if (data == null)
            return ImanageResponse.Failure<SaveDialogSelection>("No data received from save dialog.");

        s_log.Info(string.Concat("iManage upload: save dialog response: ", data));

        // Only library, folder and name are kept; docType and savedExt are read but not carried into
        // the selection.
        var (libraryId, folderId, savedDocName, docType, savedExt) = GetSavedLocation(data, docName, ext);

        if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(folderId))
            return ImanageResponse.Failure<SaveDialogSelection>("Could not determine target folder from save dialog.");

        var selection = new SaveDialogSelection(data, libraryId, folderId, savedDocName);
        return ImanageResponse.Success(selection);
    }

    /// <summary>
    /// Shows a folder-picker dialog and returns the selected library/folder ID.
    /// </summary>
    public ImanageResponse<(string libraryId, string folderId)> ShowFolderPickerDialog(string? startFolder = null)
    {
        var host = new ImanageDialogHost(_restClient, _accessToken, _endpointUrl, _appId);

        if (!host.InitializeContext())
            return ImanageResponse.Failure<(string libraryId, string folderId)>(
                "Could not initialize iManage dialog context.");

        var dialogToken = host.GetDialogToken();
        if (string.IsNullOrEmpty(dialogToken))
            return ImanageResponse.Failure<(string libraryId, string folderId)>(
                "Could not get dialog token.");

        // Use the "browse" action for the folder-browsing dialog, without a file type filter.
        var pickerUrl = host.BuildFilePickerUrl(dialogToken, "browse",
            startFolder, null, false, "Select@1", null, "folder");
        s_log.Info(string.Concat("iManage bulk upload: opening folder picker at ", pickerUrl));

        var allowedTypes = new HashSet<string> { "select" };
        var messageTypesToCapture = new HashSet<string> { "select" };

        var messages = ImanageDialogHost.ShowDialog(
            pickerUrl,
            _strings.SelectFolderTitle,
            allowedTypes,
            messageTypesToCapture);

        // If no messages captured, user closed the dialog
        if (messages.Count == 0)
            return ImanageResponse.Cancel<(string, string)>();

        var msg = messages[0];
        var data = msg["data"];
        if (data == null)
            return ImanageResponse.Failure<(string libraryId, string folderId)>(
                "No data received from folder picker.");

        s_log.Info(string.Concat("iManage bulk upload: folder picker response: ", data));

        var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(data);

        if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(folderId))
            return ImanageResponse.Failure<(string libraryId, string folderId)>(
                "Could not determine target folder from folder picker.");

        return ImanageResponse.Success((libraryId, folderId));
    }

    /// <summary>
    /// Uploads a file to a known library/folder using the minimal profile (silent, no dialog).
    /// Used for bulk upload after the user has selected a target folder.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
        string libraryId,
        string folderId,
        string localFilePath,
        string fileName)
    {
        var docName = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName).TrimStart('.');

        var metadataJson = ImanageUploadProfileBuilder.BuildMinimalProfileJson(localFilePath, docName, ext);

        s_log.Info(string.Concat("iManage bulk upload: uploading to library=", libraryId, ", folder=", folderId, ", name=", docName, ", ext=", ext));

        return _restClient.PostDocument(_accessToken, _endpointUrl, libraryId, folderId, metadataJson, localFilePath);
    }

    /// <summary>
    /// Shows an iManage picker so the user can pick an existing document, then the
    /// new-version dialog for it, and uploads the file as a new version of that document.
    /// Used for single-file "Save as new version".
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(string localFilePath)
    {
        var host = new ImanageDialogHost(_restClient, _accessToken, _endpointUrl, _appId);

        if (!host.InitializeContext())
            return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                "Could not initialize iManage dialog context.");

        var dialogToken = host.GetDialogToken();
        if (string.IsNullOrEmpty(dialogToken))
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("Could not get dialog token.");

        var pickerUrl = host.BuildFilePickerUrl(dialogToken, "open",
            null, null, false, "Select@1",
            null, "document,email,document_shortcut,email_shortcut");
        s_log.Info(string.Concat("iManage version upload: opening picker to select target document at ", pickerUrl));

        var allowedTypes = new HashSet<string> { "select" };
        var messageTypesToCapture = new HashSet<string> { "select" };

        var messages = ImanageDialogHost.ShowDialog(pickerUrl,
            _strings.SelectDocumentForNewVersionTitle, allowedTypes, messageTypesToCapture);

        if (messages.Count == 0)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        var msg = messages[0];
        var data = msg["data"];
        if (data == null)
            return ImanageResponse.Failure<ImanageSimplifiedDocument>("No data received from picker.");

        var (libraryId, docId) = ParseSelectedDocument(data);

        if (string.IsNullOrEmpty(libraryId) || string.IsNullOrEmpty(docId))
            return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                "Could not determine target document.");

        // Now show the dedicated iManage version dialog so the user can attach
        // the selected file as a new version of the chosen document.
        var ext = Path.GetExtension(localFilePath).TrimStart('.');
        var ftFilter = GetFileTypeFilter(ext);
        // A second token is requested for the version dialog rather than reusing the picker's
        // token.
        var versionDialogToken = host.GetDialogToken();
        if (string.IsNullOrEmpty(versionDialogToken))
            return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                "Could not get dialog token for new-version dialog.");

        var versionDialogUrl = host.BuildDocumentPropertiesUrl(
            versionDialogToken, docId, "newVersion", ftFilter);
        s_log.Info(string.Concat("iManage version upload: opening new-version dialog at ", versionDialogUrl));

        // Only new_version may be posted back, but edit_profile messages are also captured, so the
        // list can hold profile edits before or after the version message.
        allowedTypes = new HashSet<string> { "new_version" };
        messageTypesToCapture = new HashSet<string> { "new_version", "edit_profile" };

        messages = ImanageDialogHost.ShowDialog(
            versionDialogUrl,
            _strings.SaveNewVersionTitle,
            allowedTypes,
            messageTypesToCapture);

        // Use the last new_version message captured from the dialog.
        var newVersionMsg = messages.FindLast(m =>
            string.Equals(m["type"]?.ToString(), "new_version", StringComparison.OrdinalIgnoreCase));
        // No new_version message means the user closed the dialog without confirming, which counts
        // as a cancel even if edit_profile messages arrived.
        if (newVersionMsg == null)
            return ImanageResponse.Cancel<ImanageSimplifiedDocument>();

        var newVersionData = newVersionMsg["data"];
        if (newVersionData == null)
            return ImanageResponse.Failure<ImanageSimplifiedDocument>(
                "No data received from new-version dialog.");

        // The version keeps the local file's base name and extension, not any name typed in the
        // dialog profile.
        var docName = Path.GetFileNameWithoutExtension(localFilePath);
        var metadataJson = BuildDocumentProfile(newVersionData, localFilePath, docName, ext);

        s_log.Info(string.Concat("iManage version upload: uploading new version to library=", libraryId, ", doc=", docId));
        return _restClient.PostVersion(_accessToken, _endpointUrl, libraryId, docId, metadataJson, localFilePath);
    }

    // ------------------------------------------------------------------

    /// <summary>
    /// Extracts (libraryId, folderId, docName, docType, ext) from a save-dialog output payload.
    /// Prefers the `profile` sub-object for doc name/type/extension; falls back to the provided defaults.
    /// </summary>
    private static (string libraryId, string folderId, string docName, string docType, string ext) GetSavedLocation(
        JToken data, string defaultDocName, string defaultExt)
    {
        var docName = defaultDocName;
        var docType = ImanageUploadProfileBuilder.MapExtensionToType(defaultExt);
        var docExt = defaultExt;
        // The dialog payload may carry the profile at the top level or under output_data; the
        // top-level one wins when both exist.
        var profile = data["profile"] ?? (data)["output_data"]?["profile"];
        if (profile != null)
        {
            docName = (profile["name"])?.ToString() ?? docName;
            docType = (profile["type"])?.ToString() ?? docType;
            docExt = (profile["extension"])?.ToString() ?? docExt;
        }

        var (libraryId, folderId) = ImanageDialogResponseParser.ExtractFolderLocation(data);
        // A profile "name" that is present but empty overrides the default above, so it is
        // restored here; type and extension get no such guard.
        if (string.IsNullOrEmpty(docName)) docName = defaultDocName;
        return (libraryId, folderId, docName, docType, docExt);
    }

    /// <summary>
    /// Extracts the selected document (database, id) from an "open" dialog response.
    /// </summary>
    internal static (string? libraryId, string? docId) ParseSelectedDocument(JToken data)
    {
        var dataObj = data as JObject;
        var selectedToken = dataObj?["output_data"]?["selected"];

        // An "open" dialog normally returns output_data.selected as an array; only its first entry
        // is used, so multi-selection uploads to one document.
        if (selectedToken != null && selectedToken.Type == JTokenType.Array)
        {
            var entry = selectedToken.First;
            if (entry != null)
            {
                // Shortcuts are followed up to 3 levels to reach the real document; a shortcut
                // still unresolved after that yields no target.
                var target = ImanageSelectionParser.ResolveTarget(entry, 3);
                if (ImanageSelectionParser.IsUnresolvedShortcut(target))
                {
                    s_log.Warn(string.Concat("iManage version upload: shortcut with no resolvable target wstype=", entry["wstype"], ", id=", entry["id"], "."));
                    return (null, null);
                }
                var id = (target["id"])?.ToString();
                var database = (target["database"])?.ToString();
                // When the target lacks a database, it is taken from the first part of its
                // resource id, e.g. "LIB!123" gives "LIB".
                if (string.IsNullOrEmpty(database))
                    database = ImanageSelectionParser.ParseResourceId(id ?? "").Item1;
                return (database, id);
            }
        }

        // Fallback: parse "database!itemNumber" string
        var str = dataObj?["selected"]?.ToString();
        // The fallback keeps the whole "database!number" string as the document id and only splits
        // off the library, e.g. "LIB!123" gives ("LIB", "LIB!123").
        if (!string.IsNullOrEmpty(str) && str.Contains('!'))
        {
            var parts = str.Split('!', StringSplitOptions.None);
            return (parts[0], str);
        }

        return (null, null);
    }

    /// <summary>
    /// Builds a doc_profile JSON from the save dialog's data payload.
    /// Copies the standard profile attributes and custom fields (custom1..custom31)
    /// from the dialog response, preserving the user's existing field values.
    /// </summary>
    private static string BuildDocumentProfile(JToken data, string localFilePath,
                                                string docName, string ext)
    {
        var sourceProfile = ExtractProfileFields(data, docName, ext);

        // Only whitelisted fields survive, so server-managed values in the dialog payload are not
        // posted back.
        var doc_profile = BuildProfile(sourceProfile);

        // Set name and extension from the save dialog
        doc_profile["name"] = docName;
        // Name and extension are forced after filtering so the uploaded file's values win over
        // anything the dialog returned.
        doc_profile["extension"] = ext;

        // Infer type if missing or default
        if (string.IsNullOrWhiteSpace((doc_profile["type"])?.ToString()) ||
            string.Equals((doc_profile["type"])?.ToString(), "Documents", StringComparison.OrdinalIgnoreCase))
            doc_profile["type"] = ImanageUploadProfileBuilder.MapExtensionToType(ext);

        // Size and timestamps from the local file — use the final path.
        var fileInfo = File.Exists(localFilePath) ? new FileInfo(localFilePath) : null;
        // A missing local file gives size 0 and leaves the dates out instead of throwing here.
        doc_profile["size"] = fileInfo?.Length ?? 0;
        if (fileInfo != null)
        {
            // Dates use the round-trip "o" format in UTC, e.g. 2024-01-02T03:04:05.0000000Z.
            doc_profile["file_create_date"] = fileInfo.CreationTimeUtc.ToString("o");
            doc_profile["file_edit_date"] = fileInfo.LastWriteTimeUtc.ToString("o");
        }

        // Build the metadata envelope
        var metadata = new JObject
        {
            ["warnings_for_required_and_disabled_fields"] = true,
            ["doc_profile"] = doc_profile
        };

        // Copy trustee fields if present
        var userTrustees = GetFieldFromSources(data, "user_trustees");
        // Trustees are copied only when the dialog sent them, so an absent list leaves the server
        // defaults untouched.
        if (userTrustees != null)
            metadata["user_trustees"] = userTrustees;
        var groupTrustees = GetFieldFromSources(data, "group_trustees");
        if (groupTrustees != null)
            metadata["group_trustees"] = groupTrustees;

        return metadata.ToString(Formatting.None);
    }

    /// <summary>
    /// Copies only the known profile attributes and custom fields from the source profile.
    /// </summary>
    private static JObject BuildProfile(JObject sourceProfile)
    {
        var profile = new JObject();
        foreach (var property in sourceProfile.Properties())
        {
            if (IsProfileField(property.Name))
                profile[property.Name] = property.Value.DeepClone();
        }
        return profile;
    }

    /// <summary>
    /// Returns true for standard profile attributes and custom1..custom31.
    /// </summary>
    private static bool IsProfileField(string fieldName)
    {
        // "custom" followed by a number is accepted only for 1 to 31; "custom0", "custom32" and
        // "customX" fall through to the name list, which rejects them.
        if (fieldName.StartsWith("custom", StringComparison.OrdinalIgnoreCase) &&
            int.TryParse(fieldName.Substring("custom".Length), out var customNumber))
            return customNumber >= 1 && customNumber <= 31;

        // Matching here is case-sensitive, unlike the case-insensitive "custom" prefix above.
        return fieldName switch
        {
            "name" => true,
            "extension" => true,
            "size" => true,
            "type" => true,
            "author" => true,
            "operator" => true,
            "class" => true,
            "subclass" => true,
            "sub_class" => true,
            "comment" => true,
            "database" => true,
            "default_security" => true,
            "file_create_date" => true,
            "file_edit_date" => true,
            "has_attachment" => true,
            "msg_id" => true,
            "sent_date" => true,
            _ => false
        };
    }

    /// <summary>
    /// Extracts profile attribute fields from the save dialog response to use as a base.
    /// </summary>
    private static JObject ExtractProfileFields(JToken saveDialogData, string docName, string ext)
    {
        // Four places are tried in order; the first that is a JSON object wins, and a non-object
        // at a key is skipped.
        var profileToken = saveDialogData["doc_profile"] as JObject ?? (saveDialogData)["profile"] as JObject ??
                            saveDialogData["output_data"]?["doc_profile"] as JObject ??
                            (saveDialogData)["output_data"]?["profile"] as JObject;

        // When no profile object exists, a payload that itself looks like a profile (has name,
        // extension or class) is used directly.
        if (profileToken == null && saveDialogData is JObject rawObj &&
            (rawObj["name"] != null || rawObj["extension"] != null || rawObj["class"] != null))
            profileToken = rawObj;

        // The copy keeps later edits from changing the dialog message the caller still holds.
        var result = profileToken != null ? (JObject)profileToken.DeepClone() : new JObject();

        // Ensure name and extension are always set
        result["name"] ??= docName;
        result["extension"] ??= ext;

        return result;
    }

    /// <summary>
    /// Gets a field from the save dialog data, checking both top-level and output_data.
    /// </summary>
    private static JToken? GetFieldFromSources(JToken saveDialogData, string fieldName)
    {
        // Top-level fields take precedence over those under output_data, and both are cloned so
        // the returned token can be attached to a new parent.
        var field = saveDialogData[fieldName]?.DeepClone();
        if (field != null) return field;

        var outputData = saveDialogData["output_data"];
        if (outputData == null) return null;

        var outputField = outputData[fieldName];
        return outputField?.DeepClone();
    }

    /// <summary>
    /// Returns the FTFilter name for a given file extension, for use with
    /// the iManage dialog URL's FTFilter parameter.
    /// </summary>
    private static string GetFileTypeFilter(string ext)
    {
        // Unknown or empty extensions give an empty filter, so the dialog shows no file-type
        // restriction.
        return ext.ToUpperInvariant() switch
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

    private sealed record SaveDialogSelection(JToken MsgData, string LibraryId, string FolderId, string DocName);
}
