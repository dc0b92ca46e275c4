using Lornetec.HttpListener.CompareTool.Services;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// REST endpoints over the uploaded temp files held by <see cref="IFileTokenService"/>: the content
/// stored under a token, and an on-demand sweep of expired tokens.
/// </summary>
[ApiController]
[Route("v2/temp-files")]
public class TempFilesController : ControllerBase
{
    private readonly IFileTokenService _tokenService;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TempFilesController(IFileTokenService tokenService)
    {
        _tokenService = tokenService;
    }

    /// <summary>
    /// Serves the file stored under a token under its original name, or 404 when the token is
    /// unknown or expired.
    /// </summary>
    [HttpGet("{token}")]
    public async Task<IActionResult> Get(string token)
    {
        var stored = await _tokenService.RetrieveFileBytesAsync(token);
        if (stored == null)
        {
            return NotFound();
        }
        return File(stored.Value.content, "application/octet-stream", stored.Value.originalFileName);
    }

    /// <summary>
    /// Removes expired tokens and their files now rather than at the next scheduled sweep.
    /// </summary>
    [HttpPost("cleanup")]
    public async Task<IActionResult> Cleanup()
    {
        await _tokenService.CleanupExpired();
        return Ok(new { status = "cleaned" });
    }
}
