using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;
using iManage.iwObjects;
using iManage.Work.Tools.Host;
using log4net;
namespace Lornetec.Dms.Imanage.Endpoints
{
    /// <summary>
    /// REST calls on a single document: profile, download, version list and version upload, all
    /// with URLs relative to the session.
    /// </summary>
    internal class DocumentEndpoint : WRequesterBase2
    {
        /// <summary>
        ///     Formattable URL.  Parameter 0 is the library ID, parameter 1 is the document ID
        /// </summary>
        private const string Endpoint = "libraries/{0}/documents/{1}";

        /// <summary>
        ///     Formattable URL.  Parameter 0 is the library ID, parameter 1 is the document ID
        /// </summary>
        private const string VersionEndpoint = "libraries/{0}/documents/{1}/versions";

        /// <summary>
        ///     Formattable URL.  Parameter 0 is the library ID, parameter 1 is the version ID
        /// </summary>
        private const string DownloadEndpoint =
            "libraries/{0}/" +
            "documents/{1}/download";

        /// <summary>
        /// At most this many versions come back from one GetVersions call; no further pages are
        /// requested.
        /// </summary>
        private const string GetRequestLimit = "100";

        public DocumentEndpoint(IWHostSession2 session) : base(session)
        {
        }

        internal ImanageResponse<IImanageDocumentInfo> GetDocumentProfile(string libId, string docId)
        {
            // format the full endpoint URI
            var url = string.Format(CultureInfo.InvariantCulture,
                Endpoint,
                libId,
                docId);

            var responseBody = string.Empty;
            var resultCode = Requester.GetRequest(url, ref responseBody);

            if (resultCode != 200)
            {
                return ImanageResponse.Failure<IImanageDocumentInfo>(
                    $"Could not find resource: {resultCode}");
            }

            // Only a 200 reaches this point; the body is read as the standard envelope with the
            // profile under Data.
            var resultJson = responseBody.FromJson<ImanageRestResponse<DocumentInfo>>();

            return ImanageResponse.Success((IImanageDocumentInfo)resultJson.Data);
        }

        public ImanageResponse GetDocument(ImanageFileDescriptor fileDescriptor, string outputPath)
        {
            // format the full endpoint URI
            var url = string.Format(CultureInfo.InvariantCulture,
                DownloadEndpoint,
                fileDescriptor.Library,
                fileDescriptor.ResourceId);

            // The download goes to a random temp file first, so a failed download never leaves a
            // partial file at outputPath.
            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Log.Info($"Downloading document {url} to path {tempFile}");
            var resultCode = Requester.GetStreamRequest(url, tempFile);

            if (resultCode != 200)
            {
                var resultPhrase = ImanagePrettyfier.FormatReturnCode(resultCode);
                DeleteTempFile(tempFile);

                return ImanageResponse.Failure($"download of document {fileDescriptor} failed ({resultPhrase})");
            }

            var downloadedFile = new FileInfo(tempFile);

            if (!downloadedFile.Exists)
            {
                return ImanageResponse.Failure($"download of document {fileDescriptor} failed");
            }

            try
            {
                // Any existing file at outputPath is overwritten. The temp file is removed
                // after the copy.
                downloadedFile.CopyTo(outputPath, true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                return ImanageResponse.Failure($"Unable to copy file to destination: {fileDescriptor} failed");
            }
            finally
            {
                DeleteTempFile(tempFile);
            }
            
            return ImanageResponse.Success();
        }

        public ImanageResponse<ImanageVersionInfo[]> GetVersions(ImanageFileDescriptor document)
        {
            // format the full endpoint URI
            var url = string.Format(CultureInfo.InvariantCulture,
                VersionEndpoint,
                document.Library,
                document.ResourceId);

            // include limit in the request
            url += $"?limit={GetRequestLimit}";

            var responseBody = string.Empty;
            var resultCode = Requester.GetRequest(url, ref responseBody);

            if (resultCode != 200)
            {
                return ImanageResponse.Failure<ImanageVersionInfo[]>(
                    $"Could not find resource: {resultCode}");
            }

            var resultJson = responseBody.FromJson<ImanageRestResponseData<ImanageVersionInfo>>();

            return ImanageResponse.Success(resultJson.Data);
        }

        public ImanageResponse<ImanageSimplifiedDocument> PostVersion(string libraryId, string docId,
            WPicker2Base.JsonPostProfile profile,
            string localFilePath)
        {
            // format the full endpoint URI
            var url = string.Format(CultureInfo.InvariantCulture,
                VersionEndpoint,
                libraryId,
                docId);

            var responseBody = string.Empty;
            var resultCode = Requester.PostStreamRequest(url, localFilePath, profile.ToJson(), ref responseBody);

            // All these success codes are accepted, while a new folder document accepts only 201.
            if (new[] { 200, 201, 202, 204 }.Contains(resultCode) == false)
            {
                return ImanageResponse.Failure<ImanageSimplifiedDocument>($"post failed: {resultCode}");
            }
            
            var rootUrl = Requester.Session.Url;
            
            var resultJson = responseBody
                .FromJson<ImanageRestResponse<WDocument>>()
                .Data;
            
            var documentUrl = $"{rootUrl.TrimEnd('/')}/work/link/d/{resultJson.ID}";
            
            return ImanageResponse.Success(
                new ImanageSimplifiedDocument(resultJson.ID, documentUrl, libraryId)
                );
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
