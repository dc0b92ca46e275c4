/*
 * Runs the interactive save flows for a local file. For a new document it shows a profile picker,
 * and for a new version a file picker followed by a version picker. Any dialog that does not end
 * in OK returns Cancel. Otherwise the chosen profile is turned into JSON, given the file's size,
 * extension and dates, and handed to the matching poster, whose response is returned.
 */
namespace ImanageUploads;

using System.Windows.Forms;

using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Extensions;

using iManage.Work.Tools;
using iManage.Work.Tools.Host;
using iManage.Work.Tools.WPickerData;

using ImanageExtensions;
using ImanagePosting;
using ImanageVersions;

internal class ImanageDocumentUploader : WRequesterBase2
{
    private readonly IWHostSession2 _session;

    public ImanageDocumentUploader(IWHostSession2 session)
        : base(session) => this._session = session;

    public ImanageResponse SaveNewDocument(
        string path,
        string documentName,
        string? initialFolderId = null)
    {
        if (string.IsNullOrEmpty(path))
        {
            return ImanageResponse.Failure("path is null or empty");
        }

        // The picker opens with the given name, a save-type filter picked from the file extension,
        // a "Save to" caption and a "Save" action button.
        using var profilePicker = new WNewProfilePicker2(this._session);
        profilePicker.PickerObject.FileNameWithoutExtension = documentName;
        profilePicker.PickerObject.TypeFilters = new WordSaveTypeFilters
        {
            CreateFilter(path),
        };
        profilePicker.PickerObject.Caption = "Save to";
        profilePicker.PickerObject.SetAction(new WAction("Save", 100));
        // When initialFolderId is null, no starting folder is passed to the picker.
        profilePicker.PickerObject.StartingLocation = initialFolderId;

        if (profilePicker.ShowModal() != DialogResult.OK)
        {
            return ImanageResponse.Cancel();
        }

        // The poster uses the session picked in the dialog, which may not be the session this
        // uploader was created with.
        var requester = new DocumentPoster(profilePicker.SelectedSession);
        var jsonProfile = profilePicker
            .DocumentProfileToJson(profilePicker.NewDocument)
            .ApplyFileInfo(path);

        // The library and folder are read before the explicit Dispose below, because they come
        // from the picker.
        var documentLibrary = profilePicker.NewDocument.DocumentLibrary;
        var folderId = profilePicker.SaveLocation.ID;

        profilePicker.Dispose();

        var response = requester.PostDocument(
            documentLibrary,
            folderId,
            jsonProfile,
            path);

        return response;
    }

    public ImanageResponse SaveNewVersion(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return ImanageResponse.Failure("path is null or empty");
        }

        using var filePicker = new WFilePicker2(this._session);
        filePicker.PickerObject.MultipleSelection = false;

        // Cancel is also returned when the dialog closes without a selected document, so the
        // version picker always gets a document.
        if (filePicker.ShowModal() == DialogResult.Cancel || filePicker.SelectedDocument is null)
        {
            return ImanageResponse.Cancel();
        }

        using var versionPicker = new WNewVersionPicker2(filePicker.SelectedSession, filePicker.SelectedDocument);
        if (versionPicker.ShowModal() != DialogResult.OK)
        {
            return ImanageResponse.Cancel();
        }

        var requester = new VersionPoster(filePicker.SelectedSession);
        var jsonProfile = versionPicker
            .DocumentProfileToJson(versionPicker.NewVersionDocument)
            .ApplyFileInfo(path);

        // The new version goes to the library and ID of the document picked first, not to a new
        // location.
        return requester.PostVersion(
            versionPicker.OriginalDocument.DocumentLibrary,
            versionPicker.OriginalDocument.DocumentID,
            jsonProfile,
            path);
    }

    /// <summary>
    /// The switch compares the extension with "pdf" and "docx" exactly, case included; anything
    /// else gets a default filter.
    /// </summary>
    private static WSaveTypeFilter CreateFilter(string path) =>
        PathExtensions.GetExtension(path) switch
        {
            "pdf" => new WSaveTypeFilter("ACROBAT", 1),
            "docx" => new WSaveTypeFilter("WORDX", 1),
            _ => new WSaveTypeFilter(),
        };
}
