using System;
using System.Collections.Concurrent;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.Common.SessionRouting;
using Microsoft.AspNetCore.Http;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// Checks whether the caller's Sweeper session has a live SweeperApp by verifying pipe existence,
/// with write-through caching to avoid spurious 503s while SweeperApp is still starting up.
/// The cache is only updated when the pipe exists; a cache hit is valid for
/// <see cref="CacheTtl"/> after the last successful connection. Stale entries are ignored on next check.
/// </summary>
public sealed class SessionAppReachabilityProbe : ISessionAppReachabilityProbe
{
  /// <summary>
  /// The session pipe is looked up in the Global namespace, so a pipe created from any session on
  /// the machine can match.
  /// </summary>
  internal static bool SessionPipeExists(string pipeName) => SessionPipe.Exists(@"Global\" + pipeName);

  private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(10);
  private readonly ConcurrentDictionary<string, DateTime> m_lastConnected = new();

  public bool IsCallerSessionAppReachable(HttpContext context)
  {
    var connection = context.Connection;
    var remoteIp = connection.RemoteIpAddress;
    // A missing remote address or a zero port means there is no real TCP peer to map to a user, so
    // reachability is not checked.
    if (remoteIp is null || connection.RemotePort == 0)
    {
      return true; // in-process test client — no session-aware gating applies
    }

    // Usernames are the cache keys, so callers from the same user share one last-connected time.
    var callerUsername = TcpSessionIdentifier.GetUsernameForConnection(remoteIp, connection.RemotePort);
    if (callerUsername is null)
    {
      return true; // can't identify session; fall through to legacy path
    }

    var provider = new ManualPipeNameProvider(SweeperServicePipeConfig.Instance);
    provider.SetCurrentUser(callerUsername);
    if (SessionPipeExists(provider.GetPipeName()))
    {
      // Only a successful lookup refreshes the timestamp; a failed lookup never adds or extends an
      // entry.
      m_lastConnected[callerUsername] = DateTime.UtcNow;
      return true;
    }

    // Pipe does not exist right now. Accept if we had a recent successful connection so that
    // callers can retry while SweeperApp's first instance is still initialising.
    return m_lastConnected.TryGetValue(callerUsername, out var lastSeen)
           && DateTime.UtcNow - lastSeen < CacheTtl;
  }
}
