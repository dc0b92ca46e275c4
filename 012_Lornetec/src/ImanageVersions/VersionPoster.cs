/*
 * Uploads a file as a new version of an existing document through the host's REST requester. The
 * file and its JSON profile go in one streamed POST to that document's address. A 201 reply is
 * read into a version record with a web link and the server's computed version number; any other
 * code becomes a failure message.
 */
namespace ImanageVersions;

using System.Globalization;
using System.Net;

using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;

using iManage.Work.Tools;
using iManage.Work.Tools.Host;
using iManage.iwObjects;

using static ImanageReturnCodes.ReturnCodes;

internal class VersionPoster : WRequesterBase2
{
    public VersionPoster(IWHostSession2 session)
        : base(session) { }

    public ImanageResponse<ImanageSimplifiedDocumentVersion> PostVersion(
        string libraryId,
        string documentId,
        WPicker2Base.JsonPostProfile jsonProfile,
        string path)
    {
        // The document ID goes into the path with invariant culture, so the local culture cannot
        // change how it is formatted.
        var request = string.Format(
            CultureInfo.InvariantCulture,
            "libraries/{0}/documents/{1}",
            libraryId,
            documentId);

        var responseContent = string.Empty;

        // The response body comes back through the ref argument, and the HTTP status comes back as
        // an int.
        var statusCode = this.Requester.PostStreamRequest(
            request,
            path,
            jsonProfile.ToJson(),
            ref responseContent);

        // Any status other than 201 Created, including other 2xx codes, is reported as a failure.
        if (statusCode == (int)HttpStatusCode.Created)
        {
            var responseObject =
                responseContent.FromJson<ImanageRestResponse<WDocument>>();
            // The link is the session URL without its trailing slash plus "/work/link/d/" and the
            // new ID, and the version number is the one the server computed.
            var simplifiedDocument = new ImanageSimplifiedDocumentVersion(
                responseObject.Data.ID,
                $"{this.Requester.Session.Url.TrimEnd('/')}/" +
                $"work/link/d/{responseObject.Data.ID}",
                responseObject.Data.ComputedVersionNumber);

            return ImanageResponse.Success(simplifiedDocument);
        }

        // The failure text names the HTTP or login status behind the code.
        var error = GetReturnCodeMessage(statusCode);
        return ImanageResponse.Failure<ImanageSimplifiedDocumentVersion>(
            $"could not post document ({error})");
    }
}
