using Lornetec.Bind.Worker.Contracts;
using Lornetec.CompareRunner.Supervision;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// How the engine locates, supervises, and recycles worker child
/// processes. Nothing here is read from the product config — the
/// settings this project does need are plumbed in from the composition
/// root as init-only properties, never read from environment strings
/// inside the engine; the SupportProcess-class values below are used
/// unless overridden.
/// </summary>
public sealed class PipeWorkerPoolOptions
{
    /// <summary>Path to the per-OS worker package artifact.</summary>
    public required string WorkerPath { get; init; }

    /// <summary>
    /// Advisory cap applied at spawn time (see
    /// <see cref="ChildMemory.DefaultCap"/> for the 10%-clamped-to-
    /// [512, 1024] MB rationale). <see cref="PipeWorkerPool"/> is
    /// designed for exactly one simultaneous caller
    /// (<see cref="PipeWorkerClient"/>'s own contract), so this is also
    /// the real per-worker ceiling in practice, not relative to a pool's
    /// aggregate.
    /// </summary>
    public ulong MemoryLimit { get; init; } =
        ChildMemory.DefaultCap(
            (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes);

    /// <summary>
    /// The exact <c>Lornetec.Bind.Worker.Contracts</c> version this
    /// engine build speaks — a mismatched handshake is what the
    /// BINDSYNC-class lockstep-release rule is guarding
    /// against. Defaults to the referenced contracts assembly's own
    /// version (wired to this same rule, via
    /// <see cref="WorkerVersion"/>), so a routine spawn never hits a
    /// pre-warm handshake mismatch it could have known about; overriding
    /// remains available for explicit version-skew experiments.
    /// </summary>
    public string ExpectedVersion { get; init; } =
        WorkerVersion.Of(typeof(PipeWorkerPool).Assembly);

    /// <summary>A committed internal fixture pair only — see <see cref="PipeWorkerPool"/>'s remarks.</summary>
    public string? WarmUpFixture { get; init; }

    /// <summary>
    /// Parent directory for every spawned worker's scratch directory;
    /// the cleanup sweep in <see cref="PipeWorkerPool.EnsureAsync"/>
    /// reaps stale entries here on every (re)spawn, matching the
    /// SupportProcess-class recycling cadence.
    /// </summary>
    public string ScratchRoot { get; init; } =
        Path.Combine(Path.GetTempPath(), "bind-worker-scratch");

    /// <summary>
    /// Start and warm-up have separate timeouts, and the 120 s warm-up default is four times the 30
    /// s start default.
    /// </summary>
    public TimeSpan StartTimeout { get; init; } = TimeSpan.FromSeconds(30);
    public TimeSpan WarmUpTimeout { get; init; } = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Heartbeat interval and missed-beat count work as a pair: at the defaults, 3 missed beats of
    /// 2 s each span 6 s of silence, so changing either one moves that window.
    /// </summary>
    public TimeSpan HeartbeatInterval { get; init; } =
        TimeSpan.FromSeconds(2);
    /// <summary>
    /// Zero or negative counts are not rejected here, so any bounds check has to happen where the
    /// count is read.
    /// </summary>
    public int MissedHeartbeats { get; init; } = 3;
    /// <summary>
    /// Defaults to 10 s. Like every setting here it is init-only, so an options instance keeps the
    /// values it was built with.
    /// </summary>
    public TimeSpan CancelGrace { get; init; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Scheduled-recycle policy — the mitigation for the
    /// lead-validated WASIP1-SDK heap leak (~300 KB net retained per
    /// persistent <c>BundleAsync</c> call, ~11 MB/100 runs, linear into
    /// exhaustion). Recycling the whole worker process, not just the
    /// affected heap, is the only reliable reset; 200 tasks is the Cedar
    /// baseline until this port's own leak-profile measurement says
    /// otherwise.
    /// </summary>
    public int RecycleAfterTasks { get; init; } = 200;

    /// <summary>
    /// Memory-pressure recycle trigger: fraction of a worker's own cap
    /// (see <see cref="Lornetec.CompareRunner.Supervision.ChildMemory"/>)
    /// at which a settled task loaning the worker out returns it to
    /// <c>PipeWorkerPool</c> as unusable rather than for reuse — a
    /// real <c>MemoryLimitExceededException</c> is the ultimate
    /// backstop this complements, not replaces.
    /// </summary>
    public double RecycleAtFractionOfCap { get; init; } = 0.6;
}
