/*
 * Exposes HTTP endpoints under metadata/v1. One endpoint answers locally whether a file name's
 * extension is in SupportedFormats.All. The scan, simplified-scan and clean endpoints check that a
 * body is present, serialize it with Newtonsoft.Json, and hand it to the inherited ForwardRequest
 * with a command tag. The records at the end define camelCase JSON shapes for simplified scan
 * requests and responses.
 */
using Lornetec.Licensing;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Sweeper;

[ApiController]
[Route("metadata/v1")]
public class MetadataController : SweeperControllerBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MetadataController));

    public MetadataController(SweeperQueryService queryService) : base(queryService)
    {
    }

    [HttpGet("file-type/supported")]
    public IActionResult IsSupportedFileType([FromQuery] string? fileName = null)
    {
        // Null, empty and whitespace-only names are rejected here, before FileName.Parse sees
        // them.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return BadRequest("Please provide a fileName");
        }

        var ext = FileName.Parse(fileName).Extension;
        // The answer echoes the parsed extension, so callers can see which part of the name was
        // tested.
        var isSupported = SupportedFormats.All.Contains(ext);

        return Ok(new { IsSupported = isSupported, Extension = ext });
    }

    [HttpPost("simplified/scan")]
    public async Task<IActionResult> SimpleScan([FromBody] string? requestRaw)
    {
        Log.Info("Received metadata scan request (simplified)");

        if (requestRaw == null)
        {
            return BadRequest("Request body is required");
        }

        // Serializing a string yields a JSON string literal, so the raw body is quoted and escaped
        // before forwarding rather than passed through unchanged.
        return await ForwardRequest("SIMPLE_SCAN", JsonConvert.SerializeObject(requestRaw));
    }

    [HttpPost("scan")]
    public async Task<IActionResult> Scan([FromBody] ServiceScanRequest request)
    {
        Log.Info("Received metadata scan request");

        if (request == null)
        {
            return BadRequest("Request body is required");
        }

        return await ForwardRequest("SCAN", JsonConvert.SerializeObject(request));
    }

    [HttpPost("clean")]
    public async Task<IActionResult> Clean([FromBody] ServiceCleanRequest request, CancellationToken cancellationToken)
    {
        Log.Info("Received metadata clean request");
        // The tracker is created before the body check and disposed when the method exits, so a
        // rejected request is tracked as well.
        using var operation = SimpleHealthController.TrackOperation();

        if (request == null)
        {
            return BadRequest("Request body is required");
        }

        // Only the clean endpoint passes the request's cancellation token on to the forwarded
        // call.
        return await ForwardRequest("CLEAN", JsonConvert.SerializeObject(request), cancellationToken: cancellationToken);
    }
}

/// <summary>
/// CamelCase naming maps Path and Content to path and content in JSON, and required means an object
/// initializer must set both.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record SimpleScanRequest
{
    public required string Path { get; set; }
    public required string Content { get; set; }
}

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record SimpleScanResponse(SimpleScanStatus Status);
