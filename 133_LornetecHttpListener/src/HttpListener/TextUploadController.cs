/*
 * Handles POST text/upload for the V1 API. It checks that the body and its Content are present,
 * picks a default file name when none is given and hands the text to QueryService.UploadTextAsync.
 * The resulting token, name and size go back as a success object. Missing input returns 400, and
 * any exception thrown inside the try block becomes a 500 with the exception message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;
using log4net;

namespace Lornetec.HttpListener.HttpListener
{
    /// <summary>
    /// V1 Text upload controller - delegates to V2 logic
    /// </summary>
    [RoutePrefix("text")]
    public class TextUploadController : ApiController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly QueryService _queryService;

        public TextUploadController(IFileTokenService tokenService, IPipeNameProvider pipeNameProvider)
        {
            // A QueryService is built for each controller instance from the two injected services,
            // so controllers do not share it.
            _queryService = new QueryService(pipeNameProvider, tokenService);
        }

        [HttpPost]
        [Route("upload")]
        public async Task<IHttpActionResult> UploadText([FromBody] TextUploadRequest request)
        {
            Log.Info("V1 Text upload request received - delegating to v2 logic");

            try
            {
                // The body binds to null when it is missing or cannot be deserialized into
                // TextUploadRequest.
                if (request == null)
                {
                    Log.Warn("Text upload request body is null");
                    return BadRequest("Request body is required");
                }

                // Only null or "" is rejected here; whitespace-only text passes and is uploaded.
                if (string.IsNullOrEmpty(request.Content))
                {
                    Log.Warn("Text content is empty");
                    return BadRequest("Text content is required");
                }

                // Generate a default filename if none provided
                string filename = !string.IsNullOrEmpty(request.FileName) ? request.FileName : "text_upload.txt";

                // Length counts UTF-16 characters, not bytes, so it can differ from the size the
                // upload reports.
                Log.Debug(string.Format("Processing text upload: {0}, length: {1} chars", filename, request.Content.Length));

                var uploadResult = await _queryService.UploadTextAsync(request.Content, filename);

                var successResponse = new
                {
                    success = true,
                    token = uploadResult.Token,
                    filename = uploadResult.FileName,
                    size = uploadResult.FileSize,
                    message = "Text uploaded successfully"
                };

                return Ok(successResponse);
            }
            catch (Exception ex)
            {
                Log.Error("Error during text upload", ex);

                // A failure inside UploadTextAsync lands here too, and its message is returned to
                // the caller as-is.
                return Content(HttpStatusCode.InternalServerError, new
                {
                    success = false,
                    error = ex.Message
                });
            }
        }
    }

    /// <summary>
    /// Request model for text upload
    /// </summary>
    public class TextUploadRequest
    {
        /// <summary>
        /// Defaults to "" so a body that omits content still fails the empty check with 400 rather
        /// than causing a null dereference.
        /// </summary>
        public string Content { get; set; } = "";
        /// <summary>
        /// Left null when omitted, which makes UploadText fall back to "text_upload.txt".
        /// </summary>
        public string FileName { get; set; }
    }
}
