using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Newtonsoft.Json;


namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// Request options for multi-export operations
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class MultiExportOptions
    {
        public MultiExportOptions()
        {
            CategoryId = "";
            OptionIds = Array.Empty<string>();
            OptionFileExtensions = Array.Empty<string>();
            OptionFileNames = Array.Empty<string>();
            ConfigItemIds = Array.Empty<string>();
            ConfigItemValues = Array.Empty<string>();
        }
        
        /// <summary>
        /// Gets or sets the category ID from the XML config file.
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// Gets or sets which options to assign from the specific category.
        /// </summary>
        public string[] OptionIds { get; set; }

        /// <summary>
        /// Gets or sets an option file extension, used as the output file's extension.
        /// </summary>
        public string[] OptionFileExtensions { get; set; }

        /// <summary>
        /// Gets or sets an option file name, used to name the output file.
        /// </summary>
        public string[] OptionFileNames { get; set; }

        /// <summary>
        /// Gets or sets the IDs of configuration items to set (as defined in xml config).
        /// </summary>
        public  string[] ConfigItemIds { get; set; }

        /// <summary>
        /// Gets or sets corresponding values for configuration items. ConfigItemIds and ConfigItemValues must have the same lengths.
        /// </summary>
        public string[] ConfigItemValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether multiple output files should be returned as a single ZIP file.
        /// Default value is false.
        /// </summary>
        public bool ZipOutput { get; set; }
    }

    [RoutePrefix("v2/dms")]
    public class DmsController : ApiController
    {

        private readonly Services.V2.QueryService _queryService;

        public DmsController(IPipeNameProvider pipeNameProvider)
        {
            _queryService = new Services.V2.QueryService(pipeNameProvider);
        }


        [HttpGet]
        [Route("detect")]
        public async Task<IHttpActionResult> DetectDms([FromUri] string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    var errorResponse = new Models.StandardErrorResponse
                    {
                        Errors = new List<Models.StandardError>
                        {
                            new Models.StandardError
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
                    return Content(HttpStatusCode.BadRequest, errorResponse);
                }

                var result = await _queryService.CheckDmsAsync(path);

                var jsonMap = new
                {
                    isDms = result.IsDms,
                    dmsType = result.DmsType,
                    path = result.Path,
                    checkedAtUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)
                };

                return Ok(jsonMap);
            }
            catch (ArgumentException)
            {
                var errorResponse = new Models.StandardErrorResponse
                {
                    Errors = new List<Models.StandardError>
                    {
                        new Models.StandardError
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
                return Content(HttpStatusCode.BadRequest, errorResponse);
            }
            catch (InvalidOperationException)
            {
                var errorResponse = new Models.StandardErrorResponse
                {
                    Errors = new List<Models.StandardError>
                    {
                        new Models.StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "DMS detection failed"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception)
            {
                var errorResponse = new Models.StandardErrorResponse
                {
                    Errors = new List<Models.StandardError>
                    {
                        new Models.StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Internal server error"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }
    }
}
