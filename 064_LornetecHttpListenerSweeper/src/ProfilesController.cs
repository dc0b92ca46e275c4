/*
 * Serves metadata/v1/profiles. Listing forwards a PROFILES command with an empty payload.
 * Resolving checks for a body, serializes it with Newtonsoft.Json and forwards it as
 * RESOLVE_PROFILE through the inherited ForwardRequest.
 */
using Lornetec.Licensing;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Sweeper;

[Route("metadata/v1/profiles")]
[ApiController]
public class ProfilesController : SweeperControllerBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ProfilesController));

    public ProfilesController(SweeperQueryService queryService) : base(queryService)
    {
    }

    [HttpGet("")]
    public async Task<IActionResult> GetProfiles()
    {
        Log.Info("Profiles list requested");

        // Listing profiles needs no input, so an empty string is sent as the payload.
        return await ForwardRequest("PROFILES", "");
    }

    [HttpPost("resolve")]
    public async Task<IActionResult> ResolveProfile([FromBody] ResolveProfileRequest request)
    {
        Log.Info("Profile resolution requested");

        if (request == null)
        {
            return BadRequest("Request body is required");
        }

        return await ForwardRequest("RESOLVE_PROFILE", JsonConvert.SerializeObject(request));
    }
}

/// <summary>
/// Both properties are nullable, so a body of {} binds with nulls, and camelCase naming gives
/// recipients and senderDomain in the forwarded JSON.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ResolveProfileRequest
{
    public string[]? Recipients { get; set; }
    public string? SenderDomain { get; set; }
}
