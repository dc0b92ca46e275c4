using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>A worker that died, with the jobs it had in flight. Stuck: set when the worker was killed for not stopping.</summary>
public sealed record WorkerCrash(WorkerId Id, string Exit, string[] InFlight, TimeSpan Age, string? Stuck = null)
{
  /// <summary>The worker had nothing in flight.</summary>
  public bool Idle => InFlight.Length == 0;
}
