/*
 * Each dialog operation builds a new file picker or uploader from the caller's REST client, access
 * token, endpoint and app id, together with the dialog strings and browser setup fixed at
 * construction. It then returns that helper's response unchanged. Nothing is kept between calls,
 * because every helper is created inside the method that uses it.
 */
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

namespace Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs;

/// <summary>
/// Shell-owned <see cref="IImanageDialogTools"/> implementation.
/// </summary>
internal sealed class ShellImanageDialogTools : IImanageDialogTools
{
    /// <summary>
    /// Only the uploader receives these strings; the picker is built without them.
    /// </summary>
    private readonly ImanageDialogStrings _strings;
    private readonly IDmsDialogBrowserSetup _browserSetup;

    public ShellImanageDialogTools(
        ImanageDialogStrings strings,
        IDmsDialogBrowserSetup browserSetup)
    {
        _strings = strings;
        _browserSetup = browserSetup;
    }

    public ImanageResponse<ImanageFileDescriptor> SelectFile(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId)
    {
        // A new picker is built for each call, so one dialog's picker instance is never reused for
        // the next.
        var picker = new ImanageFilePicker(restClient, accessToken, endpointUrl, appId, _browserSetup);
        return picker.SelectFile();
    }

    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId)
    {
        var picker = new ImanageFilePicker(restClient, accessToken, endpointUrl, appId, _browserSetup);
        // Single and multiple selection share the same constructor arguments and differ only in
        // the picker method called.
        return picker.SelectFiles();
    }

    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string localFilePath,
        string fileName,
        string? initialFolder = null)
    {
        // initialFolder is forwarded exactly as given, and it stays null when the caller omits it.
        var uploader = new ImanageFileUploader(restClient, accessToken, endpointUrl, appId, _strings, _browserSetup);
        return uploader.UploadFile(localFilePath, fileName, initialFolder);
    }

    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string localFilePath)
    {
        var uploader = new ImanageFileUploader(restClient, accessToken, endpointUrl, appId, _strings, _browserSetup);
        return uploader.UploadFileAsNewVersion(localFilePath);
    }

    public ImanageResponse<(string libraryId, string folderId)> PickFolder(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string startFolder = null)
    {
        // The result pairs a library id with a folder id in one tuple, wrapped in the uploader's
        // response type.
        var uploader = new ImanageFileUploader(restClient, accessToken, endpointUrl, appId, _strings, _browserSetup);
        return uploader.ShowFolderPickerDialog();
    }

    public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string libraryId,
        string folderId,
        string localFilePath,
        string fileName)
    {
        // The target library and folder come straight from the caller and are passed to the
        // uploader together with the local path and file name.
        var uploader = new ImanageFileUploader(restClient, accessToken, endpointUrl, appId, _strings, _browserSetup);
        return uploader.UploadFileToFolderSilent(libraryId, folderId, localFilePath, fileName);
    }
}
