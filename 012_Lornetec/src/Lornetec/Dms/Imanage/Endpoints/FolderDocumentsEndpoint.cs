using System.Globalization;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;
using iManage.iwObjects;
using iManage.Work.Tools.Host;

namespace Lornetec.Dms.Imanage.Endpoints
{
    // ReSharper disable once IdentifierTypo
    internal class FolderDocumentsEndpoint : WRequesterBase2
    {
        /// <summary>
        /// Parameter 0 is the library ID, parameter 1 is the folder ID.
        /// </summary>
        private const string Endpoint = "libraries/{0}/folders/{1}/documents";

        public FolderDocumentsEndpoint(IWHostSession2 session) : base(session)
        {
        }

        public ImanageResponse<ImanageSimplifiedDocument> PostDocument(
            string libraryId,
            string folderId,
            WPicker2Base.JsonPostProfile profile,
            string localFilePath)
        {
            // format the full endpoint URI
            var url = string.Format(CultureInfo.InvariantCulture, Endpoint, libraryId, folderId);

            var responseBody = string.Empty;
            var resultCode = Requester.PostStreamRequest(url, localFilePath, profile.ToJson(), ref responseBody);

            // Only 201 Created counts as success here.
            if (resultCode != 201)
            {
                var resultPhrase = ImanagePrettyfier.FormatReturnCode(resultCode);
                return ImanageResponse.Failure<ImanageSimplifiedDocument>($"could not post document ({resultPhrase})");
            }
            

            var resultJson = responseBody
                .FromJson<ImanageRestResponse<WDocument>>()
                .Data;
            
            var rootUrl = Requester.Session.Url;
            
            var documentUrl = $"{rootUrl.TrimEnd('/')}/work/link/d/{resultJson.ID}";
            
            return ImanageResponse.Success(
                new ImanageSimplifiedDocument(resultJson.ID, documentUrl, libraryId)
            );
        }
    }
}
