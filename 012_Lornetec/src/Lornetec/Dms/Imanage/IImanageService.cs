/*
 * Defines the iManage service that exporters and pickers use to connect to endpoints, choose,
 * download and upload documents, and read document metadata. Every method that reports an outcome
 * does so through an ImanageResponse value. Several methods pair an interactive call with a silent
 * one that takes explicit target ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage {
	public partial interface ImanageResponse<T> {
		/// <summary>
		/// Lets callers test a typed response for success without matching on its concrete kind.
		/// </summary>
		bool Succeeded { get; }
	}

	public interface IImanageService : IDisposable {
		bool Connected { get; }

		string UserIdentity { get; }

		ImanageResponse Connect(Uri uri);

		/// <summary>
		/// The URI is optional, so callers can try a silent connect without naming an endpoint.
		/// </summary>
		ImanageResponse TryConnectSilent(Uri uri = null);

		ImanageResponse TestConnection(string serverUrl);

		ImanageResponse<ImanageFileDescriptor> SelectFile(string endpointUrl);

		ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles(string endpointUrl);

		ImanageResponse<ImanageFileDescriptor> SelectFile();

		ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles();

		ImanageResponse<ImanageVersionInfo[]> GetVersionInfo(ImanageFileDescriptor fileDescriptor);

		ImanageResponse DownloadFile(ImanageFileDescriptor fileDescriptor, string outputFile);

		Task<ImanageResponse> DownloadFileAsync(ImanageFileDescriptor fileDescriptor, string outputFile, CancellationToken cancellationToken);

		ImanageResponse UploadFile(FilePath path, FileName fileName, string initialNavigationPath = null);

		ImanageResponse UploadFileVersion(FilePath filePath);

		ImanageResponse<ImanageSimplifiedDocument> UploadFileVersionSilent(string resourceIdentifier, FilePath path, FileName fileName);

		/// <summary>
		/// The library and folder pair returned here matches the first two arguments of
		/// UploadFileToFolderSilent.
		/// </summary>
		ImanageResponse<(string libraryId, string folderId)> PickFolder();

		ImanageResponse<ImanageSimplifiedDocument> UploadFileToFolderSilent(string libraryId, string folderId, FilePath path, FileName fileName);

		void Disconnect();

		ImanageResponse UploadFileAndMarkAsRelated(FilePath path, FileName fileName);

		ImanageResponse<IImanageDocumentInfo> GetDocumentInfo(string libId, string docId);

		Task<ImanageResponse<IImanageDocumentInfo>> GetDocumentInfoAsync(string libId, string docId, CancellationToken cancellationToken);

		ImanageResponse<int> GetContainerId(string libId, long documentNumber);

		ImanageResponse<(ImanageFileDescriptor descriptor, IImanageDocumentInfo info)> LookupDocumentById(long docNumber, long? version);

		/// <summary>
		/// Connection state can be checked and dropped for each endpoint, alongside the
		/// service-wide Connected and Disconnect.
		/// </summary>
		bool IsEndpointConnected(string endpointUrl);

		void DisconnectEndpoint(Uri uri);
	}
}
