namespace Lornetec.Bind.Worker.Contracts;

/// <summary>Bumped only on an incompatible framing/frames change
/// — compiled into BOTH halves and compared at the handshake.
/// Additive changes (method names, new tasks, new named options)
/// need no bump.</summary>
public static class WorkerProtocol
{
    public const int Version = 1;
}

/// <summary>A worker's lifecycle.</summary>
public enum WorkerState
{
    /// <summary>
    /// Starting is the default, so an unset WorkerState reads as Starting.
    /// </summary>
    Starting,
    Warming,
    Ready,
    Draining,
    Dead,
    Exited,
}
