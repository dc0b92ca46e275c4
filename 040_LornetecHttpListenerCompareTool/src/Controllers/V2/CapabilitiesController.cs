/*
 * Serves the v2 capabilities endpoint. It builds its own QueryService from the injected pipe name
 * provider and token service and asks it for the capabilities. It then sets the compare-open
 * feature flag from the Office add-in config and returns a reshaped object. On failure it returns
 * a 500 with a StandardErrorResponse whose category separates InvalidOperationException from any
 * other exception.
 */
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Microsoft.AspNetCore.Mvc;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// REST API controller for v2 capabilities endpoint
/// </summary>
[Route("v2/capabilities")]
[ApiController]
public class CapabilitiesController : ControllerBase
{
    /// <summary>
    /// Created in the constructor rather than injected, so each controller instance holds its own
    /// QueryService.
    /// </summary>
    private readonly QueryService _queryService;
    private readonly IOfficeAddinConfigReader _officeAddinConfig;

    /// <summary>
    /// Constructor
    /// </summary>
    public CapabilitiesController(IPipeNameProvider pipeNameProvider, IFileTokenService fileTokenService, IOfficeAddinConfigReader officeAddinConfig)
    {
        _queryService = new QueryService(pipeNameProvider, fileTokenService);
        _officeAddinConfig = officeAddinConfig;
    }

    /// <summary>
    /// Get service capabilities
    /// </summary>
    /// <returns>Capabilities information including version, channel, protocol version, and feature details</returns>
    [HttpGet("")]
    public async Task<IActionResult> GetCapabilities()
    {
        try
        {
            // An exception thrown by this call or by the Apply step below is turned into a 500 by
            // the catch clauses instead of propagating.
            var result = await _queryService.GetCapabilitiesAsync();

            // Apply the compare-open hide setting to the reported features; other feature flags pass through untouched.
            CompareOpenVisibility.Apply(result.StructuredCapabilities.Features, _officeAddinConfig.IsCompareOpenHidden());

            // Return structured response
            var response = new
            {
                version = result.Version,
                channel = result.Channel,
                protocolVersion = result.ProtocolVersion,
                capabilities = result.StructuredCapabilities,
                locale = result.Locale,
                mcpEnabled = result.McpEnabled
            };

            // The anonymous object's property names set the JSON field names clients receive.
            return Ok(response);
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException and its subclasses land here under category API_ERROR, so
            // this clause has to stay before the general Exception clause.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "API_ERROR",
                        Message = "Failed to retrieve capabilities from service",
                        Details = new { error = ex.Message }
                    }
                }
            };

            return StatusCode(StatusCodes.Status500InternalServerError, errorResponse);
        }
        catch (Exception ex)
        {
            // Any other exception gets category UNKNOWN. Both branches return 500 and put the
            // exception message in Details.
            var errorResponse = new StandardErrorResponse
            {
                Errors = new List<StandardError>
                {
                    new StandardError
                    {
                        Category = "UNKNOWN",
                        Message = "An unexpected error occurred while retrieving capabilities",
                        Details = new { error = ex.Message }
                    }
                }
            };

            return StatusCode(StatusCodes.Status500InternalServerError, errorResponse);
        }
    }
}
