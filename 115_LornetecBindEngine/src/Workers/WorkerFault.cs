namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// The one reason a <see cref="PipeWorkerClient"/> call's own (or a
/// pre-warm's) connection did not complete cleanly — every single one of
/// <see cref="PipeWorkerPool.EnsureAsync"/>'s spawn, accept, handshake, and
/// warm-up retries failed (no healthy worker could be produced at all),
/// or a cancel/timeout/<c>MemoryLimitExceededException</c>/ordinary
/// worker exception could not be cleanly recovered from. Neither
/// transport fault is ever handled by silently degrading to a different
/// transport — the SupportProcess-class child↔parent-supervision rule is
/// exactly what this exists to keep probe-doubt cheaply disprovable from
/// the error itself: this names exactly which supervision arm failed and
/// why.
/// </summary>
/// <param name="Kind"><c>cancel</c> | <c>timeout</c> | <c>memory</c> | <c>throw</c> | <c>dead</c>.</param>
/// <param name="ErrorKey">The SupportProcess-class error-key format: <c>cancel.unavailable</c> | <c>cancel.generation_mismatch</c> | <c>timeout.unavailable</c> | <c>timeout.generation_mismatch</c> | <c>heartbeat</c> | <c>reset</c> (crash) | <c>memory</c> | <c>throw</c> | <c>not_ready.*</c>; always non-null for a single-connection path.</param>
/// <param name="Exit"><c>exited</c> | <c>running</c> | <c>unknown</c> — whether the child process had already exited by the time the fault was observed.</param>
/// <param name="Idle"><c>true</c> only for a zero-interaction silent death (a clean pipe EOF with zero requests ever written), carried separately so <c>cancel</c> can distinguish a child that never even accepted a request from one that died mid-interaction.</param>
/// <param name="Age">Time since the affected child was spawned — carried only when it is actually meaningful for this one failure (e.g. a spawn-connect failure has no child age yet), never stamped on every fault indiscriminately.</param>
public sealed record WorkerFault(
    string Kind,
    string ErrorKey,
    string Exit,
    bool? Idle = null,
    TimeSpan? Age = null);
