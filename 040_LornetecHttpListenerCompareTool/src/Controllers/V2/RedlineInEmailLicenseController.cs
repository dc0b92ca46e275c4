using Lornetec.HttpListener.CompareTool.Services;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2;

/// <summary>
/// Hands the Redline in Email add-in the Desktop's validated licence snapshot.
/// </summary>
[ApiController]
[Route("v2/redline-in-email/license")]
public class RedlineInEmailLicenseController : ControllerBase
{
    private readonly RedlineInEmailLicenseRenewal? _licenseRenewal;

    /// <summary>
    /// The host registers the renewal only when it was given one, so it may be absent here.
    /// </summary>
    public RedlineInEmailLicenseController(RedlineInEmailLicenseRenewal? licenseRenewal = null)
    {
        _licenseRenewal = licenseRenewal;
    }

    /// <summary>
    /// 200 with the snapshot; otherwise the error code and message: 503 while the licence is
    /// renewing, its server is unreachable or no licensing is wired into this host, 403 when the
    /// licence itself does not allow Redline in Email.
    /// </summary>
    [HttpGet("")]
    public IActionResult Get()
    {
        if (_licenseRenewal == null)
        {
            return StatusCode(503, new RedlineInEmailDesktopLicenseErrorResponse(
                "license_unavailable", "Lornetec Desktop licensing is not available in this listener."));
        }

        var result = _licenseRenewal.Query();
        if (result.Success)
        {
            return Ok(result.Snapshot);
        }

        var transient = result.Error!.Error is "license_renewing" or "license_renewal_unreachable";
        return StatusCode(transient ? 503 : 403, result.Error);
    }
}
