namespace Lornetec.Bind.Worker.Contracts;

/// <summary>The worker's heartbeat: the tasks in flight and the
/// models it holds warm.</summary>
public sealed record Heartbeat(string[] InFlight, string[] WarmModels);
