using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;
using log4net;

namespace Lornetec.HttpListener.HttpListener;

/// <summary>
/// Handles file uploads via multipart/form-data.
/// Implements the Lornetec file upload protocol for v1 API.
/// </summary>
[EnableCors("*", "*", "*")]
[RoutePrefix("files")]
public class FileUploadController : ApiController
{
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  private readonly QueryService _queryService;

  public FileUploadController(
    IFileTokenService tokenService,
    CompareTool.Ipc.NamedPipe.IPipeNameProvider pipeNameProvider)
  {
    _queryService = new QueryService(pipeNameProvider, tokenService);
  }

  /// <summary>
  /// Uploads a file and returns a file token.
  /// V1 API endpoint - delegates to v2 implementation.
  /// </summary>
  [HttpPost]
  [Route("upload")]
  public async Task<IHttpActionResult> UploadFile()
  {
    // v1 file upload - delegate to v2 implementation
    Log.Info("V1 File upload request received - delegating to v2 logic");

    try
    {
      // Parse multipart content
      if (!Request.Content.IsMimeMultipartContent())
      {
        Log.Warn("Upload request does not contain multipart content");
        return BadRequest("Multipart content required");
      }

      var provider = new MultipartMemoryStreamProvider();
      await Request.Content.ReadAsMultipartAsync(provider);

      // Get first file content
      var content = provider.Contents.FirstOrDefault();

      if (content == null)
      {
        Log.Warn("No file found in upload request");
        return BadRequest("No file provided");
      }

      // Read file bytes
      byte[] fileBytes = await content.ReadAsByteArrayAsync();
      var fileName = content.Headers.ContentDisposition?.FileName?.Trim('"') ?? "upload";
      var contentType = content.Headers.ContentType?.MediaType ?? "application/octet-stream";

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
      return Content(HttpStatusCode.InternalServerError, new
      {
        success = false,
        message = ex.Message
      });
    }
  }
}
