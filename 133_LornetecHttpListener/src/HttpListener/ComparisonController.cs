/*
 * Exposes two POST endpoints under the "comparison" route prefix that accept the legacy request
 * shape. Each one copies that request field by field into the V2 CompareRequest and awaits the
 * QueryService held by the controller. Both reply with a JSON object whose success flag depends
 * only on the returned status. An ArgumentException becomes a 400 carrying its message, and any
 * other exception becomes a 500 carrying the exception message. The endpoints differ only in the
 * OneClick flag, how Run is set, and the fallback message text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;
using log4net;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.HttpListener.HttpListener;

[RoutePrefix("comparison")]
public class ComparisonController : ApiController
{
    /// <summary>
    /// Logger is named after the declaring type, resolved through reflection at type
    /// initialization.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private readonly QueryService _queryService;

    public ComparisonController(IFileTokenService tokenService, IPipeNameProvider pipeNameProvider)
    {
        // Each controller instance builds its own QueryService from the injected token service and
        // pipe name provider.
        _queryService = new QueryService(pipeNameProvider, tokenService);
    }

    [HttpPost]
    [Route("compare")]
    public async Task<IHttpActionResult> Compare([FromBody] CompareRequest request)
    {
        Log.Info("V1 Compare request received - delegating to v2 logic");

        try
        {
            // A missing body binds as null and is rejected here before any mapping happens.
            if (request == null)
            {
                return BadRequest("Request body is required");
            }

            // Convert V1 request to V2 request format
            var v2Request = new Services.V2.CompareRequest
            {
                OlderToken = request.OldFileToken, // Legacy token becomes "older" side token
                NewerToken = request.NewFileToken, // Legacy token becomes "newer" side token
                OlderPath = request.OldDocumentUrl, // Map to new path semantics
                NewerPath = request.NewDocumentUrl,
                Tokens = request.FileTokens,
                Profile = request.Profile,
                UseOcr = request.UseOcr,
                Run = request.Run ?? true, // Default to running
                HideChanges = request.HideChanges,
                PreviewText = request.PreviewText,
                Source = MapSourceInfo(request.Source, request.SourceInfo)
            };

            // Use the v2 processing
            var result = await _queryService.ProcessComparison(v2Request);

            // The HTTP status is 200 for any returned status, while success is true only on an
            // exact, case-sensitive match with "completed". For example, a status of "queued"
            // gives success false.
            return Ok(new
            {
                success = result.Status == "completed",
                status = result.Status,
                message = result.Message ?? "Comparison processed",
                comparisonId = result.ComparisonId
            });
        }
        catch (ArgumentException argEx)
        {
            // ArgumentException and its subclasses are treated as client input errors, so the
            // message goes back in a 400 reply.
            Log.Warn($"Invalid compare request: {argEx.Message}");
            return BadRequest(argEx.Message);
        }
        catch (Exception ex)
        {
            Log.Error("Error during compare request", ex);
            // Every other failure is reported as a 500 with the exception message under
            // errorMessage.
            return Content(HttpStatusCode.InternalServerError, new
            {
        errorMessage = ex.Message
            });
        }
    }

    /// <summary>
    /// The mapping matches Compare, except that OneClick is set and Run is forced to true even when
    /// the request sends false.
    /// </summary>
    [HttpPost]
    [Route("oneclick")]
    public async Task<IHttpActionResult> OneClickCompare([FromBody] CompareRequest request)
    {
        Log.Info("V1 OneClick compare request received - delegating to v2 logic");

        try
        {
            if (request == null)
            {
                return BadRequest("Request body is required");
            }

            // Convert V1 request to V2 request format with one-click flag
            var v2Request = new Services.V2.CompareRequest
            {
                OneClick = true, // Key difference: one-click flag is set

                OlderToken = request.OldFileToken, // Legacy token becomes "older" side token
                NewerToken = request.NewFileToken, // Legacy token becomes "newer" side token
                OlderPath = request.OldDocumentUrl, // Map to new path semantics
                NewerPath = request.NewDocumentUrl,
                Tokens = request.FileTokens,
                Profile = request.Profile,
                UseOcr = request.UseOcr,
                Run = true, // OneClick always runs the comparison
                HideChanges = request.HideChanges,
                PreviewText = request.PreviewText,
                Source = MapSourceInfo(request.Source, request.SourceInfo)
            };

            // Use the v2 processing (same as regular compare)
            var result = await _queryService.ProcessComparison(v2Request);

            // The shape matches Compare's reply, and only the fallback message differs.
            return Ok(new
            {
                success = result.Status == "completed",
                status = result.Status,
                message = result.Message ?? "One-click comparison processed",
                comparisonId = result.ComparisonId
            });
        }
        catch (ArgumentException argEx)
        {
            Log.Warn($"Invalid one-click compare request: {argEx.Message}");
            return BadRequest(argEx.Message);
        }
        catch (Exception ex)
        {
            Log.Error("Error during one-click compare request", ex);
            return Content(HttpStatusCode.InternalServerError, new
            {
        errorMessage = ex.Message
            });
        }
    }

    /// <summary>
    /// A structured source takes precedence over the plain string. Name "Word" with Version "16"
    /// yields "Word:16". A null part interpolates as empty, so a null Name with Version "2" yields
    /// ":2". Without a structured source, the string is returned as is, including null.
    /// </summary>
    private static string? MapSourceInfo(string? sourceString, SourceInfo? sourceInfo)
    {
        if (sourceInfo != null)
        {
            return $"{sourceInfo.Name}:{sourceInfo.Version}";
        }

        return sourceString;
    }


    /// <summary>
    /// Only writes a debug log line when either single token is non-empty or FileTokens has
    /// entries. It never throws or rejects anything.
    /// </summary>
    private static void ValidateArrays(CompareRequest request)
    {
        if ((!string.IsNullOrEmpty(request.OldFileToken) || !string.IsNullOrEmpty(request.NewFileToken)) ||
            (request.FileTokens?.Length > 0)) 
        {
            Log.Debug("Request contains file tokens - validation will be performed by QueryService");
        }
    }

    /// <summary>
    /// Null or empty input is returned unchanged. Otherwise the name is percent-encoded and then
    /// spaces are restored. For example, "a b&amp;c.pdf" becomes "a%20b%26c.pdf" and then "a
    /// b%26c.pdf". A literal "%20" in the input is escaped to "%2520" first, so the replace step
    /// leaves it alone.
    /// </summary>
    public static string? EncodeFileName(string? fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return fileName;
        }

        // Escape special characters, keeping spaces unescaped
        return Uri.EscapeDataString(fileName).Replace("%20", " ");
    }

}
