/*
 * Exposes two HTTP endpoints under v2/dms that forward DMS questions to a QueryService built from
 * the injected pipe name provider. The GET detect action checks a single path query value and
 * flattens the service result into a camelCase JSON object stamped with the current UTC time. The
 * POST validate action passes a URL array through and returns per-URL outcomes plus summary
 * counts. Both actions turn failures into a StandardErrorResponse with 400 for bad input and 500
 * otherwise. MultiExportOptions is a camelCase-serialized options model built from index-aligned
 * parallel arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Microsoft.AspNetCore.Mvc;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// Multi-export options for DMS integration (format selection, zip output, etc.)
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public class MultiExportOptions
{
    /// <summary>
    /// Category ID for document comparison.
    /// </summary>
    public string CategoryId { get; set; } = "";
    
    /// <summary>
    /// Export format option IDs.
    /// </summary>
    public string[] OptionIds { get; set; } = [];
    
    /// <summary>
    /// File extension for each option at corresponding index.
    /// </summary>
    public string[] OptionFileExtensions { get; set; } = [];
    
    /// <summary>
    /// Output file name for each option at corresponding index.
    /// </summary>
    public string[] OptionFileNames { get; set; } = [];
    
    /// <summary>
    /// Configuration item IDs and values.
    /// </summary>
    public string[] ConfigItemIds { get; set; } = [];
    /// <summary>
    /// Values pair with ConfigItemIds by index, as the comment above describes, but the model
    /// itself does not check that the two arrays have equal length.
    /// </summary>
    public string[] ConfigItemValues { get; set; } = [];

    /// <summary>
    /// Whether to zip all output files into a single archive.
    /// </summary>
    public bool ZipOutput { get; set; } = false;

}

/// <summary>
/// Controller for DMS detection and validation operations.
/// </summary>
[Route("v2/dms")]
[ApiController]
public class DmsController : ControllerBase
{
    /// <summary>
    /// ASP.NET Core creates controllers per request by default, so each request gets its own
    /// QueryService instance.
    /// </summary>
    private readonly QueryService _queryService;

    public DmsController(IPipeNameProvider pipeNameProvider)
    {
        // The pipe name provider comes from dependency injection; the service is constructed here
        // rather than injected.
        _queryService = new QueryService(pipeNameProvider);
    }

    /// <summary>
    /// Detect DMS type for a given path.
    /// </summary>
    /// <param name="path">Path to check</param>
    /// <returns>DMS detection result</returns>
    [HttpGet("detect")]
    public async Task<IActionResult> DetectDms([FromQuery] string path)
    {
        try
        {
            // Null and empty values are rejected here, but a whitespace-only path passes on to the
            // service.
            if (string.IsNullOrEmpty(path))
            {
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = "Missing required parameter: path",
                            Details = new Dictionary<string, object>
                            {
                                ["parameter"] = "path"
                            }
                        }
                    }
                };
                // The parameter detail names the offending input, so clients can tell which field
                // failed without parsing the message.
                return StatusCode(400, errorResponse);
            }

            // Exceptions from the service are not handled here; they fall through to the typed
            // catch blocks below, which pick the status code.
            var queryResult = await _queryService.CheckDmsAsync(path);
            
            // Property names are written in camelCase literally, so the output keys do not depend
            // on the serializer's naming policy. The timestamp uses invariant culture and whole
            // seconds. T and Z are not format specifiers, so they are copied literally, and Z is
            // accurate because the value is UtcNow.
            var response = new
            {
                isDms = queryResult.IsDms,
                dmsType = queryResult.DmsType,
                path = queryResult.Path,
                normalizedPath = queryResult.NormalizedPath,
                displayName = queryResult.DisplayName,
                documentId = queryResult.DocumentId,
                version = queryResult.Version,
                timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)
            };

            return Ok(response);
        }
        catch (ArgumentException)
        {
            // An ArgumentException raised during detection is reported as a client error (400),
            // not a server fault.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "VALIDATION",
                        Message = "Invalid parameter: path",
                        Details = new Dictionary<string, object>
                        {
                            ["parameter"] = "path"
                        }
                    }
                }
            };
            return StatusCode(400, errorResponse);
        }
        catch (InvalidOperationException)
        {
            // InvalidOperationException gets its own detection-specific message but still returns
            // 500.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = "DMS detection failed"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
        catch (Exception)
        {
            // The catch-all must stay last so the more specific handlers above can match first; it
            // returns no exception text.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = "Internal server error"
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }

    /// <summary>
    /// Validate DMS URL access permissions.
    /// </summary>
    /// <param name="request">Request containing DMS URLs to validate</param>
    /// <returns>DMS validation results</returns>
    [HttpPost("validate")]
    public async Task<IActionResult> ValidateDmsUrls([FromBody] DmsValidationRequest request)
    {
        try
        {
            // Covers a missing body, an explicitly null Urls and an empty array; all three give
            // the same INVALID_REQUEST detail.
            if (request == null || request.Urls == null || request.Urls.Length == 0)
            {
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = "Request body must contain URLs array",
                            Details = new Dictionary<string, object>
                            {
                                ["validation_error"] = "INVALID_REQUEST"
                            }
                        }
                    }
                };
                return StatusCode(400, errorResponse);
            }

            // Validate DMS access
            var validationResults = await _queryService.ValidateDmsAccessAsync(request.Urls);

            // Build response
            var response = new
            {
                results = validationResults.Select(r => new
                {
                    url = r.Url,
                    accessible = r.Accessible,
                    reason = r.Reason.ToApiString(),
                    details = r.Details,
                    currentTenant = r.CurrentTenant,
                    fileTenant = r.FileTenant
                }).ToArray(),
                summary = new
                {
                    totalValidated = validationResults.Length,
                    accessible = validationResults.Count(r => r.Accessible),
                    inaccessible = validationResults.Count(r => !r.Accessible),
                    byReason = validationResults
                        .Where(r => !r.Accessible)
                        .GroupBy(r => r.Reason)
                        .ToDictionary(g => g.Key.ToApiString(), g => g.Count())
                }
            };

            // accessible and inaccessible always add up to totalValidated. byReason counts only
            // the inaccessible results, keyed by the API string of each reason. For example, three
            // URLs with one accessible and two denied for the same reason give accessible 1,
            // inaccessible 2, and a byReason map with that reason at 2.
            return Ok(response);
        }
        catch (Exception after)
        {
            // Unlike DetectDms, this handler includes the exception message under technical_error.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = "DMS validation failed",
                        Details = new Dictionary<string, object>
                        {
                            ["technical_error"] = after.Message
                        }
                    }
                }
            };
            return StatusCode(500, errorResponse);
        }
    }
}

/// <summary>
/// Request model for DMS validation.
/// </summary>
public class DmsValidationRequest
{
    /// <summary>
    /// When the property is absent from the JSON, the empty default applies, and the length check
    /// in ValidateDmsUrls then rejects the request with 400.
    /// </summary>
    public string[] Urls { get; set; } = [];
}
