/*
 * Gives derived controllers one path for sending an operation name and JSON body to
 * SweeperQueryService and turning the outcome into an HTTP result. On success, the service's
 * status code and content pass through unchanged as JSON. Cancellation and each failure kind map
 * to a fixed status code and a small success/error object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// Base class for Sweeper controllers. Provides IPC forwarding and error handling.
/// </summary>
public abstract class SweeperControllerBase : ControllerBase
{
  private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(SweeperControllerBase));
  private readonly SweeperQueryService _queryService;

  protected SweeperQueryService QueryService => _queryService;

  protected SweeperControllerBase(SweeperQueryService queryService)
  {
    _queryService = queryService;
  }

  /// <summary>
  /// Forwards a request to the Sweeper subprocess via IPC.
  /// </summary>
  protected async Task<IActionResult> ForwardRequest(
    string operation,
    string requestJson,
    bool retryOnTransportError = true,
    CancellationToken cancellationToken = default)
  {
    try
    {
      // The token is checked only here, before forwarding, and ForwardAsync receives no token. A
      // request already cancelled therefore never reaches the service.
      cancellationToken.ThrowIfCancellationRequested();

      var (statusCode, content) = await _queryService.ForwardAsync(
        operation,
        requestJson,
        retryOnTransportError);
      return new ContentResult
      {
        StatusCode = statusCode,
        Content = content,
        ContentType = "application/json"
      };
    }
    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
    {
      // The filter matches only cancellation of this request's token. Any other
      // OperationCanceledException falls to the general handler and becomes a 500.
      s_log.Info("Request cancelled by client");
      return StatusCode(499, new { success = false, error = "Request cancelled" });
    }
    catch (SweeperSessionUnavailableException ex)
    {
      s_log.Warn($"[IPC] Sweeper session unavailable: {ex.Message}");
      // An unavailable session becomes a 503, logged as a warning, with the exception message
      // returned as the error text.
      return StatusCode(503, new { success = false, error = ex.Message });
    }
    catch (SweeperIpcException ex)
    {
      s_log.Error($"[IPC] Sweeper IPC protocol error: {ex.Message}");
      return StatusCode(500, new { success = false, error = ex.Message });
    }
    catch (Exception ex)
    {
      // This handler also returns 500, but it logs the whole exception rather than just its
      // message.
      s_log.Error("Unexpected error forwarding Sweeper request", ex);
      return StatusCode(500, new { success = false, error = ex.Message });
    }
  }
}
