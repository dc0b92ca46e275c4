/*
 * Serves GET v2/profiles by asking the query service for the available profiles and the current
 * one, then reshaping that result into JSON with a per-profile active flag and a count. Any
 * failure becomes a 500 with a one-entry error body: an InvalidOperationException gets a
 * profile-specific message, and any other exception gets a generic one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    /// <summary>
    /// V2 Settings controller for profile management
    /// </summary>
    [ApiController]
    [Route("v2/profiles")]
    public class ProfilesController : ControllerBase
    {
        private readonly QueryService _queryService;

        public ProfilesController(IPipeNameProvider pipeNameProvider)
        {
            // The query service is built here from the injected pipe name provider rather than
            // injected itself.
            _queryService = new QueryService(pipeNameProvider);
        }

        /// <summary>
        /// GET /v2/profiles - Get all available profiles and current profile
        /// </summary>
        [HttpGet("")]
        public async Task<IActionResult> GetProfiles()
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
                return StatusCode((int)HttpStatusCode.InternalServerError, errorResponse);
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
                return StatusCode((int)HttpStatusCode.InternalServerError, errorResponse);
            }
        }
    }
}
