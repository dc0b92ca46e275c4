/*
 * Wraps REST calls to an iManage Work server through the Requester inherited from WRequesterBase2,
 * turning HTTP status codes and JSON bodies into ImanageResponse success or failure values. Each
 * method builds a library-relative URI, sends one request, and returns a failure with a message
 * for any unaccepted status. The JSON body is deserialised only after that check. Downloads are
 * written to a randomly named temp file, copied to the caller's destination, then deleted. The
 * class adds no state of its own beyond the static logger.
 */
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using iManage.IWInterfaces;
using iManage.Work.Tools.Host;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Lornetec.Json;

namespace DocumentRequests
{
    class ImanageDocumentRequester : WRequesterBase2
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ImanageDocumentRequester(IWHostSession2 session) : base(session)
        {

        }

        /// <summary>
        /// Any status other than 200 becomes a failure carrying the raw number, so a 500 also reads
        /// "Could not find resource: 500".
        /// </summary>
        internal ImanageResponse<IImanageDocumentInfo> GetDocumentMetadata(string libId, string docId)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, "libraries/{0}/documents/{1}", libId,
                docId);

            var result = string.Empty;
            var httpStatus = Requester.GetRequest(uri, ref result);

            if (httpStatus != 200)
                return ImanageResponse.Failure<IImanageDocumentInfo>($"Could not find resource: {httpStatus}");

            var deserialisedResult = result.FromJson<ImanageRestResponse<DocumentInfo>>();

            return ImanageResponse.Success<IImanageDocumentInfo>(deserialisedResult.Data);
        }

        internal ImanageResponse<int> GetParentFolderId(string libId, long documentId)
        {
            // The document number is sent in the body as folder_ids, and the matching relation is
            // picked from the reply.
            var uri = $"libraries/{libId}/documents/parents";

            var request = JsonConvert.SerializeObject(new { folder_ids = new[] { documentId } });

            var result = string.Empty;
            var httpStatus = Requester.PostRequest(uri, request, ref result);

            if (httpStatus != 200)
            {
                Log.Error($"GetContainerId POST {uri} → HTTP {httpStatus}");
                return ImanageResponse.Failure<int>($"Could not fetch parent folder (HTTP {httpStatus})");
            }

            // A JSON body of literal null deserialises to null, so an empty response object is
            // used instead of a null reference.
            var response = JsonConvert.DeserializeObject<ParentFoldersResponseData>(result)
                             ?? new ParentFoldersResponseData();

            // When the reply lists several relations for the same document, only the first is
            // used; a document filed in two folders reports whichever comes first.
            var relation = response.Data.FirstOrDefault(x => x.DocumentNumber == documentId);

            if (relation == null)
                return ImanageResponse.Failure<int>($"No parent-folder relation returned for document {documentId}");

            return ImanageResponse.Success(relation.FolderId);
        }

        public ImanageResponse DownloadDocument(string docId, string libId, string destination)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, "libraries/{0}/documents/{1}/download",
                libId, docId);
            // GetRandomFileName only builds a name; nothing exists on disk until the stream
            // request writes the file.
            var filename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Log.Info($"Downloading document {uri} to path {filename}");

            var httpStatus = Requester.GetStreamRequest(uri, filename);

            if (httpStatus != 200)
            {
                var statusText = ImanageErrors.ErrorText.GetHTTPStatusDescription(httpStatus);
                DeleteTempFile(filename);
                return ImanageResponse.Failure($"download of document {docId} failed ({statusText})");
            }

            // A 200 status does not guarantee a body was written, so the file's existence is
            // checked before copying.
            var info = new FileInfo(filename);

            // With no temp file there is nothing to clean up, so this path returns without calling
            // DeleteTempFile.
            if (!info.Exists)
                return ImanageResponse.Failure($"download of document {docId} failed");

            try
            {
                // CopyTo overwrites an existing destination file; the temp file is removed
                // afterwards.
                info.CopyTo(destination, true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                return ImanageResponse.Failure($"Unable to copy file to destination: {docId} failed");
            }
            finally
            {
                // The finally block runs after both a successful copy and the catch's return, so
                // an existing temp file is removed either way.
                DeleteTempFile(filename);
            }

            return ImanageResponse.Success();
        }

        public ImanageResponse<ImanageVersionInfo[]> GetDocumentVersions(ImanageFileDescriptor docId)
        {
            // Only the first 100 versions are requested; a document with more gets a shorter array
            // and no sign that it was cut off.
            const int versionsLimit = 100;
            var uri = string.Format(CultureInfo.InvariantCulture, "libraries/{0}/documents/{1}/versions",
                          docId.Library, docId.DocumentId) + $"?limit={versionsLimit}";

            var result = string.Empty;
            var httpStatus = Requester.GetRequest(uri, ref result);

            if (httpStatus != 200)
                return ImanageResponse.Failure<ImanageVersionInfo[]>($"Could not find resource: {httpStatus}");

            var deserialisedResult = result.FromJson<ImanageRestResponseData<ImanageVersionInfo>>();

            return ImanageResponse.Success(deserialisedResult.Data);
        }

        public ImanageResponse<ImanageSimplifiedDocument>
            UploadDocumentVersion(string libId, string docId, WPicker2Base.JsonPostProfile postProfile,
                string filePath)
        {

            var uri = string.Format(CultureInfo.InvariantCulture, "libraries/{0}/documents/{1}/versions", libId,
                docId);
            var result = string.Empty;

            var httpStatus = Requester.PostStreamRequest(uri, filePath, postProfile.ToJson(), ref result);

            // Only 200, 201, 202 and 204 count as success; any other status, such as 206, is a
            // failure.
            if (new[] { 200, 201, 202, 204 }.Contains(httpStatus) == false)
                return ImanageResponse.Failure<ImanageSimplifiedDocument>($"post failed: {httpStatus}");

            var baseUrl = ((IWHttpSession)Requester.Session).Url;
            var restResult = result.FromJson<ImanageRestResponse<iManage.iwObjects.WDocument>>();

            var doc = restResult.Data;

            // A trailing slash is trimmed from the server URL, so a base ending in "/" with ID 123
            // gives base/work/link/d/123 rather than a double slash.
            return ImanageResponse.Success(new ImanageSimplifiedDocument(doc.ID,
                $"{baseUrl.TrimEnd('/')}/work/link/d/{doc.ID}", libId));
        }

        /// <summary>
        /// Deletion errors are logged as warnings and swallowed, so cleanup never replaces the
        /// result the caller is about to receive.
        /// </summary>
        private static void DeleteTempFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }
        }
    }
}
