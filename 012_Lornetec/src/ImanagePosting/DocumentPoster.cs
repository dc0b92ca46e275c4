/*
 * Uploads a file as a new document into a folder over the host's REST requester. The file and its
 * JSON profile go out in one streamed POST, and the result is either a short document record with
 * a web link, or a failure message built from the status code.
 */
namespace ImanagePosting;

using System.Globalization;
using System.Net;

using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;

using iManage.Work.Tools;
using iManage.Work.Tools.Host;
using iManage.iwObjects;

using static ImanageReturnCodes.ReturnCodes;

internal class DocumentPoster : WRequesterBase2
{
    public DocumentPoster(IWHostSession2 session)
        : base(session) { }

    public ImanageResponse<ImanageSimplifiedDocument> PostDocument(
        string libraryId,
        string folderId,
        WPicker2Base.JsonPostProfile jsonProfile,
        string path)
    {
        // Invariant culture keeps the ids in the path from being formatted by the local culture.
        var request = string.Format(
            CultureInfo.InvariantCulture,
            "libraries/{0}/folders/{1}/documents",
            libraryId,
            folderId);

        var responseContent = string.Empty;

        // The requester fills responseContent through the ref argument, and the status code is
        // returned as an int.
        var statusCode = this.Requester.PostStreamRequest(
            request,
            path,
            jsonProfile.ToJson(),
            ref responseContent);

        // Only 201 Created counts as success; any other code, including other 2xx codes, falls
        // through to the failure branch.
        if (statusCode == (int)HttpStatusCode.Created)
        {
            var responseObject = responseContent.FromJson<ImanageRestResponse<WDocument>>();
            // The trailing slash is trimmed so that joining with "/work/link/d/" never gives a
            // double slash.
            var simplifiedDocument =
                new ImanageSimplifiedDocument(responseObject!.Data!.ID, string.Format(
                    "{0}/work/link/d/{1}",
                    this.Requester.Session.Url.TrimEnd('/'),
                    responseObject.Data.ID), libraryId);

            return ImanageResponse.Success(simplifiedDocument);
        }

        var error = GetReturnCodeMessage(statusCode);
        return ImanageResponse.Failure<ImanageSimplifiedDocument>(
            $"could not post document ({error})");
    }
}
