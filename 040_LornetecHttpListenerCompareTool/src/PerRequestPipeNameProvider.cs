using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.HttpListener.CompareTool;

/// <summary>
/// Per-request pipe name provider backed by <see cref="AsyncLocal{T}"/>.
/// Each HTTP request gets its own pipe name via AsyncLocal, which flows through the
/// request's async context without interfering with other concurrent requests.
/// </summary>
public class PerRequestPipeNameProvider : IPipeNameProvider
{
    /// <summary>
    /// AsyncLocal copies flow into child async work but values set inside awaited callees do not
    /// flow back, so SetForRequest must run in the middleware before the request pipeline
    /// continues.
    /// </summary>
    private readonly AsyncLocal<ManualPipeNameProvider?> _current = new();

    public string Username => GetCurrentInner().Username;

    /// <summary>
    /// Called by <see cref="UserSessionMiddlewareAspNetCore"/> at the start of each request
    /// to assign the correct user context.
    /// </summary>
    public void SetForRequest(string username)
    {
        // A fresh provider per request keeps one user's selection from leaking into another
        // concurrent request.
        var provider = new ManualPipeNameProvider(NamedPipeServerConstants.Instance);
        provider.SetCurrentUser(username);
        _current.Value = provider;
    }

    public string GetPipeName() => GetCurrentInner().GetPipeName();

    /// <summary>
    /// Fails loudly instead of defaulting to some user, so a missed middleware call cannot route to
    /// the wrong session.
    /// </summary>
    private ManualPipeNameProvider GetCurrentInner() =>
        _current.Value ?? throw new InvalidOperationException(
            "SetForRequest has not been called for this async context. " +
            "Ensure UserSessionMiddleware runs before accessing the pipe name.");
}
