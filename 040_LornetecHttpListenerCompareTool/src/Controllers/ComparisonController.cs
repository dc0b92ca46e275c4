/*
 * Accepts v1 comparison requests on two POST routes. It copies each v1 request's fields into a v2
 * CompareRequest, hands that to a QueryService, and reshapes the v2 result into a v1-style JSON
 * object. Both actions run the same steps in order: reject a null body, map the fields, await
 * ProcessComparison, and turn an ArgumentException into 400 and any other exception into 500. The
 * one-click route differs by setting OneClick and by always passing Run as true. BuildSourceString
 * merges the two v1 ways of naming the caller into one v2 Source string.
 */
using System;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Microsoft.AspNetCore.Mvc;
using log4net;
using Lornetec.CompareTool.Ipc.NamedPipe;
using CompareRequest = Lornetec.HttpListener.CompareTool.Models.CompareRequest;

namespace Lornetec.HttpListener.CompareTool.Controllers
{
    /// <summary>
    /// Controller for document comparison operations.
    /// Handles v1 requests using the v2 processing logic.
    /// </summary>
    [Route("comparison")]
    [ApiController]
    public class ComparisonController : ControllerBase
    {
        /// <summary>
        /// Static, so every controller instance shares it; it is named after this controller type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonController));
        /// <summary>
        /// Both actions go through this one service, so its behaviour decides the status and
        /// message that reach the v1 caller.
        /// </summary>
        private readonly QueryService v2Service;

        public ComparisonController(IFileTokenService tokenService, IPipeNameProvider pipeNameProvider)
        {
            // The service is built here rather than injected, from the same pipe name provider and
            // token service that were resolved for this controller.
            this.v2Service = new QueryService(pipeNameProvider, tokenService);
        }

        /// <summary>
        /// Submits a v1 comparison request using the v2 processing logic.
        /// </summary>
        [HttpPost("compare")]
        public async Task<IActionResult> Compare([FromBody] CompareRequest request)
        {
            // Run becomes true when the v1 caller leaves it null, so an omitted flag still starts
            // the comparison, while an explicit false is passed on unchanged.
            Log.Info("V1 Compare request received - delegating to v2 logic");
            try
            {
                // A null body gets a 400 before any field is read, which keeps the mapping below
                // from dereferencing null.
                if (request == null)
                {
                    return BadRequest("Request body is required");
                }

                // Build v2 CompareRequest from v1 request
                var v2Request = new Services.V2.CompareRequest
                {
                    OlderToken = request.OldFileToken,
                    NewerToken = request.NewFileToken,
                    OlderPath = request.OldDocumentUrl,
                    NewerPath = request.NewDocumentUrl,
                    Tokens = request.FileTokens,
                    Paths = request.DocumentUrls,
                    Profile = request.Profile,
                    UseOcr = request.UseOcr,
                    Run = request.Run ?? true,
                    HideChanges = request.HideChanges,
                    PreviewText = request.PreviewText,
                    Source = BuildSourceString(request.Source, request.SourceInfo)
                };

                // Use v2 processing logic
                var result = await this.v2Service.ProcessComparison(v2Request);
                
                // Return v1-formatted response for backward compatibility
                var response = new
                {
                    success = result.Status == "completed",
                    status = result.Status,
                    message = result.Message ?? "Comparison processed",
                    comparisonId = result.ComparisonId
                };

                // success is true only when the v2 status is exactly "completed" (case-sensitive),
                // so any other status still returns HTTP 200 but with success false; a null
                // message falls back to a fixed text.
                return Ok(response);
            }
            catch (ArgumentException ex)
            {
                // This block must stay above the general Exception handler, because C# rejects a
                // catch that the broader one before it would make unreachable.
                Log.Warn("Invalid compare request: " + ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Error during compare request", ex);
                // Any other failure becomes a 500 whose body carries the exception message under
                // the error key.
                return StatusCode(500, new { error = ex.Message });
            }
        }

        /// <summary>
        /// Submits a v1 comparison request with One Click enabled, using the v2 processing logic.
        /// </summary>
        [HttpPost("oneclick")]
        public async Task<IActionResult> OneClickCompare([FromBody] CompareRequest request)
        {
            // Unlike Compare, this action ignores the v1 Run value and always sends Run as true
            // with OneClick set.
            Log.Info("V1 OneClick compare request received - delegating to v2 logic");
            try
            {
                if (request == null)
                {
                    return BadRequest("Request body is required");
                }

                // Build v2 CompareRequest from v1 request
                var v2Request = new Services.V2.CompareRequest
                {
                    OneClick = true,
                    OlderToken = request.OldFileToken,
                    NewerToken = request.NewFileToken,
                    OlderPath = request.OldDocumentUrl,
                    NewerPath = request.NewDocumentUrl,
                    Tokens = request.FileTokens,
                    Paths = request.DocumentUrls,
                    Profile = request.Profile,
                    UseOcr = request.UseOcr,
                    Run = true,
                    HideChanges = request.HideChanges,
                    PreviewText = request.PreviewText,
                    Source = BuildSourceString(request.Source, request.SourceInfo)
                };

                // Use v2 processing logic
                var result = await this.v2Service.ProcessComparison(v2Request);
                
                // Return v1-formatted response for backward compatibility
                var response = new
                {
                    success = result.Status == "completed",
                    status = result.Status,
                    message = result.Message ?? "One-click comparison processed",
                    comparisonId = result.ComparisonId
                };

                // Same shape as Compare's response; only the fallback message differs.
                return Ok(response);
            }
            catch (ArgumentException ex)
            {
                Log.Warn("Invalid one-click compare request: " + ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Error during one-click compare request", ex);
                return StatusCode(500, new { error = ex.Message });
            }
        }

        /// <summary>
        /// sourceInfo takes precedence over source. Name "Addin" with Version "2.1" gives
        /// "Addin:2.1", and a null Name with Version "2.1" gives ":2.1". A null sourceInfo returns
        /// source as given, which may itself be null.
        /// </summary>
        private static string BuildSourceString(string? source, SourceInfo? sourceInfo)
        {
            if (sourceInfo != null)
            {
                return $"{sourceInfo.Name}:{sourceInfo.Version}";
            }
            return source;
        }

        /// <summary>
        /// Percent-encodes with Uri.EscapeDataString, then turns encoded spaces back into literal
        /// spaces, so "a b&amp;c.txt" becomes "a%20b%26c.txt" and then "a b%26c.txt". Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string EncodeFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) 
                return fileName;
            
            var encoded = Uri.EscapeDataString(fileName);
            return encoded.Replace("%20", " ");
        }

    }
}
