/*
 * Exposes license endpoints under metadata/v1/license. GET status builds a status DTO from the
 * current license. POST activate submits a trimmed product key as a manual activation. Outcomes
 * are reported as 200 responses with a success flag, including uninitialized licensing, a null
 * response and exceptions. Only a missing key yields 400.
 */
extern alias activation;

using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Transport;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper;

[ApiController]
[Route("metadata/v1/license")]
public class LicenseController : ControllerBase
{
    private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger(typeof(LicenseController));

    [HttpGet("status")]
    public IActionResult GetStatus()
    {
        var status = LicenseStatusDtoBuilder.BuildStatusDto(CleanLicenseLocator.Current);
        return Ok(status);
    }

    [HttpPost("activate")]
    public async Task<IActionResult> Activate([FromBody] ActivateRequest request)
    {
        // This check comes before key validation, so an uninitialized license system is reported
        // even when the key is empty.
        ILicenseActivator? activator = CleanLicenseLocator.Activator;
        if (activator == null)
        {
            return Ok(new
            {
                success = false,
                message = "License system not initialized",
                error = "License system not initialized"
            });
        }

        // A null body, a null key and a whitespace-only key all end up null or empty here, and all
        // are rejected.
        string? productKey = request?.ProductKey?.Trim();
        if (string.IsNullOrEmpty(productKey))
            return BadRequest("Product key is required");

        try
        {
            ActivationResponse? response = await activator.Activate(
                productKey,
                activation::Lornetec.Licensing.Activation.ProductKeys.ProductKeyOrigin.Manual
            ).ConfigureAwait(false);

            if (response == null)
            {
                return Ok(new { success = false, message = "Activation failed", error = "Activation failed" });
            }
            
            // On failure, the friendly message goes into both message and error, and errorType is
            // the error type's name when present.
            return response.IsSuccess 
                ? Ok(new { success = true })
                : Ok(new
                {
                    success = false,
                    message = response.FriendlyErrorMessage,
                    error = response.FriendlyErrorMessage,
                    errorType = response.ErrorType?.ToString()
                });
        }
        catch (Exception ex)
        {
            s_logger.Error("Activation failed", ex);
            // The exception message is returned in message, error carries a generic text, and the
            // full exception is logged.
            return Ok(new { success = false, message = ex.Message, error = "An error occurred during activation" });
        }
    }

    public class ActivateRequest
    {
        /// <summary>
        /// Bound from the JSON body; it is still null when the field is absent, which is why the
        /// null-conditional checks above are needed.
        /// </summary>
        public string ProductKey { get; set; } = null!;
    }
}
