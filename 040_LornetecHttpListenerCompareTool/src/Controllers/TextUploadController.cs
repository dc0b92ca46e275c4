using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers;

/// <summary>
/// REST API controller for v1 text upload endpoint (delegates to v2 file upload logic)
/// Note: This controller is kept for backward compatibility.
/// </summary>
[ApiController]
[Route("text")]
public class TextUploadController : ControllerBase
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(TextUploadController));
    private readonly QueryService _queryService;

    /// <summary>
    /// Constructor
    /// </summary>
    public TextUploadController(IFileTokenService tokenService, IPipeNameProvider pipeNameProvider)
    {
        // Each controller instance builds its own QueryService from the injected pipe name
        // provider and token service, so no QueryService is shared between requests.
        _queryService = new QueryService(pipeNameProvider, tokenService);
    }

    /// <summary>
    /// Upload text content to be compared as a document
    /// Delegates to v2 QueryService.UploadTextAsync for consistent handling
    /// </summary>
    /// <param name="request">Text upload request with content and optional filename</param>
    /// <returns>Text upload response with token or error</returns>
    [HttpPost("upload")]
    public async Task<IActionResult> UploadText([FromBody] TextUploadRequest request)
    {
        // This endpoint is deprecated - delegates to v2 logic
        Logger.Info("V1 Text upload request received - delegating to v2 logic");

        // Any exception from validation or the v2 upload becomes a 500 whose body carries the raw
        // exception message.
        try
        {
            // Validate request
            if (request == null)
            {
                Logger.Warn("Text upload request body is null");
                return BadRequest("Request body is required");
            }

            // Null and empty content are both rejected with 400, but whitespace-only text passes
            // and is uploaded.
            if (string.IsNullOrEmpty(request.Content))
            {
                Logger.Warn("Text content is empty");
                return BadRequest("Text content is required");
            }

            // Default filename if not provided
            var fileName = !string.IsNullOrEmpty(request.FileName) ? request.FileName : "text_upload.txt";

            // Only the name and character count are logged, never the pasted text itself.
            Logger.Debug($"Processing text upload: {fileName}, length: {request.Content.Length} chars");

            // Delegate to v2 implementation
            var result = await _queryService.UploadTextAsync(request.Content, fileName);

            // Return in v1 format for backward compatibility
            var response = new
            {
                token = result.Token,
                fileName = result.FileName,
                size = result.FileSize,
                contentLength = request.Content.Length,
                expiresAt = DateTime.UtcNow.AddHours(24).ToString("o")
            };

            // The v1 shape is kept for old callers: size comes from the v2 result, contentLength
            // counts UTF-16 chars of the request, and expiresAt is computed here as now plus 24
            // hours in round-trip format, e.g. 2:00 UTC today gives 2:00 UTC tomorrow.
            return Ok(response);
        }
        catch (Exception ex)
        {
            Logger.Error("Error during text upload", ex);
            return StatusCode(StatusCodes.Status500InternalServerError, new
            {
                success = false,
                error = ex.Message
            });
        }
    }
}
