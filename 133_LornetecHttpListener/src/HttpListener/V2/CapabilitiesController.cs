/*
 * Serves GET v2/capabilities by asking QueryService for the service capabilities and projecting
 * the result onto version, desktop_capabilities and locale. Failures are sorted by exception type.
 * An InvalidOperationException is reported with category API_ERROR and every other exception with
 * category UNKNOWN. Both cases return 500 with a StandardErrorResponse that carries the exception
 * message in its details.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using Lornetec.HttpListener.Services.V2;

namespace Lornetec.HttpListener.HttpListener.V2
{
    [RoutePrefix("v2/capabilities")]
    public class CapabilitiesController : ApiController
    {
        private readonly QueryService _queryService;

        public CapabilitiesController(IPipeNameProvider pipeNameProvider, IFileTokenService fileTokenService)
        {
            // Each controller instance creates its own QueryService from the injected pipe name
            // provider and token service.
            _queryService = new QueryService(pipeNameProvider, fileTokenService);
        }

        /// <summary>
        /// Get service capabilities including structured desktop capabilities
        /// </summary>
        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> GetCapabilities()
        {
            try
            {
                var capabilities = await _queryService.GetCapabilitiesAsync();

                // The anonymous keys are already snake_case, so the resolver set at startup leaves
                // them unchanged, while the contents of StructuredCapabilities are renamed to
                // snake_case.
                var responseModel = new
                {
                    version = capabilities.Version,
                    desktop_capabilities = capabilities.StructuredCapabilities,
                    locale = capabilities.Locale
                };

                return Ok(responseModel);
            }
            catch (InvalidOperationException ex)
            {
                // This catch must stay ahead of the general Exception catch, or C# would reject
                // the more specific catch as unreachable.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "API_ERROR",
                            Message = "Failed to retrieve capabilities from service",
                            Details = new { message = ex.Message }
                        }
                    }
                };

                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception ex)
            {
                // Any other failure ends up here with the same response shape, so clients can read
                // errors[0].category to tell the two cases apart.
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "An unexpected error occurred while retrieving capabilities",
                            Details = new { message = ex.Message }
                        }
                    }
                };

                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
        }
    }
}
