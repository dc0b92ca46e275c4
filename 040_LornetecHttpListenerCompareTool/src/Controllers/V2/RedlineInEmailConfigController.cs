using Lornetec.HttpListener.CompareTool.Services;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// The Redline in Email add-in's button visibility settings, as the administrator set them.
/// </summary>
[ApiController]
[Route("v2/redline-in-email/config")]
public class RedlineInEmailConfigController : ControllerBase
{
    private readonly IRedlineInEmailConfigReader _configReader;

    /// <summary>
    /// Constructor.
    /// </summary>
    public RedlineInEmailConfigController(IRedlineInEmailConfigReader configReader)
    {
        _configReader = configReader;
    }

    [HttpGet("")]
    public IActionResult Get()
    {
        return Ok(new { hideCreateNewEmailButton = _configReader.IsCreateNewEmailButtonHidden() });
    }
}
