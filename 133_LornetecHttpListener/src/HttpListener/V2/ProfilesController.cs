using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Web.Http;
using System.Web.Http.Cors;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services.V2;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// V2 Settings controller for profile management
    /// </summary>
    [RoutePrefix("v2/profiles")]
    [EnableCors("*", "*", "*")]
    public class ProfilesController : ApiController
    {
        private readonly QueryService _queryService;

        public ProfilesController(IPipeNameProvider pipeNameProvider)
        {
            _queryService = new QueryService(pipeNameProvider);
        }

        /// <summary>
        /// GET /v2/profiles - Get all available profiles and current profile
        /// </summary>
        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> GetProfiles()
        {
            try
            {
                var result = await _queryService.GetProfilesAsync().ConfigureAwait(false);

                var response = new
                {
                    profiles = result.Profiles.Select(profile => new
                    {
                        name = profile,
                        isActive = profile == result.CurrentProfile
                    }).ToList(),
                    count = result.Profiles.Length,
                    currentProfile = result.CurrentProfile
                };

                return Ok(response);
            }
            catch (InvalidOperationException)
            {
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
                        {
                            Category = "UNKNOWN",
                            Message = "Failed to retrieve profiles"
                        }
                    }
                };
                return Content(HttpStatusCode.InternalServerError, errorResponse);
            }
            catch (Exception)
            {
                var errorResponse = new StandardErrorResponse
                {
                    Errors = new System.Collections.Generic.List<StandardError>
                    {
                        new StandardError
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
