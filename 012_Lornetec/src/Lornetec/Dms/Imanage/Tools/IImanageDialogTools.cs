/*
 * Declares the iManage dialogs for picking files and folders and for uploading documents. Every
 * method takes the REST client, access token, endpoint URL and app id from the caller, so each
 * call relies on the caller passing a current token.
 */
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Tools {
	public interface IImanageDialogTools {
		ImanageResponse<ImanageFileDescriptor> SelectFile(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId);
		ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(ImanageRestClient restClient, string accessToken, string endpointUrl, string appId);

		// Root-picker upload.
		ImanageResponse<ImanageSimplifiedDocument> UploadFile(
			ImanageRestClient restClient,
			string accessToken,
			string endpointUrl,
			string appId,
			string localFilePath,
			string fileName,
			string initialFolder = null);
		/// <summary>
		/// Unlike UploadFile, it takes no file name or folder; only the local path is passed.
		/// </summary>
		ImanageResponse<ImanageSimplifiedDocument> UploadFileAsNewVersion(
			ImanageRestClient restClient,
			string accessToken,
			string endpointUrl,
			string appId,
			string localFilePath);

		// Folder picker: returns the chosen library and folder.
		ImanageResponse<(string libraryId, string folderId)> PickFolder(
			ImanageRestClient restClient,
			string accessToken,
			string endpointUrl,
			string appId,
			string startFolder = null);
		/// <summary>
		/// Takes explicit library and folder ids, such as the pair returned by PickFolder, instead
		/// of showing a picker.
		/// </summary>
		ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(
			ImanageRestClient restClient,
			string accessToken,
			string endpointUrl,
			string appId,
			string libraryId,
			string folderId,
			string localFilePath,
			string fileName);
	}
}
