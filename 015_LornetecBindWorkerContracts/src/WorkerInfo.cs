namespace Lornetec.Bind.Worker.Contracts;

/// <summary>One supervised worker as the supervisor sees it.
/// Private bytes per worker serve memory accounting;
/// <see cref="WarmModels"/> and <see cref="InFlight"/> carry
/// identities as plain strings.</summary>
public sealed record WorkerInfo(
    WorkerId Id,
    WorkerState State,
    long PrivateBytes,
    string[] WarmModels,
    string[] InFlight,
    string? Fault = null);
