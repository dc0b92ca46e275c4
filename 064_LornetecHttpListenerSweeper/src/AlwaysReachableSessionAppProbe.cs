using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// Session app probe that always reports the caller's session app as reachable.
/// </summary>
public sealed class AlwaysReachableSessionAppProbe : ISessionAppReachabilityProbe
{
    /// <summary>
    /// The context is ignored, so every caller counts as reachable whatever its session state.
    /// </summary>
    public bool IsCallerSessionAppReachable(HttpContext context) => true;
}
