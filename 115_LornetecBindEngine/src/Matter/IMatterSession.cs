namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// An open session on a matter. Work runs through <see cref="RunAsync"/> on the
/// matter's engine write queue. Dispose the session to close it.
/// </summary>
public interface IMatterSession : IAsyncDisposable
{
    /// <summary>The bound matter id.</summary>
    string MatterId { get; }

    /// <summary>The bound revision.</summary>
    long Revision { get; }

    /// <summary>The author recorded when none is stated; none by default.</summary>
    public string? WrittenBy => null;

    /// <summary>
    /// Submits work bound to this session's <see cref="MatterId"/> to the matter's
    /// engine write queue. Work items run in arrival order.
    /// </summary>
    /// <returns>The work's value.</returns>
    Task<T> RunAsync<T>(Func<CancellationToken, T> work, CancellationToken ct);
}
