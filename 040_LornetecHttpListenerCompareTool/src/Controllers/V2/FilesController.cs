/*
 * Exposes HTTP endpoints under v2/files that check request input, hand the work to a QueryService
 * and reshape its results into anonymous JSON objects. Every action follows the same path: reject
 * bad input with a 400 StandardErrorResponse, await the service, copy the fields into camelCase
 * response shapes, and turn exceptions into 400, 404 or 500 error bodies. The only shared state is
 * the QueryService that each controller instance builds from the injected pipe name provider and
 * file token service. Both upload actions fetch capabilities before uploading, because their size,
 * length and extension limits come from that result rather than from constants.
 */
using System.Text.Json.Serialization;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Microsoft.AspNetCore.Mvc;
using System.Globalization;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    /// <summary>
    /// API controller for file management: uploads, recent files, DMS picker, and heartbeats.
    /// Maintains v1-compatible response formats while internally using v2 named pipe communication.
    /// </summary>
    [Route("v2/files")]
    [ApiController]
    public class FilesController : ControllerBase
    {
        /// <summary>
        /// Built once in the constructor and used by every action, so all calls from one controller
        /// instance go through the same service object.
        /// </summary>
        private readonly QueryService _queryService;

        /// <summary>
        /// Initializes a new instance of the FilesController.
        /// </summary>
        /// <param name="pipeNameProvider">Provider for named pipe name resolution</param>
        /// <param name="fileTokenService">Service for managing file tokens</param>
        public FilesController(IPipeNameProvider pipeNameProvider, IFileTokenService fileTokenService)
        {
            // The service is created here with new rather than injected, so its lifetime follows
            // the controller's; ASP.NET Core creates controllers per request by default, so each
            // request gets its own QueryService.
            _queryService = new QueryService(pipeNameProvider, fileTokenService);
        }


        /// <summary>
        /// Get recent files from the task tray
        /// </summary>
        /// <param name="limit">Maximum number of files to return (default: 10)</param>
        /// <param name="file_types">Filter by file extensions (optional)</param>
        /// <returns>List of recent files with metadata</returns>
        [HttpGet("recent")]
        public async Task<IActionResult> GetRecentFiles(
            [FromQuery] int limit = 10,
            [FromQuery] string[]? file_types = null)
        {
            // The catch blocks run from most specific to least: ArgumentException gives 400,
            // InvalidOperationException gives 500 API_ERROR, and anything else gives a 500 whose
            // body holds no exception text.
            try
            {
                // Only 1 to 100 inclusive passes; for example 0 and 101 are both rejected here,
                // before the service is called.
                if (limit <= 0 || limit > 100)
                {
                    // Details echoes the rejected value and the allowed range, so a client can see
                    // why the request failed without parsing the message.
                    var validationError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = "Invalid limit parameter. Limit must be between 1 and 100",
                                Details = new { parameter = "limit", value = limit, range = "1-100" }
                            }
                        }
                    };
                    return StatusCode(400, validationError);
                }

                // The limit goes to the service before any type filtering, so filtering can only
                // shrink this set and never tops it back up to the limit.
                var result = await _queryService.GetRecentFilesAsync(limit);
                // Starts as the unfiltered array so the response code below works the same whether
                // or not file_types was given.
                RecentFileDto[] files = result.Files;

                // Filter by file types if specified
                if (file_types != null && file_types.Length > 0)
                {
                    // Keeps a file when its Name ends with a dot plus any requested type, ignoring
                    // case; for example file_types=docx keeps "Report.DOCX" but drops "notes.txt".
                    // Types must be given without a leading dot, or the test looks for two dots.
                    files = result.Files.Where(f =>
                        file_types.Any(type =>
                            f.Name.EndsWith($".{type}", StringComparison.OrdinalIgnoreCase)))
                    .ToArray();
                }

                // totalAvailable reports the service's total, while returned counts what is left
                // after filtering, so the two can differ, for example 10 fetched, 3 kept after
                // filtering.
                var responseData = new
                {
                    recentFiles = files.Select(file => new
                    {
                        path = file.Name,
                        url = file.Path,
                        lastWriteTime = file.LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        fileSource = file.Source
                    }).ToList(),
                    metadata = new
                    {
                        totalAvailable = result.Total,
                        limit = limit,
                        returned = files.Length
                    }
                };

                // On success the body holds recentFiles and metadata; it does not use the
                // StandardErrorResponse wrapper.
                return Ok(responseData);
            }
            catch (ArgumentException ex)
            {
                // ArgumentException and its subclasses such as ArgumentNullException land here,
                // and their message is passed straight to the client.
                var validationError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "VALIDATION",
                            Message = ex.Message,
                            Details = new { validation_error = true }
                        }
                    }
                };
                return StatusCode(400, validationError);
            }
            catch (InvalidOperationException ex)
            {
                // The outer message stays fixed while the exception text goes into
                // Details.api_error.
                var apiError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "API_ERROR",
                            Message = "Failed to retrieve recent files",
                            Details = new { api_error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, apiError);
            }
            catch (Exception)
            {
                // This catch-all hides the exception completely, so the cause of an unexpected
                // failure is not returned to the caller.
                var unknownError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return StatusCode(500, unknownError);
            }
        }

        /// <summary>
        /// Upload a file for comparison
        /// </summary>
        /// <returns>File upload result with token and file information</returns>
        [HttpPost("upload")]
        public async Task<IActionResult> UploadFile()
        {
            // Any exception after validation, including read or service failures, falls to the
            // single catch below and becomes a 500 FILE_OPERATION error.
            try
            {
                // Ensure request is multipart form data
                if (!Request.HasFormContentType)
                {
                    // HasFormContentType is true for multipart/form-data and url-encoded forms, so
                    // this rejects JSON or raw bodies before the form is read.
                    var contentError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "VALIDATION",
                            Message = "Multipart content required",
                            Details = new { error = "INVALID_CONTENT_TYPE" }
                        }
                    }
                    };
                    // Returned before ReadFormAsync, so a request with the wrong content type
                    // never has its body parsed.
                    return StatusCode(400, contentError);
                }

                // Reads and buffers the whole form; form fields other than files are ignored.
                var form = await Request.ReadFormAsync();
                // Only the first file part is used; any extra files in the same request are
                // dropped without a warning.
                var file = form.Files.FirstOrDefault();
                // A form with no file parts, such as one holding only text fields, is rejected
                // here.
                if (file == null)
                {
                    var fileError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "VALIDATION",
                            Message = "Request must contain a file",
                            Details = new { error = "NO_FILE_PROVIDED" }
                        }
                    }
                    };
                    return StatusCode(400, fileError);
                }

                // Declared apart from its assignment; the whole upload is held in memory because
                // the service takes a byte array.
                byte[] fileBytes;
                // Read file bytes using ReadExactlyAsync
                await using var stream = file.OpenReadStream();
                // Sized from the length the form reports, so the array must be filled completely
                // by the next read.
                fileBytes = new byte[file.Length];
                // ReadExactlyAsync throws EndOfStreamException if the stream ends before the array
                // is full, which the outer catch turns into a 500.
                await stream.ReadExactlyAsync(fileBytes);

                // Falls back to "upload" for the name and to application/octet-stream for the
                // type, so later steps always get non-null strings.
                var filename = file.FileName ?? "upload";
                // This content type is passed to the service unchanged; the extension check below
                // never looks at it.
                var contentType = file.ContentType ?? "application/octet-stream";

                // Validate file against dynamic capabilities
                var capabilitiesResult = await _queryService.GetCapabilitiesAsync();
                // Limits are read fresh from the service on each upload, so a change in
                // capabilities takes effect without restarting this host.
                var validationLimits = capabilitiesResult.StructuredCapabilities.ValidationLimits;

                // Check file size
                if (!ValidationConfiguration.IsFileSizeValid(fileBytes.Length, validationLimits))
                {
                    // The size check runs on the buffered byte count, after the whole body has
                    // been read into memory.
                    var sizeError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                // GetMaxFileSizeDisplay is called twice, once for the message and
                                // once for Details, so both show the same text.
                                Category = "VALIDATION",
                                Message = $"File too large. Maximum size is {ValidationConfiguration.GetMaxFileSizeDisplay(validationLimits)}",
                                Details = new { maxBytes = validationLimits.MaxFileSizeBytes, actualBytes = fileBytes.Length, maxDisplay = ValidationConfiguration.GetMaxFileSizeDisplay(validationLimits) }
                            }
                        }
                    };
                    // Returned before any upload call, so a file that is too large never reaches
                    // the service.
                    return StatusCode(400, sizeError);
                }

                // Check file extension support (if we can determine it)
                var extension = Path.GetExtension(filename).ToLowerInvariant();
                // The supported list is the set of keys in the capabilities format matrix, so
                // supporting a new format needs no change here.
                var supportedFormats = capabilitiesResult.StructuredCapabilities.FormatComparisonMatrix.Keys.ToArray();
                    
                // Path.GetExtension keeps the leading dot, and lowering it makes "Report.DOCX"
                // become ".docx". A name with no extension gives an empty string and skips this
                // check, so such files go on to the upload.
                if (!string.IsNullOrEmpty(extension) && !ValidationConfiguration.IsExtensionSupported(extension, supportedFormats))
                {
                    // Details lists the supported extensions worked out from the same
                    // capabilities, so the client sees what would have been accepted.
                    var extensionError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = $"File type not supported",
                                Details = new { extension = extension, supportedExtensions = ValidationConfiguration.GetSupportedExtensionsFromCapabilities(supportedFormats) }
                            }
                        }
                    };
                    return StatusCode(400, extensionError);
                }

                // By this point the file has passed the content type, presence, size and extension
                // checks, in that order.
                var result = await _queryService.UploadFileAsync(fileBytes, filename, contentType);

                // Token, name, size and type come back from the service; the response only renames
                // them into camelCase.
                var response = new
                {
                    token = result.Token,
                    filename = result.FileName,
                    fileSize = result.FileSize,
                    fileType = result.FileType
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                // Exception text is passed to the client in Details.error, unlike the recent-files
                // catch-all.
                var serverError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "FILE_OPERATION",
                            Message = "File upload failed",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, serverError);
            }
        }

        /// <summary>
        /// Upload text content for comparison
        /// </summary>
        /// <param name="request">Text upload request</param>
        /// <returns>Text upload result with token and file information</returns>
        [HttpPost("upload-text")]
        public async Task<IActionResult> UploadText([FromBody] V2TextUploadRequest request)
        {
            // Every failure after validation, including a capabilities lookup that throws, becomes
            // a 500 FILE_OPERATION error.
            try
            {
                // The null-conditional covers both a missing body and a body with no Content; an
                // empty string is not null and passes to the length check.
                if (request?.Content == null)
                {
                    var uploadError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain text upload data",
                                Details = new { error = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return StatusCode(400, uploadError);
                }

                // Validate text content against dynamic capabilities
                var capabilitiesResult = await _queryService.GetCapabilitiesAsync();
                // Uses the same capabilities call as file upload, so text and file limits always
                // come from one source.
                var validationLimits = capabilitiesResult.StructuredCapabilities.ValidationLimits;

                // Check text length
                if (!ValidationConfiguration.IsTextLengthValid(request.Content.Length, validationLimits))
                {
                    // One failed check covers both bounds, and the message below decides which
                    // bound was broken.
                    var lengthError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                // The message says too long only when the length is above the
                                // maximum, otherwise too short; for example with max 1000, 1500
                                // characters reads too long and 0 characters with min 1 reads too
                                // short. Length counts UTF-16 code units, not bytes.
                                Category = "VALIDATION",
                                Message = request.Content.Length > validationLimits.MaxTextLengthChars
                                    ? $"Text too long. Maximum length is {validationLimits.MaxTextLengthChars} characters"
                                    : $"Text too short. Minimum length is {validationLimits.MinTextLengthChars} characters",
                                Details = new { 
                                    maxChars = validationLimits.MaxTextLengthChars,
                                    minChars = validationLimits.MinTextLengthChars,
                                    actualChars = request.Content.Length
                                }
                            }
                        }
                    };
                    // Returned before upload, so text outside the limits is never sent to the
                    // service.
                    return StatusCode(400, lengthError);
                }

                // request.Filename is passed as it arrives, with no fallback name here, unlike the
                // file upload path.
                var result = await _queryService.UploadTextAsync(request.Content, request.Filename);

                // The response has the same shape as the file upload response, so clients can
                // handle both upload routes the same way.
                var response = new
                {
                    token = result.Token,
                    filename = result.FileName,
                    fileSize = result.FileSize,
                    fileType = result.FileType
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                var serverError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "FILE_OPERATION",
                            Message = "Text upload failed",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, serverError);
            }
        }

        /// <summary>
        /// Send heartbeat to update file tracking (v2 internal endpoint)
        /// </summary>
        /// <param name="request">Heartbeat request</param>
        /// <returns>Heartbeat result</returns>
        [HttpPost("heartbeat")]
        public async Task<IActionResult> SendHeartbeat([FromBody] FileHeartbeat request)
        {
            // The only failure mapped is a generic 500; any exception from the service comes back
            // without detail.
            try
            {
                // Only a null body is rejected; null or empty fields inside the heartbeat are
                // passed on unchecked.
                if (request == null)
                {
                    var heartbeatError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain heartbeat data",
                                Details = new { error = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return StatusCode(400, heartbeatError);
                }

                // The heartbeat is forwarded by field, and the method's own result is not used.
                await _queryService.UpdateHeartbeatAsync(request.InstanceId, request.FilePath, request.FileName, request.Source);
                
                // Echoes the request fields back with a fixed status of "active" and the server's
                // current UTC time.
                var response = new
                {
                    status = "active",
                    instanceId = request.InstanceId,
                    filePath = request.FilePath,
                    fileName = request.FileName,
                    source = request.Source,
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };
                
                // A 200 here only means the service call did not throw.
                return Ok(response);
            }
            catch (Exception)
            {
                var serverError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return StatusCode(500, serverError);
            }
        }

        /// <summary>
        /// Get open files from all global instances (native + extensions)
        /// </summary>
        /// <returns>List of open files with instance information</returns>
        [HttpGet("open")]
        public async Task<IActionResult> GetOpenFiles()
        {
            // Merging of native and extension instances happens in the service; this action only
            // projects the merged result.
            try
            {
                // Get merged open files from V2 instances
                var mergedFiles = await _queryService.GetMergedOpenFilesAsync();

                // Convert merged data to response format
                var nativeGroupFiles = mergedFiles.Files.Select(file => new
                {
                    filePath = file.FilePath,
                    fileName = file.FileName,
                    source = file.Source,
                    instanceId = file.InstanceId,
                    lastSeen = file.LastSeen.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    documentId = file.DocumentId,
                    version = file.Version,
                    comments = file.Comments,
                    displayName = file.DisplayName,
                    sources = file.Sources,
                    active = file.Active
                }).ToList();

                // totalOpen counts the list built above, while nativeAvailable and unsavedCount
                // come straight from the merged result.
                var responseData = new
                {
                    openFiles = nativeGroupFiles,
                    metadata = new
                    {
                        totalOpen = nativeGroupFiles.Count,
                        nativeAvailable = mergedFiles.NativeAvailable,
                        unsavedCount = mergedFiles.UnsavedCount,
                        timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                    }
                };

                // The snapshot timestamp is taken when the response is built, not when the service
                // gathered the files.
                return Ok(responseData);
            }
            catch (Exception)
            {
                // Like the heartbeat catch, this returns no exception text.
                var serverError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return StatusCode(500, serverError);
            }
        }


        /// <summary>
        /// Get all versions of a DMS document (DMS document version picker)
        /// </summary>
        /// <param name="path">Document path/URI to get versions for</param>
        /// <returns>Complete version history for the specified document</returns>
        [HttpGet("versions")]
        public async Task<IActionResult> GetDocumentVersions([FromQuery] string path)
        {
            // Catch order matters: ArgumentException gives 400, FileNotFoundException gives 404,
            // InvalidOperationException gives 500 API_ERROR, and anything else gives 500 UNKNOWN
            // with the exception text.
            try
            {
                // Validate required parameter
                if (string.IsNullOrEmpty(path))
                {
                    // Both a missing query parameter and path= with an empty value land here.
                    var parameterError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = "Missing required parameter: path",
                                Details = new { parameter = "path" }
                            }
                        }
                    };
                    // Returned before the service call, so the service is never asked for versions
                    // of an empty path.
                    return StatusCode(400, parameterError);
                }

                // Get document versions from V2 service
                var versions = await _queryService.GetDocumentVersionsAsync(path);

                // Transform server response to API format (maintain v1 compatibility for versions)
                var responseData = new
                {
                    versions = versions.Select(version => new
                    {
                        version = version.Version,
                        name = version.Name,
                        path = version.Path,
                        isLatest = version.IsLatest,
                        lastModified = version.LastModified?.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        size = version.Size,
                        fileExtension = version.FileExtension,
                        metadata = version.Metadata
                    }).ToList(),
                    metadata = new
                    {
                        totalVersions = versions.Length,
                        requestedPath = path,
                        timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                    }
                };

                // lastModified is nullable, so a version without a date becomes JSON null rather
                // than a formatted string.
                return Ok(responseData);
            }
            catch (ArgumentException ex)
            {
                // The exception message goes to the client as is, as in the other
                // ArgumentException handlers.
                var validationError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "VALIDATION",
                            Message = ex.Message,
                            Details = new { validation_error = true }
                        }
                    }
                };
                return StatusCode(400, validationError);
            }
            catch (FileNotFoundException)
            {
                // The only action that returns 404; Details repeats the requested path so the
                // client can tell which document failed.
                var notFoundError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "FILE_OPERATION",
                            Message = "Document not found or not accessible",
                            Details = new { requestedPath = path }
                        }
                    }
                };
                // NotFound wraps the same StandardErrorResponse shape used by the 400 and 500
                // replies.
                return NotFound(notFoundError);
            }
            catch (InvalidOperationException ex)
            {
                // ObjectDisposedException derives from InvalidOperationException, so it also lands
                // in this branch.
                var apiError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "API_ERROR",
                            Message = "Failed to retrieve document versions",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, apiError);
            }
            catch (Exception ex)
            {
                // Unlike the recent-files catch-all, this one includes the exception message in
                // Details.
                var unknownError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred while retrieving document versions",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, unknownError);
            }
        }

        /// <summary>
        /// Debug endpoint for token information (for testing)
        /// </summary>
        [HttpGet("debug/tokens")]
        public IActionResult GetCurrentTokens()
        {
            // The action calls no service and reads no token state; it only builds a fixed message
            // and the current UTC time.
            try
            {
                // The timestamp uses the same invariant format as the other endpoints.
                var debugResponse = new
                {
                    message = "Token information logged to console. Check application logs for details.",
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };
                
                return Ok(debugResponse);
            }
            catch (Exception ex)
            {
                // Only a formatting or allocation failure could reach this catch, since nothing
                // above calls out.
                var debugError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to retrieve token debug information",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, debugError);
            }
        }

        /// <summary>
        /// Open the appropriate DMS file picker UI (DMS-only)
        /// </summary>
        /// <param name="request">DMS picker request</param>
        /// <returns>DMS file information after the picker completes</returns>
        [HttpPost("pick-from-dms")]
        public async Task<IActionResult> PickFromDms([FromBody] PickFromDmsRequest request)
        {
            try
            {
                // A null body and a missing or empty DmsType are rejected together before any
                // lowercasing, so ToLowerInvariant below never sees null.
                if (request == null || string.IsNullOrEmpty(request.DmsType))
                {
                    var requestError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain DMS type",
                                Details = new { error = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return StatusCode(400, requestError);
                }

                // Lowercasing with the invariant culture lets "SharePoint" and "SHAREPOINT" both
                // match "sharepoint"; spaces are not trimmed, so " imanage" fails.
                var normalized = request.DmsType.ToLowerInvariant();
                // The allowed names are fixed in code, seven entries, and must be lowercase to
                // match the value lowercased above.
                var supported = new[] { "imanage", "netdocuments", "sharepoint", "renvobex", "quaritra", "worldox", "onedrive" };
                // LINQ Contains on a string array uses ordinal equality, so the earlier
                // lowercasing is what makes the test case-insensitive.
                if (!supported.Contains(normalized))
                {
                    var unsupportedError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new()
                            {
                                // The message and Details repeat the caller's original spelling,
                                // not the lowercased form, and list every allowed value.
                                Category = "VALIDATION",
                                Message = $"Unsupported DMS type: {request.DmsType}",
                                Details = new { dmsType = request.DmsType, supportedTypes = supported }
                            }
                        }
                    };
                    // Returned before the service call, so no picker is opened for an unknown
                    // type.
                    return StatusCode(400, unsupportedError);
                }

                // The lowercased name is what the service receives, whatever casing the client
                // sent.
                var result = await _queryService.ExecutePickFromDms(normalized);

                // A cancelled picker still returns 200; clients must check the cancelled flag and
                // the files array rather than the status code.
                var response = new
                {
                    files = result.Files.Select(f => new
                    {
                        url = f.Url,
                        name = f.FileName,
                        source = f.FileSource,
                        displayName = f.DisplayName,
                        lastModified = f.LastModified,
                        size = f.SizeBytes
                    }).ToArray(),
                    cancelled = result.Cancelled
                };

                return Ok(response);
            }
            catch (ArgumentException ex)
            {
                // Argument errors from the service map to 400 with the raw message, as in the
                // other actions.
                var validationError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "VALIDATION",
                            Message = ex.Message,
                            Details = new { validation_error = true }
                        }
                    }
                };
                return StatusCode(400, validationError);
            }
            catch (InvalidOperationException ex)
            {
                // The fixed message names the picker, while the service's own text goes into
                // Details.api_error.
                var apiError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "API_ERROR",
                            Message = "DMS picker failed",
                            Details = new { api_error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, apiError);
            }
            catch (Exception ex)
            {
                // Any other failure during the picker call becomes a 500 that includes the
                // exception message.
                var unknownError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new()
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred while opening DMS picker",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return StatusCode(500, unknownError);
            }
        }
    }
}
