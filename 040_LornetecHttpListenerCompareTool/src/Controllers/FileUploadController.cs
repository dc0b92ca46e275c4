using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers;

/// <summary>
/// Handles file uploads via multipart/form-data.
/// Implements the Lornetec file upload protocol for v1 API.
/// </summary>
[ApiController]
[Route("files")]
public class FileUploadController : ControllerBase
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  private readonly QueryService _queryService;

  public FileUploadController(
    IFileTokenService tokenService,
    Lornetec.CompareTool.Ipc.NamedPipe.IPipeNameProvider pipeNameProvider)
  {
    _queryService = new QueryService(pipeNameProvider, tokenService);
  }

  /// <summary>
  /// Uploads a file and returns a file token.
  /// V1 API endpoint - delegates to v2 implementation.
  /// </summary>
  [HttpPost("upload")]
  public async Task<IActionResult> UploadFile()
  {
    // v1 file upload - delegate to v2 implementation
    Log.Info("V1 File upload request received - delegating to v2 logic");

    try
    {
      // Parse multipart content
      if (!Request.HasFormContentType)
      {
        Log.Warn("Upload request does not contain multipart content");
        return BadRequest("Multipart content required");
      }

      var form = await Request.ReadFormAsync();

      // Get first file content
      var content = form.Files.FirstOrDefault();

      if (content == null)
      {
        Log.Warn("No file found in upload request");
        return BadRequest("No file provided");
      }

      // Read file bytes
      using var stream = new System.IO.MemoryStream();
      await content.CopyToAsync(stream);
      byte[] fileBytes = stream.ToArray();
      var fileName = content.FileName?.Trim('"') ?? "upload";
      var contentType = content.ContentType ?? "application/octet-stream";

      Log.Debug($"Processing file upload: {fileName}, size: {fileBytes.Length} bytes");

      // Delegate to v2 implementation
      var result = await _queryService.UploadFileAsync(fileBytes, fileName, contentType);

      // Return v1 response format
      var response = new
      {
        success = true,
        token = result.Token,
        fileName = result.FileName,
        fileSize = result.FileSize,
        message = "File uploaded successfully"
      };

      return Ok(response);
    }
    catch (Exception ex)
    {
      Log.Error("Error during file upload", ex);
      return StatusCode((int)HttpStatusCode.InternalServerError, new
      {
        success = false,
        message = ex.Message
      });
    }
  }
}
