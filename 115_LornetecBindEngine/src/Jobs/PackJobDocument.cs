using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>The submit-time inputs folded into a durable Bind-pack record: the
/// requested options, the title variants, and the caller it is attributed to.</summary>
/// <param name="JobId">The job's id — also the durable record's id (a stable caller key makes
/// this the submit dedup).</param>
/// <param name="Options">The requested pack options.</param>
/// <param name="MatterName">The <c>{MatterName}</c> variant (null to resolve per job).</param>
/// <param name="AudienceName">The <c>{AudienceName}</c> variant (null to resolve per job).</param>
/// <param name="Retry">Re-submits the pack pipeline by its durable record id — for the
/// internal operator-resubmit paths (replay, reclaim, repair) that lack the original submit
/// context.</param>
internal sealed record PackInputs(
    string JobId,
    PackOptionsDto? Options,
    string? MatterName,
    string? AudienceName,
    Func<string> Retry);

/// <summary>The subset of a job result that ends up in <c>bind_packs</c>: the archive sha (the
/// replay key) and the title/version variants the merged result carries.</summary>
internal sealed record PackContent(string Sha256, string Title, int Version);
