using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using System.Collections.Generic;

#nullable enable
namespace Lornetec.Dms.Imanage.Tools
{
  /// <summary>
  /// Implementation of IImanageDialogTools using CefSharp WinForms dialogs
  /// </summary>
  public sealed class CefImanageDialogTools : IImanageDialogTools
  {
    /// <summary>
    /// Used only by the upload and folder operations; the pickers take no dialog strings.
    /// </summary>
    private readonly ImanageDialogStrings _resources;

    /// <summary>Initializes dialog tools with the specified resource strings.</summary>
    public CefImanageDialogTools(ImanageDialogStrings strings) => this._resources = strings;

    /// <summary>Shows the native document picker and returns the first selected file.</summary>
    public ImanageResponse<ImanageFileDescriptor> SelectFile(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId)
    {
      // Opens the picker with no start folder and multiselect off. A cancelled or empty selection
      // comes back as a Failure, not a null response.
      return new FileSelector(restClient, accessToken, endpointUrl, appId).SelectFile();
    }

    /// <summary>
    /// Picks a single file via the iManage native picker, starting at the given folder.
    /// </summary>
    public static ImanageResponse<ImanageFileDescriptor> SelectFileAt(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId,
      string? startFolder)
    {
      // Takes the SelectOne path, which honours startFolder. That path differs from SelectFile
      // when nothing is picked.
      return new FileSelector(restClient, accessToken, endpointUrl, appId, startFolder).SelectOne();
    }

    /// <summary>Shows the native document picker with multi-select enabled.</summary>
    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId)
    {
      // A successful result always holds at least one descriptor. Cancelling or picking nothing
      // yields a Failure, never an empty list.
      return new FileSelector(restClient, accessToken, endpointUrl, appId).SelectFiles();
    }

    /// <summary>Uploads a local file as a new iManage document.</summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFile(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId,
      string localFilePath,
      string fileName,
      string? initialFolder = null)
    {
      // A fresh uploader is built on every call, so no state carries over between uploads. A null
      // initialFolder is passed through unchanged.
      return new FileUploader(restClient, accessToken, endpointUrl, appId, this._resources).UploadFile(localFilePath, fileName, initialFolder);
    }

    /// <summary>Uploads a local file as a new version of an existing document.</summary>
    public ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId,
      string localFilePath)
    {
      return new FileUploader(restClient, accessToken, endpointUrl, appId, this._resources).UploadFileAsNewVersion(localFilePath);
    }

    /// <summary>
    /// Shows the native iManage Documents picker in folder-only mode and returns
    /// the selected folder name and id.
    /// </summary>
    public ImanageResponse<(string libraryId, string folderId)> PickFolder(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId,
      string? startFolder = null)
    {
      // Folder picking lives on the uploader because it needs the dialog strings held there.
      return new FileUploader(restClient, accessToken, endpointUrl, appId, this._resources).ShowFolderPickerDialog(startFolder);
    }

    /// <summary>Uploads a local copy directly into an iManage folder.</summary>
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
      // Both library and folder ids must already be known; nothing here resolves or checks them.
      return new FileUploader(restClient, accessToken, endpointUrl, appId, this._resources).UploadFileToFolderSilent(libraryId, folderId, localFilePath, fileName);
    }
  }
}
