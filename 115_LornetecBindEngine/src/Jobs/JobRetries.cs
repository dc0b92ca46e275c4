using System.Collections.Concurrent;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Retries of failed jobs: the offer held for each failed run, the handler that starts the new
/// run, and the set of live offers. An offer binds its session, so a client reaches one only under the
/// matter that made it.</summary>
internal sealed class JobRetries
{
    /// <summary>
    /// Keyed by job id; a new offer for the same id replaces the earlier one.
    /// </summary>
    readonly ConcurrentDictionary<string, (IMatterSession Session, Func<string> Start)> offered =
        new(StringComparer.Ordinal);

    /// <summary>Registers the job.retry route.</summary>
    internal void Register(BindEngine engine) =>
        engine.Router.HandleInMatter<JobRetryRequest, JobRetryResponse>("job.retry", (s, r, _, _) => Retry(engine, s, r));

    /// <summary>Records how to restart a failed job, tied to the session it was made in.</summary>
    internal void Offer(string jobId, IMatterSession session, Func<string> start) => offered[jobId] = (session, start);

    JobRetryResponse Retry(BindEngine engine, IMatterSession s, JobRetryRequest r)
    {
        // A session mismatch answers notFound, like a missing id, so another matter's offers stay
        // invisible.
        if (!offered.TryGetValue(r.JobId, out var offer) || offer.Session != s) throw new BindQueryException("notFound");
        var id = engine.Active.Retried(r.JobId, offer.Start);
        // Removed only after the new run starts; if Retried throws, the offer stays and can be
        // retried.
        offered.TryRemove(r.JobId, out _);
        return new JobRetryResponse { JobId = id };
    }

    /// <summary>
    /// Drops every offer, whatever its session.
    /// </summary>
    internal void Clear() => offered.Clear();

    /// <summary>The offered job ids in ordinal order.</summary>
    internal IReadOnlyList<string> Offered => [.. offered.Keys.Order(StringComparer.Ordinal)];
}
