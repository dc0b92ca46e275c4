/*
 * Serves GET health/v1/status. It reports "unhealthy" with a 503 when the reachability probe
 * rejects the caller, "busy" while any scope from TrackOperation is still open, and "healthy"
 * otherwise. The busy state is a static counter shared by every controller instance. Logging is
 * throttled through a shared tick value.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Sweeper;

[ApiController]
[Route("health/v1")]
public class SimpleHealthController : ControllerBase
{
  private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(SimpleHealthController));
  /// <summary>
  /// Each ActiveOperationScope adds one here and takes one away on Dispose, so a scope that is
  /// never disposed keeps every status check reporting busy.
  /// </summary>
  private static int s_activeOperations;
  private static readonly TimeSpan s_logInterval = TimeSpan.FromSeconds(30);
  private static long s_lastHealthLogTicks;

  public static IDisposable TrackOperation() => new ActiveOperationScope();

  private readonly HostAppInfo _hostAppInfo;
  private readonly ISessionAppReachabilityProbe _reachabilityProbe;

  public SimpleHealthController(HostAppInfo hostAppInfo, ISessionAppReachabilityProbe reachabilityProbe)
  {
    _hostAppInfo = hostAppInfo;
    _reachabilityProbe = reachabilityProbe;
  }

  [HttpGet("status")]
  public IActionResult CheckHealth()
  {
    var isBusy = Volatile.Read(ref s_activeOperations) > 0;
    var isUnhealthy = !_reachabilityProbe.IsCallerSessionAppReachable(HttpContext);
    // Unhealthy outranks busy: with two open operations and an unreachable session app, the status
    // is "unhealthy".
    var status = isUnhealthy ? "unhealthy" : isBusy ? "busy" : "healthy";

    var nowTicks = DateTime.UtcNow.Ticks;
    var lastTicks = Volatile.Read(ref s_lastHealthLogTicks);
    if (lastTicks == 0 || nowTicks - lastTicks > s_logInterval.Ticks)
    {
      // Only the request whose swap succeeds writes the log line. Concurrent requests that read
      // the same lastTicks fail the swap and skip it. A value of 0 means nothing has been logged
      // yet.
      if (Interlocked.CompareExchange(ref s_lastHealthLogTicks, nowTicks, lastTicks) == lastTicks)
      {
        s_log.Info($"Health status requested (status={status})");
      }
    }

    var body = new
    {
      status,
      version = _hostAppInfo.Version,
      channel = _hostAppInfo.Channel,
      timestamp = DateTimeOffset.UtcNow.ToString("O")
    };
    return isUnhealthy ? StatusCode(503, body) : Ok(body);
  }

  private sealed class ActiveOperationScope : IDisposable
  {
    public ActiveOperationScope()
    {
      Interlocked.Increment(ref s_activeOperations);
    }

    public void Dispose()
    {
      Interlocked.Decrement(ref s_activeOperations);
    }
  }
}
