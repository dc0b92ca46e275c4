/*
 * Implements the iManage dialog operations by building a new picker or uploader for every call and
 * delegating to it. The same browser setup is passed to each one. Connection details (REST client,
 * access token, endpoint URL, app id) come in with each call and are never stored here. No state
 * carries from one call to the next, so calls do not depend on each other's order.
 */
using Lornetec.Dms.Avalonia.Dialogs;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Tools;

namespace Lornetec.Dms.Avalonia.Imanage;

/// <summary>
/// Avalonia shell adapter over the shared iManage pickers and uploader.
/// </summary>
internal sealed class ShellImanageDialogTools : IImanageDialogTools
{
    private readonly ImanageDialogStrings _strings;
    private readonly IDmsDialogBrowserSetup _browserSetup;

    public ShellImanageDialogTools(
        ImanageDialogStrings strings,
        IDmsDialogBrowserSetup browserSetup)
    {
        _strings = strings;
        _browserSetup = browserSetup;
    }

    /// <summary>
    /// Single and multiple selection each build their own picker, passing only the browser setup
    /// and not the dialog strings.
    /// </summary>
    public ImanageResponse<ImanageFileDescriptor> SelectFile(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId)
        => new ImanageFilePicker(restClient, accessToken, endpointUrl, appId, _browserSetup).SelectFile();

    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId)
        => new ImanageFilePicker(restClient, accessToken, endpointUrl, appId, _browserSetup).SelectFiles();

    /// <summary>
    /// The file name and optional initial folder are passed through unchanged. A null initialFolder
    /// is left for the uploader to handle.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string localFilePath,
        string fileName,
        string initialFolder = null)
        => NewUploader(restClient, accessToken, endpointUrl, appId)
            .UploadFile(localFilePath, fileName, initialFolder);

    /// <summary>
    /// Only the local file path is passed, so the uploader's dialog decides which document gets the
    /// new version.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string localFilePath)
        => NewUploader(restClient, accessToken, endpointUrl, appId)
            .UploadFileAsNewVersion(localFilePath);

    /// <summary>
    /// The uploader's folder picker returns the chosen library id and folder id as a pair.
    /// </summary>
    public ImanageResponse<(string libraryId, string folderId)> PickFolder(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string startFolder = null)
        => NewUploader(restClient, accessToken, endpointUrl, appId)
            .ShowFolderPickerDialog(startFolder);

    /// <summary>
    /// Uploads straight to the given library and folder, with those ids supplied by the caller
    /// rather than chosen in a dialog.
    /// </summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId,
        string libraryId,
        string folderId,
        string localFilePath,
        string fileName)
        => NewUploader(restClient, accessToken, endpointUrl, appId)
            .UploadFileToFolderSilent(libraryId, folderId, localFilePath, fileName);

    /// <summary>
    /// Unlike the picker, the uploader also receives the dialog strings.
    /// </summary>
    private ImanageFileUploader NewUploader(
        ImanageRestClient restClient,
        string accessToken,
        string endpointUrl,
        string appId)
        => new(restClient, accessToken, endpointUrl, appId, _strings, _browserSetup);
}
