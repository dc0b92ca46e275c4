/*
 * Exposes HTTP endpoints under v2/files that list recent and open files, upload a file or raw text
 * to get back a token, record file heartbeats, list the versions of a DMS document and open a DMS
 * picker. Most actions check their input here, pass the real work to the QueryService built in the
 * constructor, and turn the result into an anonymous snake_case JSON object returned with 200.
 * Each failure path returns a StandardErrorResponse holding exactly one StandardError, whose
 * Category is VALIDATION, API_ERROR, FILE_OPERATION or UNKNOWN. Input problems get 400, a missing
 * document gets 404, and everything else gets 500. The two upload actions first fetch capabilities
 * from the service, so their size, length and extension limits come from that result and not from
 * constants in this class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// Every route below is relative to this prefix, so "recent" is served at v2/files/recent.
    /// Actions are bound by their Route attributes, not by method names.
    /// </summary>
    [RoutePrefix("v2/files")]
    public class FilesController : ApiController
    {
        /// <summary>
        /// Created once per controller instance in the constructor and never reassigned. Every
        /// instance call in the actions goes through it.
        /// </summary>
        private readonly QueryService _queryService;

        /// <summary>
        /// Initializes a new instance of the V2 FilesController
        /// </summary>
        /// <param name="pipeNameProvider">Provides the named pipe name for CLI communication</param>
        /// <param name="fileTokenService">Service for storing temporary files</param>
        public FilesController(IPipeNameProvider pipeNameProvider, IFileTokenService fileTokenService)
        {
            // The injected pipe name provider and file token service are not kept on the
            // controller; they reach the actions only through this service.
            _queryService = new QueryService(pipeNameProvider, fileTokenService);
        }

        /// <summary>
        /// Get recent files
        /// </summary>
        /// <param name="limit">Maximum number of files to return (1-100, default: 10)</param>
        /// <param name="file_types">Optional array of file extensions to filter by (e.g., ['pdf', 'doc'])</param>
        /// <returns>List of recent files with metadata</returns>
        [HttpGet]
        [Route("recent")]
        public async Task<IHttpActionResult> GetRecentFiles([FromUri] int limit = 10, [FromUri] string[] file_types = null)
        {
            // Validates limit, fetches that many recent files, optionally narrows them by
            // extension, and reports both the unfiltered total and the count actually returned.
            try
            {
                // Validate limit
                if (limit <= 0 || limit > 100)
                {
                    // The range check runs before any service call, so an out-of-range limit such
                    // as 0 or 101 never reaches the pipe.
                    var validationError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                // VALIDATION is the category every 400 response in this controller
                                // uses.
                                Category = "VALIDATION",
                                Message = "Invalid limit parameter. Limit must be between 1 and 100",
                                Details = new { parameter = "limit", provided = limit, valid_range = "1-100" }
                            }
                        }
                    };
                    // Details echoes the rejected value, for example provided = 150 with
                    // valid_range "1-100".
                    return Content(HttpStatusCode.BadRequest, validationError);
                }

                // The service is asked for exactly limit files; the extension filter below runs
                // only afterwards, on that already limited set.
                var recentFilesResult = await _queryService.GetRecentFilesAsync(limit);
                
                // Filter by file types if specified
                var recentFiles = recentFilesResult.Files;
                // A null or empty array skips filtering, so a call without file_types returns the
                // service result unchanged.
                if (file_types != null && file_types.Length > 0)
                {
                    // Each type gets a dot prepended before the case-insensitive suffix test, so
                    // "pdf" matches "Report.PDF". A file is kept if any listed type matches. With
                    // limit 10, ten returned files and three PDFs among them, only those three
                    // survive.
                    recentFiles = recentFilesResult.Files.Where(f => 
                        file_types.Any(type => f.Name.EndsWith("." + type, StringComparison.OrdinalIgnoreCase))
                    ).ToArray();
                }

                // Transform to V2 response format
                var files = recentFiles.Select(file => new
                {
                    name = file.Name,
                    path = file.Path,
                    last_accessed = file.LastAccessed.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    source = file.Source
                }).ToList();

                // total comes from the service and is not reduced by the filter, while returned
                // counts the filtered array. In the example above total stays as the service
                // reported it and returned is 3.
                var response = new
                {
                    files = files,
                    pagination = new
                    {
                        total = recentFilesResult.Total,
                        limit = limit,
                        returned = recentFiles.Length // Files actually returned
                    }
                };

                // Dates above are written with a custom pattern in which T and Z are literal
                // characters; the value is printed as stored, with no conversion in this method.
                return Ok(response);
            }
            catch (ArgumentException aex)
            {
                // ArgumentException also covers its subclasses such as ArgumentNullException and
                // ArgumentOutOfRangeException, so all of them become a 400 using the exception
                // message.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = aex.Message,
                            Details = new { invalid_parameter = true }
                        }
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (InvalidOperationException invEx)
            {
                // InvalidOperationException raised while fetching is reported as a 500 API_ERROR
                // with the exception text in Details.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "API_ERROR",
                            Message = "Failed to retrieve recent files",
                            Details = new { error = invEx.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception)
            {
                // Any other exception gets a fixed message and no Details, so its text is not sent
                // to the caller.
                var genericError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, genericError);
            }
        }

        /// <summary>
        /// Upload a file for creating a +compare URL (server model) - V2 API
        /// </summary>
        /// <returns>Token and metadata of the uploaded file</returns>
        [HttpPost]
        [Route("upload")]
        public async Task<IHttpActionResult> UploadFile()
        {
            // Reads the first multipart part, checks its size and extension against limits taken
            // from the capabilities, then stores it through the service and returns the token.
            try
            {
                // A body that is not multipart is turned away before anything is read.
                if (!Request.Content.IsMimeMultipartContent())
                {
                    var multipartError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Multipart content required",
                                Details = new { error_code = "INVALID_CONTENT_TYPE" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, multipartError);
                }

                // The memory provider holds every part of the request in memory, so the full
                // upload is read before the size check further down runs.
                var provider = new MultipartMemoryStreamProvider();
                await Request.Content.ReadAsMultipartAsync(provider);

                // Only the first part is used; any further parts are read but ignored.
                var content = provider.Contents.FirstOrDefault();
                // A multipart body with no parts at all ends up here.
                if (content == null)
                {
                    var noFileError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request must contain a file",
                                Details = new { error_code = "NO_FILE_PROVIDED" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, noFileError);
                }

                // Read the file content
                var fileBytes = await content.ReadAsByteArrayAsync();
                // Content-Disposition file names often arrive quoted, so the quotes are trimmed.
                // If no header or name is given the name becomes "upload", which has no extension.
                var originalFileName = content.Headers.ContentDisposition?.FileName?.Trim('"') ?? "upload";
                // Without a Content-Type on the part, the generic binary media type is passed to
                // the service.
                var contentType = content.Headers.ContentType?.MediaType ?? "application/octet-stream";

                // Get capabilities to get validation limits  
                var capabilitiesResult = await _queryService.GetCapabilitiesAsync();
                // Capabilities are fetched on every upload. If that call throws, the outer catch
                // answers with a 500 FILE_OPERATION error even though no file was stored.
                var validationLimits = capabilitiesResult.StructuredCapabilities.ValidationLimits;
                
                // Validate file size
                if (!ValidationConfiguration.IsFileSizeValid(fileBytes.Length, validationLimits))
                {
                    // The size check is made against the byte count of the whole part, which is
                    // already in memory.
                    var sizeError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                // Details holds both the raw byte limit and the display form so a
                                // client can show or compare either one.
                                Category = "VALIDATION",
                                Message = $"File too large. Maximum size is {ValidationConfiguration.GetMaxFileSizeDisplay(validationLimits)}",
                                Details = new
                                {
                                    max_file_size_bytes = validationLimits.MaxFileSizeBytes,
                                    actual_file_size_bytes = fileBytes.Length,
                                    max_file_size_display = ValidationConfiguration.GetMaxFileSizeDisplay(validationLimits)
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, sizeError);
                }
                
                // Validate file extension
                var extension = Path.GetExtension(originalFileName).ToLowerInvariant();
                // The supported extensions are the keys of the capabilities' format comparison
                // matrix, so the allowed set changes with what the service reports.
                var supportedExtensions = capabilitiesResult.StructuredCapabilities.FormatComparisonMatrix.Keys.ToArray();
                // An empty extension skips this check, so a file with no extension, including the
                // "upload" fallback name, goes on to the service. Extensions are lowercased first,
                // so ".DOCX" is checked as ".docx".
                if (!string.IsNullOrEmpty(extension) && !ValidationConfiguration.IsExtensionSupported(extension, supportedExtensions))
                {
                    var extensionError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                // The error lists the supported extensions as formatted from the
                                // same key array, so a client can see what would be accepted.
                                Category = "VALIDATION",
                                Message = "File type not supported",
                                Details = new
                                {
                                    file_extension = extension,
                                    supported_extensions = ValidationConfiguration.GetSupportedExtensionsFromCapabilities(supportedExtensions)
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, extensionError);
                }

                // Upload happens only after both checks pass; the original name and media type are
                // passed on as received.
                var uploadResult = await _queryService.UploadFileAsync(fileBytes, originalFileName, contentType);

                // The response reports the name, size and type as returned by the service, not the
                // values read from the request.
                return Ok(new
                {
                    token = uploadResult.Token,
                    filename = uploadResult.FileName,
                    size = uploadResult.FileSize,
                    type = uploadResult.FileType
                });
            }
            catch (Exception ex)
            {
                // Every failure in this action, including a failed capability lookup or multipart
                // parsing, lands in this single 500 with the exception text in Details.
                var uploadError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "FILE_OPERATION",
                            Message = "File upload failed",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, uploadError);
            }
        }

        /// <summary>
        /// Upload text content directly for creating a +compare URL (server model) - V2 API
        /// </summary>
        /// <param name="request">Request body containing text content and filename</param>
        /// <returns>Token and metadata of the uploaded text file</returns>
        [HttpPost]
        [Route("upload-text")]
        public async Task<IHttpActionResult> UploadText([FromBody] TextUploadRequest request)
        {
            // Takes raw text from a JSON body, checks its length against the capability limits,
            // and stores it as a file through the service.
            try
            {
                // This catches both a missing body and an explicit null content. A body that
                // leaves content out keeps the empty-string default and goes on to the length
                // check.
                if (request?.Content == null)
                {
                    var requestError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain text upload data",
                                Details = new { error_code = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, requestError);
                }

                // Get capabilities to get validation limits  
                var capabilitiesResult = await _queryService.GetCapabilitiesAsync();
                // As with file upload, limits come from a fresh capabilities call made on every
                // request.
                var validationLimits = capabilitiesResult.StructuredCapabilities.ValidationLimits;
                
                // Validate text length
                if (!ValidationConfiguration.IsTextLengthValid(request.Content.Length, validationLimits))
                {
                    var textLengthError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                // The message only compares against the maximum: text longer than
                                // MaxTextLengthChars is reported as too long, and any other failed
                                // check is reported as too short.
                                Category = "VALIDATION",
                                Message = request.Content.Length > validationLimits.MaxTextLengthChars 
                                    ? $"Text too long. Maximum length is {validationLimits.MaxTextLengthChars} characters"
                                    : $"Text too short. Minimum length is {validationLimits.MinTextLengthChars} characters",
                                Details = new 
                                { 
                                    max_text_length_chars = validationLimits.MaxTextLengthChars,
                                    min_text_length_chars = validationLimits.MinTextLengthChars,
                                    actual_text_length = request.Content.Length
                                }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, textLengthError);
                }

                // Filename is passed as given, and may be the empty-string default when the body
                // leaves it out.
                var uploadResult = await _queryService.UploadTextAsync(request.Content, request.Filename);

                return Ok(new
                {
                    token = uploadResult.Token,
                    filename = uploadResult.FileName,
                    size = uploadResult.FileSize,
                    type = uploadResult.FileType
                });
            }
            catch (Exception ex)
            {
                // Any exception, including one from the capabilities call, is reported as a 500
                // FILE_OPERATION error with its message.
                var uploadError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "FILE_OPERATION",
                            Message = "Text upload failed",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, uploadError);
            }
        }

        /// <summary>
        /// Send heartbeat to track file state
        /// </summary>
        /// <param name="request">Heartbeat request containing instance information</param>
        /// <returns>Heartbeat confirmation</returns>
        [HttpPost]
        [Route("heartbeat")]
        public async Task<IHttpActionResult> SendHeartbeat([FromBody] FileHeartbeat request)
        {
            // Passes the instance, path, name and source of a heartbeat to the service and echoes
            // them back with a server timestamp.
            try
            {
                // Only a null body is rejected; the individual fields are passed on without
                // checks.
                if (request == null)
                {
                    var requestError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain heartbeat data",
                                Details = new { error_code = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, requestError);
                }

                await _queryService.UpdateHeartbeatAsync(
                    request.InstanceId,
                    request.FilePath,
                    request.FileName,
                    request.Source
                );
                
                // Status is always "active" on success, and the timestamp is the server's current
                // UTC time, not a value taken from the request.
                var response = new
                {
                    status = "active",
                    instance_id = request.InstanceId,
                    file_path = request.FilePath,
                    file_name = request.FileName,
                    source = request.Source,
                    heartbeat_timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };
                
                return Ok(response);
            }
            catch (Exception)
            {
                // Failures return a fixed UNKNOWN message without exception details.
                var heartbeatError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, heartbeatError);
            }
        }

        /// <summary>
        /// Get list of currently open files
        /// </summary>
        /// <returns>List of currently open files</returns>
        [HttpGet]
        [Route("open")]
        public async Task<IHttpActionResult> GetOpenFiles()
        {
            // Lists the currently open files with their DMS metadata and a count.
            try
            {
                // Called on the QueryService type itself rather than on the _queryService
                // instance, so the injected dependencies play no part in this lookup.
                var openFiles = await QueryService.GetOpenFilesAsync();
                
                // Every field is copied across under a snake_case name; only last_seen is turned
                // into a string.
                var openFilesList = openFiles.Select(file => new
                {
                    file_path = file.FilePath,
                    file_name = file.FileName,
                    source = file.Source,
                    instance_id = file.InstanceId,
                    last_seen = file.LastSeen.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    document_id = file.DocumentId,
                    version = file.Version,
                    comments = file.Comments,
                    display_name = file.DisplayName
                }).ToList();

                // total_count is the length of the list just built, so it always equals the number
                // of entries in files.
                var response = new
                {
                    files = openFilesList,
                    total_count = openFilesList.Count,
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };

                return Ok(response);
            }
            catch (Exception)
            {
                var genericError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, genericError);
            }
        }

        /// <summary>
        /// Get all versions of a specific document from DMS
        /// </summary>
        /// <param name="path">The DMS document path (e.g., "dms://imanage/workspace/folder/file.docx")</param>
        /// <returns>List of document versions</returns>
        [Route("versions")]
        [HttpGet]
        public async Task<IHttpActionResult> GetDocumentVersions([FromUri] string path)
        {
            // Fetches every version of the document at the given path and formats each one through
            // FormatVersion.
            try
            {
                // Only null or empty is rejected; a whitespace-only path goes on to the service.
                if (string.IsNullOrEmpty(path))
                {
                    var pathError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Missing required parameter: path",
                                Details = new { parameter = "path" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, pathError);
                }

                var versions = await _queryService.GetDocumentVersionsAsync(path);

                // total is taken from the unformatted array and matches the number of formatted
                // entries.
                var response = new
                {
                    versions = versions.Select(v => FormatVersion(v)).ToList(),
                    total = versions.Length,
                    document_path = path,
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };

                return Ok(response);
            }
            catch (ArgumentException aex)
            {
                // Argument errors from the service, with their subclasses, become a 400 carrying
                // the service's message.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = aex.Message,
                            Details = new { invalid_parameter = true }
                        }
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (System.IO.FileNotFoundException)
            {
                // FileNotFoundException is the only case in this controller that maps to 404, and
                // it echoes the requested path back.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "FILE_OPERATION",
                            Message = "Document not found or not accessible",
                            Details = new { path = path }
                        }
                    }
                };
                return Content(HttpStatusCode.NotFound, errorResponse);
            }
            catch (InvalidOperationException invEx)
            {
                // InvalidOperationException becomes a 500 API_ERROR; it is caught after the more
                // specific handlers above, which do not derive from it.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "API_ERROR",
                            Message = "Failed to retrieve document versions",
                            Details = new { error = invEx.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception ex)
            {
                // Generic error handling
                var genericError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            // Unlike the generic handlers in GetRecentFiles, SendHeartbeat and
                            // GetOpenFiles, this one includes the exception message in Details.
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred while retrieving document versions",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, genericError);
            }
        }

        /// <summary>
        /// Builds the response entry for a single document version
        /// </summary>
        private static object FormatVersion(DocumentVersion v)
        {
            // LastModified is nullable, so a version without a date yields last_modified null
            // instead of throwing; Metadata is passed through as is.
            return new
            {
                version = v.Version,
                name = v.Name,
                path = v.Path,
                is_latest = v.IsLatest,
                last_modified = v.LastModified?.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                size = v.Size,
                file_extension = v.FileExtension,
                metadata = v.Metadata
            };
        }

        /// <summary>
        /// Debug endpoint to view current instance tokens
        /// </summary>
        /// <returns>Current instance tokens</returns>
        [Route("debug/tokens")]
        [HttpGet]
        public IHttpActionResult GetCurrentTokens()
        {
            // Returns only a fixed message and the current time; nothing in this method reads
            // tokens or calls the service.
            try
            {
                // The property is named tokens, but the object holds just the message and
                // timestamp.
                var tokens = new {
                    message = "Token information logged to console. Check application logs for details.",
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                };
                
                return Ok(tokens);
            }
            catch (Exception ex)
            {
                // This handler is reached only if building the small response object above throws.
                var tokenError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to retrieve token debug information",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, tokenError);
            }
        }

        /// <summary>
        /// Open DMS file picker dialog
        /// </summary>
        /// <param name="request">Request containing DMS type</param>
        /// <returns>Selected file information or cancellation status</returns>
        [HttpPost]
        [Route("pick-from-dms")]
        public async Task<IHttpActionResult> PickFromDms([FromBody] PickFromDmsRequest request)
        {
            // Checks the requested DMS type against a fixed list, runs the picker through the
            // service, and returns the chosen files or a cancelled flag.
            try
            {
                // The DmsType default of "" means a body that leaves the field out is rejected
                // here, the same as a null body.
                if (request == null || string.IsNullOrEmpty(request.DmsType))
                {
                    var requestError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                Category = "VALIDATION",
                                Message = "Request body must contain DMS type",
                                Details = new { error_code = "INVALID_REQUEST" }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, requestError);
                }

                // Lowercased so that matching ignores case: "SharePoint" and "sharepoint" are
                // treated the same.
                var dmsType = request.DmsType.ToLowerInvariant();
                // The allowed types live only in this array; supporting another type means adding
                // it here and the service must accept it too.
                var supportedDmsTypes = new[] { "imanage", "netdocuments", "sharepoint", "renvobex", "worldox", "onedrive" };
                
                if (!supportedDmsTypes.Contains(dmsType))
                {
                    var dmsValidationError = new StandardErrorResponse
                    {
                        Errors = new List<StandardError>
                        {
                            new StandardError
                            {
                                // The message and the provided field repeat the caller's original
                                // casing, not the lowercased value that was checked.
                                Category = "VALIDATION",
                                Message = $"Unsupported DMS type: {request.DmsType}",
                                Details = new { provided = request.DmsType, supported_types = supportedDmsTypes }
                            }
                        }
                    };
                    return Content(HttpStatusCode.BadRequest, dmsValidationError);
                }

                // Only the lowercased type is passed to the service.
                var result = await _queryService.ExecutePickFromDms(dmsType);
                
                // When the user cancels, cancelled comes straight from the service result.
                // last_modified is passed through unformatted, unlike the dates in the other
                // actions.
                return Ok(new 
                { 
                    files = result.Files.Select(f => new
                    {
                        url = f.Url,
                        file_name = f.FileName,
                        file_source = f.FileSource,
                        display_name = f.DisplayName,
                        last_modified = f.LastModified,
                        size_bytes = f.SizeBytes
                    }).ToArray(),
                    cancelled = result.Cancelled 
                });
            }
            catch (ArgumentException aex)
            {
                // Argument errors from the picker call become a 400 with the service's message.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "VALIDATION",
                            Message = aex.Message,
                            Details = new { invalid_parameter = true }
                        }
                    }
                };
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (InvalidOperationException invEx)
            {
                // An InvalidOperationException from the picker is reported as a 500 with its
                // message.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "API_ERROR",
                            Message = "DMS picker failed",
                            Details = new { error = invEx.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception ex)
            {
                // Generic error handling
                var genericError = new StandardErrorResponse
                {
                    Errors = new List<StandardError>
                    {
                        new StandardError
                        {
                            // Any other failure is a 500 that includes the exception message.
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred while opening DMS picker",
                            Details = new { error = ex.Message }
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, genericError);
            }
        }

        /// <summary>
        /// Request model for text upload
        /// </summary>
        public class TextUploadRequest
        {
            /// <summary>
            /// Defaults to empty, so a JSON body without content deserializes to "" and not null,
            /// and so passes the null check in UploadText.
            /// </summary>
            public string Content { get; set; } = "";
            /// <summary>
            /// Passed to the service unchanged, so an omitted filename arrives there as an empty
            /// string.
            /// </summary>
            public string Filename { get; set; } = "";
        }

        /// <summary>
        /// Request model for DMS picker
        /// </summary>
        public class PickFromDmsRequest
        {
            /// <summary>
            /// The empty default lets PickFromDms treat a missing field and an empty one alike
            /// through its IsNullOrEmpty check.
            /// </summary>
            public string DmsType { get; set; } = "";
        }
    }
}
