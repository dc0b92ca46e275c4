using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
///     The clean pipeline's "is the DMS session ready?" gate: a source is initialized and signed in
///     before files are taken from it.
/// </summary>
internal interface IDmsReadyGate
{
    /// <summary>
    ///     Start readiness for <paramref name="source" />: run <paramref name="initialize" />, then
    ///     start sign-in if the source is not already signed in.
    /// </summary>
    void Begin(CleanSource source, System.Func<Task> initialize);

    /// <summary>
    ///     Wait until <paramref name="source" /> is signed in, or <paramref name="timeout" />
    ///     elapses, in which case the result is false.
    /// </summary>
    Task<bool> WaitForAsync(CleanSource source, System.TimeSpan timeout, CancellationToken ct);
}
