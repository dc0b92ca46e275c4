using System.Threading;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// Per-request implementation of <see cref="IPipeNameProvider"/> for pipe-mode Sweeper (Clean).
/// The username is resolved per HTTP request by <see cref="SweeperSessionMiddleware"/> from the
/// caller's Windows session, then made available to downstream code via <see cref="AsyncLocal{T}"/>
/// so a single shared Kestrel listener can serve multiple users safely.
/// </summary>
public class PerRequestSweeperSessionProvider : IPipeNameProvider
{
    /// <summary>
    /// AsyncLocal gives each request's async flow its own provider, so concurrent users on one
    /// listener never see each other's pipe.
    /// </summary>
    private readonly AsyncLocal<ManualPipeNameProvider?> _current = new();

    public string Username => GetProvider().Username;

    /// <summary>
    /// Returns null instead of throwing when no user was set, for callers that must check first.
    /// </summary>
    public string? TryGetUsername() => _current.Value?.Username;

    public void SetForRequest(string username)
    {
        // A new provider per call keeps a later request from changing the user of one still in
        // flight.
        var provider = new ManualPipeNameProvider(SweeperServicePipeConfig.Instance);
        provider.SetCurrentUser(username);
        _current.Value = provider;
    }

    public string GetPipeName() => GetProvider().GetPipeName();

    /// <summary>
    /// Failing loudly here stops a request that skipped the middleware from reaching some other
    /// user's pipe.
    /// </summary>
    private ManualPipeNameProvider GetProvider() =>
        _current.Value ?? throw new InvalidOperationException(
            $"{nameof(SetForRequest)} has not been called for this async context. " +
            $"Ensure {nameof(SweeperSessionMiddleware)} runs before accessing the pipe name.");
}
