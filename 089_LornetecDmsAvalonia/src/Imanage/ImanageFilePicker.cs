/*
 * Runs iManage's web picker dialog through an ImanageDialogContext and turns the dialog's result
 * messages into typed responses. Every public pick goes through Open, which builds a fresh
 * context, fetches a dialog token, builds the picker URL for the requested item types and shows
 * the dialog. Show or SelectionOf then parses the returned messages. ParseSelectedItems walks each
 * message's selected array and sorts every item, through ContainerOf, into either a document
 * descriptor or a folder or workspace selection. Every public method returns exceptions as
 * failures rather than throwing, and an empty selection becomes either a failure or a Cancel
 * depending on the path taken.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;
using Newtonsoft.Json.Linq;
using log4net;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Opens iManage's native file-picker in-app and returns the user's choices.
/// </summary>
internal sealed class ImanageFilePicker
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageFilePicker));

    private readonly ImanageRestClient _restClient;
    private readonly string _accessToken;
    private readonly string _endpointUrl;
    private readonly string _appId;
    private readonly IDmsDialogBrowserSetup? _browserSetup;
    /// <summary>
    /// The one string used three ways: as the message type SelectionOf checks for, as an accepted
    /// or cancelling phase in Open, and as the ErrorCode of the failure SelectionOf returns.
    /// </summary>
    internal const string Unauthorized = "unauthorized";
    /// <summary>
    /// The cancel phases handed to ctx.Show: when unauthorized counts as an answer only "cancel"
    /// cancels, otherwise an unauthorized message is listed alongside "cancel".
    /// </summary>
    private static readonly string[] CancelOnly = { "cancel" };
    private static readonly string[] CancelOrUnauthorized = { "cancel", Unauthorized };

    /// <summary>
    /// Only stores the settings; each Open builds a new ImanageDialogContext from them, so no
    /// dialog state carries over between picks.
    /// </summary>
    public ImanageFilePicker(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        IDmsDialogBrowserSetup? browserSetup)
    {
        _restClient = restClient;
        _accessToken = accessToken;
        _endpointUrl = endpointUrl;
        _appId = appId;
        _browserSetup = browserSetup;
    }

    /// <summary>
    /// Show the native file picker and return the first selected file.
    /// </summary>
    public ImanageResponse<ImanageFileDescriptor> SelectFile()
    {
        var result = ShowPicker(multiSelect: false);
        if (result is ImanageSuccess<IEnumerable<ImanageFileDescriptor>> success)
        {
            // The single-select path still returns a list, of which only the first descriptor is
            // used; an empty list is reported the same as no selection.
            var descriptor = success.Result.FirstOrDefault();
            return descriptor != null
                ? ImanageResponse.Success(descriptor)
                : ImanageResponse.Failure<ImanageFileDescriptor>("No file selected.");
        }
        // A failure passes its message through, and any other response type falls to the generic
        // "No file selected." failure.
        if (result is ImanageFailure failure)
            return ImanageResponse.Failure<ImanageFileDescriptor>(failure.ErrorMessage);
        return ImanageResponse.Failure<ImanageFileDescriptor>("No file selected.");
    }

    /// <summary>
    /// Show the native file picker and return all selected files (multi-select).
    /// </summary>
    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
    {
        return ShowPicker(multiSelect: true);
    }

    /// <summary>
    /// Shared by SelectFile and SelectFiles. Show returns null for every no-result case (context or
    /// token failure, no messages, nothing usable), which becomes the "cancelled" failure, while
    /// any exception becomes a "Failed to show" failure.
    /// </summary>
    private ImanageResponse<IEnumerable<ImanageFileDescriptor>> ShowPicker(bool multiSelect)
    {
        try
        {
            var results = Show(multiSelect);
            if (results != null && results.Count > 0)
            {
                Log.Info($"iManage picker: {results.Count} file(s) selected.");
                return ImanageResponse.Success<IEnumerable<ImanageFileDescriptor>>(results);
            }
            return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("File selection was cancelled.");
        }
        catch (Exception ex)
        {
            Log.Error("iManage picker: failed to show native dialog.", ex);
            return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("Failed to show file picker: " + ex.Message);
        }
    }

    /// <summary>
    /// Full selection: documents plus folders and workspaces, in one
    /// multi-select dialog.
    /// </summary>
    public ImanageResponse<ImanageSelection> SelectDocumentsAndFolders()
    {
        try
        {
            // Asks for documents, emails, their shortcuts and containers; because unauthorized
            // counts as an answer, an expired session comes back as a failure with ErrorCode
            // Unauthorized instead of looking like a cancel.
            const string types = "document,email,document_shortcut,email_shortcut,workspace,folder,tab";
            return SelectionOf(Open(types, multiSelect: true, unauthorizedIsAnswer: true));
        }
        catch (Exception ex)
        {
            Log.Error("iManage picker: failed to show native dialog.", ex);
            return ImanageResponse.Failure<ImanageSelection>(
                "Failed to show file picker: " + ex.Message);
        }
    }

    /// <summary>
    /// Folder-only pick — where a new document should be created.
    /// </summary>
    public ImanageResponse<(string LibraryKey, string FolderId)> SelectFolder(string? start = null)
    {
        try
        {
            // The query is deconstructed positionally: types "workspace,folder,tab", multi-select
            // on, and the caller's start passed through unchanged.
            var (types, multiSelect, s) = FolderQuery(start);
            // Although the dialog allows several picks, FolderOf keeps only the first folder.
            return FolderOf(Open(types, multiSelect, unauthorizedIsAnswer: true, start: s, title: "iManage – Select Folder"));
        }
        catch (Exception ex)
        {
            Log.Error("iManage picker: failed to show native dialog.", ex);
            return ImanageResponse.Failure<(string LibraryKey, string FolderId)>(
                "Failed to show folder picker: " + ex.Message);
        }
    }

    /// <summary>The folder pick's dialog parameters.</summary>
    internal sealed record PickerQuery(string Types, bool MultiSelect, string? Start);

    internal static PickerQuery FolderQuery(string? start) => new("workspace,folder,tab", true, start);

    /// <summary>
    /// Maps a folder pick's result to the library key + folder id it selected.
    /// </summary>
    internal static ImanageResponse<(string LibraryKey, string FolderId)> FolderOf(DmsDialogResult? dialog)
    {
        var selection = SelectionOf(dialog);
        // For example, folder id "ABC!42" gives library key "ABC", and an id without '!' uses the
        // whole id as the key. A success holding no folders, or a cancel, maps to Cancel, and
        // failures are re-typed with As.
        return selection switch
        {
            ImanageSuccess<ImanageSelection> { Result.Folders: [var folder, ..] } => ImanageResponse.Success((
                LibraryKey: folder.Id.Split('!')[0],
                FolderId: folder.Id)),
            ImanageFailure failure => failure.As<(string LibraryKey, string FolderId)>(),
            _ => ImanageResponse.Cancel<(string LibraryKey, string FolderId)>(),
        };
    }

    /// <summary>
    /// Maps the dialog's result messages into the picker's selection:
    /// documents and folders from <c>output_data.selected[]</c>.
    /// </summary>
    internal static ImanageResponse<ImanageSelection> SelectionOf(DmsDialogResult? dialog)
    {
        // A missing result (Open returned null) or an unfinished dialog is a failure, not a
        // cancel, so callers can tell it apart from the user backing out.
        if (dialog == null || dialog.NotFinished)
            return ImanageResponse.Failure<ImanageSelection>(
                "The iManage picker did not open or timed out.");

        // Checked before any parsing, so a single unauthorized message makes the whole result a
        // failure even if other messages carry selections.
        if (dialog.Messages.Any(m => m["type"]?.ToString() == Unauthorized))
            return new ImanageFailure<ImanageSelection>
            {
                ErrorMessage = "iManage refused the sign-in.",
                ErrorCode = Unauthorized,
            };

        var documents = new List<ImanageFileDescriptor>();
        var folders = new List<ImanageFolderSelection>();

        // OfType drops messages without "data". Items from all messages collect into the same two
        // lists, so an item that appears in more than one message is kept each time.
        foreach (var data in dialog.Messages.Select(m => m["data"]).OfType<JToken>())
        {
            ParseSelectedItems(data, documents, folders);
        }

        // A dialog that finished but yielded nothing usable is a Cancel rather than a Failure.
        if (documents.Count == 0 && folders.Count == 0)
            return ImanageResponse.Cancel<ImanageSelection>();

        Log.Info($"iManage picker: {documents.Count} document(s), {folders.Count} folder(s) selected.");
        return ImanageResponse.Success(new ImanageSelection(documents, folders));
    }

    /// <summary>
    /// Document-only pick. ParseSelectedItems gets no folder list, so containers are dropped, and
    /// unauthorized is passed among the cancel phases, so an expired session ends up as null like
    /// any other empty result.
    /// </summary>
    private List<ImanageFileDescriptor>? Show(bool multiSelect)
    {
        var messages = Open(
            "document,email,document_shortcut,email_shortcut",
            multiSelect,
            unauthorizedIsAnswer: false)?.Messages;

        if (messages == null || messages.Count == 0)
            return null;

        var results = new List<ImanageFileDescriptor>();

        // Extract all selected items from each message
        foreach (var message in messages)
        {
            var data = message["data"];
            if (data != null)
            {
                ParseSelectedItems(data, results);
            }
        }

        // An empty list becomes null, the same signal as receiving no messages.
        return results.Count > 0 ? results : null;
    }

    private DmsDialogResult? Open(string types, bool multiSelect, bool unauthorizedIsAnswer,
        string? start = null, string title = "iManage – Select Document")
    {
        // Built fresh on each call from the stored settings. If initialization fails or no token
        // is issued, null is returned, which callers report as a cancel or as a "did not open or
        // timed out" failure.
        var ctx = new ImanageDialogContext(_restClient, _accessToken, _endpointUrl, _appId, _browserSetup);
        if (!ctx.InitializeContext())
            return null;

        var token = ctx.GetDialogToken();
        if (string.IsNullOrEmpty(token))
        {
            Log.Error("iManage picker: could not get dialog token.");
            return null;
        }

        // The arguments are passed positionally: the token, mode "open", the start location, the
        // multi-select flag, and the comma-separated types string.
        var url = ctx.BuildFilePickerUrl(
            token,
            "open",
            start,
            null,
            multiSelect,
            "Select@1",
            null,
            types);
        Log.Info($"iManage picker: opening native dialog at {ImanageDialogUrl.PathOnly(url)}");

        // An expired session counts as an answer when the caller asks for it.
        var okPhases = unauthorizedIsAnswer
            ? new HashSet<string> { "select", Unauthorized }
            : new HashSet<string> { "select" };

        // The same okPhases set is passed as both of the first phase arguments, and the last
        // argument picks one of the static cancel-phase arrays.
        return ctx.Show(
            url,
            title,
            okPhases,
            okPhases,
            unauthorizedIsAnswer ? CancelOnly : CancelOrUnauthorized);
    }

    /// <summary>Walks a message data token collecting the offered items.</summary>
    internal static void ParseSelectedItems(
        JToken data,
        List<ImanageFileDescriptor> results,
        List<ImanageFolderSelection>? folders = null)
    {
        // Navigate: data.output_data.selected
        var selected = data.Type == JTokenType.Array ? data : (data as JObject)?["output_data"]?["selected"];

        // The data may be the selected array itself or an object holding output_data.selected;
        // anything else is logged and adds nothing.
        if (selected == null || selected.Type != JTokenType.Array)
        {
            Log.Warn("iManage picker: no output_data.selected array found in message data.");
            return;
        }

        foreach (var item in selected)
        {
            // Each item has its own try, so one malformed item, for example a numeric field that
            // fails to convert, is logged and skipped while the rest are still collected.
            try
            {
                // Every later field is read from target, so a shortcut that does resolve is
                // reported with its target's id, type and data.
                var target = ImanageSelectionParser.ResolveTarget(item, 3);
                if (ImanageSelectionParser.IsUnresolvedShortcut(target))
                {
                    // A shortcut whose target could not be resolved is skipped.
                    Log.Warn($"iManage picker: skipping shortcut with no resolvable target wstype={item["wstype"]}, id={item["id"]}.");
                    continue;
                }

                var resourceId = target["id"]?.ToString() ?? "";
                // The name falls back to the original item's name when the resolved target has
                // none.
                var name = ImanageSelectionParser.FirstNonEmpty(target["name"]?.ToString(), item["name"]?.ToString());

                // A non-null container means a workspace, folder or tab; only other types go on to
                // the document path.
                var container = ContainerOf(target, resourceId, name);
                if (container != null)
                {
                    // Folders collect under their own list; without one they are skipped.
                    if (folders != null)
                    {
                        Log.Info($"iManage picker: selected {target["wstype"]} id={resourceId}, workspace={container.WorkspaceId}");
                        folders.Add(container);
                    }
                    continue;
                }

                var database = target["database"]?.ToString() ?? "";
                var extension = ImanageSelectionParser.FirstNonEmpty(target["extension"]?.ToString(), item["extension"]?.ToString());
                var (parsedLibrary, parsedDoc, parsedVer) = ImanageSelectionParser.ParseResourceId(resourceId);
                // The database field is preferred for the library key, and document_number and
                // version fields for theirs; each falls back to what ParseResourceId extracts from
                // the id.
                var libraryKey = !string.IsNullOrEmpty(database)
                    ? database
                    : parsedLibrary;
                var docNumber = target["document_number"]?.Value<long?>() ?? parsedDoc;
                var version = target["version"]?.Value<long?>() ?? parsedVer;

                // The version may stay null and is then logged as "latest"; only a missing library
                // key or document number causes the item to be skipped.
                if (string.IsNullOrEmpty(libraryKey) || !docNumber.HasValue)
                {
                    Log.Warn($"iManage picker: skipping unusable item wstype={item["wstype"]}, id={resourceId}.");
                    continue;
                }

                // For example, name "Memo" and extension "docx" give "Memo.docx"; with no
                // extension the name is used as it is.
                var prettyName = !string.IsNullOrEmpty(extension) ? $"{name}.{extension}" : name;
                var descriptor = ImanageFileDescriptor.FromRestDocument(prettyName, libraryKey, docNumber.Value, version);
                Log.Info($"iManage picker: selected id={resourceId}, name={prettyName}, library={libraryKey}, doc={docNumber}, ver={version?.ToString(CultureInfo.InvariantCulture) ?? "latest"}");
                results.Add(descriptor);
            }
            catch (Exception ex)
            {
                Log.Warn("iManage picker: failed to parse selected item.", ex);
            }
        }
    }

    private static ImanageFolderSelection? ContainerOf(JToken target, string id, string name)
    {
        // A missing wstype becomes "" and so matches nothing, giving the null (document) result.
        var wstype = target["wstype"]?.ToString() ?? "";

        // Matched case-insensitively. A workspace is its own enclosing workspace, so its id and
        // name fill both pairs of fields.
        if (wstype.Equals("workspace", StringComparison.OrdinalIgnoreCase))
            return new ImanageFolderSelection(id, name, id, name, IsWorkspace: true);

        // Besides workspaces, only folder and tab count as containers.
        if (!wstype.Equals("folder", StringComparison.OrdinalIgnoreCase) &&
            !wstype.Equals("tab", StringComparison.OrdinalIgnoreCase))
            return null;

        // The enclosing workspace falls back to the node itself when absent.
        var workspaceId = ImanageSelectionParser.FirstNonEmpty(target["workspace_id"]?.ToString(), id);
        var workspaceName = ImanageSelectionParser.FirstNonEmpty(target["workspace_name"]?.ToString(), name);
        return new ImanageFolderSelection(id, name, workspaceId, workspaceName, IsWorkspace: false);
    }
}
