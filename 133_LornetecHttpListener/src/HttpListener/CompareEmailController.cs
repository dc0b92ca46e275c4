/*
 * Accepts two versions of an email over HTTP POST, packs them into a custom-scheme URI and sends
 * that URI over a named pipe to another process. The text of the file whose path comes back is
 * returned as the response body. Each request opens and disposes its own pipe client, and any
 * exception is logged and returned as a 500.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.HttpListener.HttpListener;

[RoutePrefix("email")]
public class CompareEmailController : ApiController
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IPipeNameProvider _pipeNameProvider;

    public CompareEmailController(IPipeNameProvider pipeNameProvider)
    {
        this._pipeNameProvider = pipeNameProvider;
    }

    [HttpPost]
    [Route("compare")]
    public async Task<IHttpActionResult> CompareEmails([FromBody] EmailComparisonData? model)
    {
        try
        {
            // A missing body leaves model null; a null OriginalEmail or EditedEmail instead throws
            // below and ends as a 500.
            if (model == null)
            {
                return this.BadRequest("Request body is null or invalid.");
            }

            byte[] originalBytes = Encoding.UTF8.GetBytes(model.OriginalEmail.Data);
            byte[] modifiedBytes = Encoding.UTF8.GetBytes(model.EditedEmail.Data);
            // Base64 output can hold '+', '/' and '=', so it is URL-encoded before going into the
            // query.
            string encodedOriginal = HttpUtility.UrlEncode(Convert.ToBase64String(originalBytes));
            string encodedModified = HttpUtility.UrlEncode(Convert.ToBase64String(modifiedBytes));
            Uri comparisonUrl = new UriBuilder
            {
                Scheme = "lornetec",
                Host = "compareemail",
                Query = new Dictionary<string, string> {
                    { "oldBase64Content", encodedOriginal },
                    { "oldSourceType", model.OriginalEmail.SourceProperty },
                    { "newBase64Content", encodedModified },
                    { "newSourceType", model.EditedEmail.SourceProperty }
                }.ToHttpQueryString()
            }.Uri;
            string resultStr;
            // The pipe name from the provider gets a "Global\\" prefix.
            using (NamedPipeClientRequestResponse ipcClient = new NamedPipeClientRequestResponse("Global\\" + this._pipeNameProvider.GetPipeName()))
            {
                // The reply is read as a file path, and that file's whole contents become the
                // response.
                string result = await ipcClient.SendMessageAsync(comparisonUrl.AbsoluteUri, 500);
                resultStr = File.ReadAllText(result);
            }

            return this.Ok(resultStr);
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return this.InternalServerError(ex);
        }
    }

    /// <summary>
    /// Answers OPTIONS requests on the same route with an empty 200.
    /// </summary>
    [HttpOptions]
    [Route("compare")]
    public IHttpActionResult OptionsForCompare()
    {
        return this.Ok();
    }
}

/// <summary>
/// Shape of the JSON body bound by CompareEmails.
/// </summary>
public record EmailComparisonData(EmailContent OriginalEmail, EmailContent EditedEmail);

public record EmailContent(string Data, string SourceProperty, int StartPosition, int EndPosition);
